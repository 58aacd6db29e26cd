/*
 * Reads and writes application settings in the auth database through the Enterprise Library
 * database object inherited from the base class, using the "PowerCampus.Auth" connection name. One
 * method reads a single setting value through a scalar SQL function. Another pair reads and writes
 * a fixed set of sample user-account values, each stored as a row with its own label. Every
 * failure is logged with this class's full name as the layer. The reads rethrow the exception,
 * while the update reports failure by returning false.
 */
using System;
using System.Data;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    public class AppSettingDA : BaseDataAccess
    {
        /// <summary>
        /// The base class receives the connection name, and the _database used by every method
        /// below is inherited from it.
        /// </summary>
        public AppSettingDA() : base("PowerCampus.Auth") { }

        /// <summary>
        /// Returns the function's result for the setting's area, section and label. The "as string"
        /// cast gives null when the function yields SQL NULL (DBNull) or a non-string value.
        /// </summary>
        public string Get(AppSetting appSetting)
        {
            // The three names go to the server as parameters rather than being spliced into the
            // SQL text. The same text also appears in the log message.
            var spName = "select auth.fnGetAppSetting(@Area_Name, @Section_Name, @Label_Name)";
            try
            {
                var cmd = _database.GetSqlStringCommand(spName);
                _database.AddInParameter(cmd, "@Area_Name", DbType.String, appSetting.AreaName);
                _database.AddInParameter(cmd, "@Section_Name", DbType.String, appSetting.SectionName);
                _database.AddInParameter(cmd, "@Label_Name", DbType.String, appSetting.LabelName);

                return _database.ExecuteScalar(cmd) as string;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute {spName}";
                log.Exception = ex;
                log.Layer = typeof(AppSettingDA).FullName;
                LoggerHelper.LogError(log);
                // A bare throw rethrows after logging and keeps the original stack trace for the
                // caller.
                throw;
            }
        }
        /// <summary>
        /// Builds a UserAccount from the setting rows of the UserAccount area and the
        /// "UsernameExample" section. Each row's LabelName picks the property that gets its
        /// Setting. Labels not listed are ignored, a property with no row keeps its default, and
        /// when two rows share a label the later row wins.
        /// </summary>
        public UserAccount GetUsernameExample()
        {
            var spName = "auth.spGetAppSetting";
            try
            {
                UserAccount userAccount = new UserAccount();
                var cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@AreaName", DbType.String, Models.Enum.AppAreaName.UserAccount);
                _database.AddInParameter(cmd, "@SectionName", DbType.String, "UsernameExample");
                _database.ExecuteNonQuery(cmd);
                DataSet ds = new DataSet();
                // Fills a table named "AppSetting" from the procedure's result set; the loop below
                // reads that table by the same name.
                _database.LoadDataSet(cmd, ds, "AppSetting");
                DataTable dt = ds.Tables["AppSetting"];
                foreach (DataRow row in dt.Rows)
                {
                    // The label match is case-sensitive ordinal. A NULL LabelName or Setting makes
                    // the string cast throw, which is logged and rethrown.
                    if (((string)row["LabelName"]).Equals("Email"))
                        userAccount.Email = (string)row["Setting"];

                    if (((string)row["LabelName"]).Equals("FirstName"))
                        userAccount.FirstName = (string)row["Setting"];

                    if (((string)row["LabelName"]).Equals("GovernmentId"))
                        userAccount.GovernmentId = (string)row["Setting"];

                    if (((string)row["LabelName"]).Equals("LastName"))
                        userAccount.LastName = (string)row["Setting"];

                    if (((string)row["LabelName"]).Equals("MiddleName"))
                        userAccount.MiddleName = (string)row["Setting"];

                    if (((string)row["LabelName"]).Equals("PeopleId"))
                        userAccount.PeopleId = (string)row["Setting"];
                }

                return userAccount;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute {spName}";
                log.Exception = ex;
                log.Layer = typeof(AppSettingDA).FullName;
                LoggerHelper.LogError(log);
                throw;
            }
        }
        /// <summary>
        /// Sends all six account properties to the update procedure. Returns true once it runs
        /// without an exception, and false after logging any exception, so callers must check the
        /// result instead of catching.
        /// </summary>
        public bool UpdateUsernameExample(UserAccount userAccount)
        {
            var spName = "auth.spUpdAppSettingUsernameExample";
            try
            {
                var cmd = _database.GetStoredProcCommand(spName);
                _database.AddInParameter(cmd, "@FirstName", DbType.String, userAccount.FirstName);
                _database.AddInParameter(cmd, "@MiddleName", DbType.String, userAccount.MiddleName);
                _database.AddInParameter(cmd, "@LastName", DbType.String, userAccount.LastName);
                _database.AddInParameter(cmd, "@Email", DbType.String, userAccount.Email);
                _database.AddInParameter(cmd, "@GovernmentId", DbType.String, userAccount.GovernmentId);
                _database.AddInParameter(cmd, "@PeopleId", DbType.String, userAccount.PeopleId);
                _database.ExecuteNonQuery(cmd);

                return true;
            }
            catch (Exception ex)
            {
                LogDetail log = new LogDetail();
                log.Message = $"Unable to execute {spName}";
                log.Exception = ex;
                log.Layer = typeof(AppSettingDA).FullName;
                LoggerHelper.LogError(log);

                return false;
            }
        }
    }
}
