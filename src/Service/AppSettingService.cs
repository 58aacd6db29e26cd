/*
 * Wraps AppSettingDA to read configuration values keyed by area, section and label, and to read
 * and update the stored username example. Each instance builds its own AppSettingDA in the
 * constructor. Every method logs any exception through LoggerHelper, with the layer set to this
 * class's full name, and then rethrows it so callers still see the failure.
 */
using System;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Models.Enum;
using Tormevo.PowerCampus.Logger;
using AppSetting = Tormevo.PowerCampus.Administration.Models.AppSetting;

namespace Tormevo.PowerCampus.Administration.Service
{
    public class AppSettingService
    {
        private AppSettingDA AppSettingDA { get; }

        public AppSettingService() => AppSettingDA = new AppSettingDA();

        /// <summary>
        /// The area is always the ENTERPRISE enum name, so the default username format is read from
        /// one shared setting whatever the caller's application.
        /// </summary>
        public string GetDefaultUserNameFormat()
        {
            try
            {
                return AppSettingDA.Get(new AppSetting
                {
                    AreaName = AppAreaName.ENTERPRISE.ToString(),
                    SectionName = "AreaCreationMode",
                    LabelName = "DefaultUserNameFormat"
                });
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail {Layer = typeof(AppSettingService).FullName, Message = ex.Message, Exception = ex};
                LoggerHelper.LogError(logDetail);
                // A bare throw rethrows the same exception with its stack trace intact once it has
                // been logged.
                throw;
            }
        }

        /// <summary>
        /// The area name is the enum member's name from ToString, so each catalog entry reads its
        /// own PasswordGeneration setting.
        /// </summary>
        public int GetPasswordMinimumLength(AppCatalogId appCatalogId)
        {
            try
            {
                // Convert.ToInt32 turns a stored "8" into 8 and a null into 0; text that is not a
                // number throws a FormatException, which is logged and rethrown below.
                return Convert.ToInt32(AppSettingDA.Get(new AppSetting
                {
                    AreaName = appCatalogId.ToString(),
                    SectionName = "PasswordGeneration",
                    LabelName = "MinimumLength"
                }));
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail {Layer = typeof(AppSettingService).FullName, Message = ex.Message, Exception = ex};
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public UserAccount GetUsernameExample()
        {
            try
            {
                return AppSettingDA.GetUsernameExample();
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail {Layer = typeof(AppSettingService).FullName, Message = ex.Message, Exception = ex};
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public bool UpdateUsernameExample(UserAccount userAccount)
        {
            try
            {
                return AppSettingDA.UpdateUsernameExample(userAccount);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail {Layer = typeof(AppSettingService).FullName, Message = ex.Message, Exception = ex};
                LoggerHelper.LogError(logDetail);
                throw;
            }
        }
    }
}
