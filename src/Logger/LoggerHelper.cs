using System;

namespace Tormevo.PowerCampus.Logger
{
    /// <summary>
    /// Writes log entries to standard error.
    /// </summary>
    public static class LoggerHelper
    {
        public static void LogError(LogDetail logDetail)
        {
            Console.Error.WriteLine($"ERROR [{logDetail.Layer}] {logDetail.Message}{(logDetail.Exception == null ? string.Empty : Environment.NewLine + logDetail.Exception)}");
        }
    }
}
