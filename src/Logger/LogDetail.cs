using System;

namespace Tormevo.PowerCampus.Logger
{
    /// <summary>
    /// One log entry: the layer that wrote it, its message and the exception, if any.
    /// </summary>
    public class LogDetail
    {
        public string Layer { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }
    }
}
