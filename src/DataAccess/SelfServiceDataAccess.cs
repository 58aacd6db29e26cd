/*
 * Wraps the self-service administration side of the campus database: user accounts and their
 * person records, record types and their role mappings, site map options, details and role links,
 * institution settings, role queues and account provisioning. Each data method builds one command
 * on the inherited _database, binds its arguments by name, runs it once, and maps result rows,
 * output parameters or RETURN values into model objects, with three private helpers shared by
 * several readers. Most methods log failures through LoggerHelper, with this class's full name as
 * the layer, and then rethrow. CreatePersonUser and SaveInstitutionSetting return false instead,
 * GetInstitutionSettings returns whatever list it has built, and GetEmailRegExp lets errors pass
 * unlogged. InitializeDatabase replaces the shared _database that every other method depends on.
 */
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Tormevo.PowerCampus.Administration.DataAccess
{
    /// <summary>
    /// Marks the whole data-access class as excluded from code coverage tooling; every data method
    /// reaches the database directly through the inherited _database field.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SelfServiceDataAccess : BaseDataAccess
    {
        #region Construction
        /// <summary>
        /// Hands the literal name "PowerCampus" to the base constructor; the _database and
        /// _connectionName fields used throughout are inherited, not declared in this class.
        /// </summary>
        public SelfServiceDataAccess()
            : base("PowerCampus")
        {
        }
        #endregion Construction

        #region Methods

        /// <summary>
        /// Runs the procedure for one person and returns nothing. A failure is logged and then
        /// rethrown with a bare throw, which keeps the original exception and stack trace for the
        /// caller; most methods below follow this same pattern.
        /// </summary>
        public void ClearDeletedRoleChanges(int personId)
        {
            try
            {
                const string spDelDeletedPersonTypes = "dbo.spDelDeletedPersonTypes";

                // Stored procedure commands bind parameters by name, so the order of the
                // AddInParameter calls never has to match the procedure's declared order.
                var cmd = _database.GetStoredProcCommand(spDelDeletedPersonTypes);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelDeletedPersonTypes",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Unlike most methods here, reports failure through its result: true only after the
        /// procedure ran without an exception, false after the exception has been logged, so
        /// callers must test the return value because nothing is thrown.
        /// </summary>
        public bool CreatePersonUser(int personId, string userName, string nonQualifiedUserName)
        {
            // Declared before the try so that the catch block can build its log message from the
            // same constant.
            const string spInsPersonUser = "dbo.spInsPersonUser";

            try
            {
                var cmd = _database.GetStoredProcCommand(spInsPersonUser);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);
                _database.AddInParameter(cmd, "UserName", DbType.String, userName);
                // UserStoreId is always bound to a null value, so every call sends the procedure
                // database NULL for it.
                _database.AddInParameter(cmd, "UserStoreId", DbType.Int32, null);
                // Both the full user name and its non-qualified form come from the caller; this
                // method does not derive one from the other.
                _database.AddInParameter(cmd, "NonQualifiedUserName", DbType.String, nonQualifiedUserName);

                _database.ExecuteNonQuery(cmd);
                return true;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + spInsPersonUser,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                // Returning false discards the exception; the log entry written just above is the
                // only record of what went wrong.
                return false;
            }
        }

        /// <summary>
        /// Inserts an option and returns the identity the procedure writes into its SiteMapOptionId
        /// output parameter. Only LinkId and ExternalLink are taken from the model, so SortOrder,
        /// IsCustom and the remaining fields are not sent by this call.
        /// </summary>
        public int CreateSiteMapOption(SiteMapOption siteMapOption)
        {
            try
            {
                const string spInsSiteMapOptionForWeb = "dbo.spInsSiteMapOptionForWeb";

                var cmd = _database.GetStoredProcCommand(spInsSiteMapOptionForWeb);

                // Registered as "SiteMapOptionId" but read back as "@SiteMapOptionId"; the lookup
                // works because the SQL provider adds the @ prefix when it is missing, so a rename
                // must change both spellings together.
                _database.AddOutParameter(cmd, "SiteMapOptionId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "LinkId", DbType.String, siteMapOption.LinkId);
                _database.AddInParameter(cmd, "ExternalLink", DbType.String, siteMapOption.ExternalLink);

                _database.ExecuteNonQuery(cmd);

                // The unboxing cast needs the output to hold an int; if the procedure leaves it
                // NULL the cast throws InvalidCastException, which is then logged and rethrown
                // like any database error.
                return (int)cmd.Parameters["@SiteMapOptionId"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsSiteMapOptionForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Inserts a detail under the option named by SiteMapOptionId, such as an id returned by
        /// CreateSiteMapOption, and returns the new detail id from the output parameter.
        /// </summary>
        public int CreateSiteMapOptionDetail(SiteMapOptionDetail siteMapOptionDetail)
        {
            try
            {
                const string spInsSiteMapOptionDetailForWeb = "dbo.spInsSiteMapOptionDetailForWeb";

                var cmd = _database.GetStoredProcCommand(spInsSiteMapOptionDetailForWeb);

                _database.AddOutParameter(cmd, "SiteMapOptionDetailId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "SiteMapOptionId", DbType.Int32, siteMapOptionDetail.SiteMapOptionId);
                _database.AddInParameter(cmd, "LinkId", DbType.String, siteMapOptionDetail.LinkId);
                _database.AddInParameter(cmd, "ExternalLink", DbType.String, siteMapOptionDetail.ExternalLink);

                _database.ExecuteNonQuery(cmd);

                // Same output-parameter rule as for options: the name registered without @ is
                // looked up with @, and a NULL output fails the int cast.
                return (int)cmd.Parameters["@SiteMapOptionDetailId"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsSiteMapOptionDetailForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Links a site map role to an option detail with a visibility flag and returns the new
        /// link id, which DeleteSiteMapOptionDetailRole takes to remove that link. The arguments
        /// arrive role first but are bound by name, so their order in the signature has no effect
        /// on the call.
        /// </summary>
        public int CreateSiteMapOptionDetailRole(int sitemapRoleId, int sitemapOptionDetailId, bool isVisible)
        {
            try
            {
                const string spInsSiteMapOptionDetailRoleForWeb = "dbo.spInsSiteMapOptionDetailRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spInsSiteMapOptionDetailRoleForWeb);

                _database.AddOutParameter(cmd, "SiteMapOptionDetailRoleId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "SiteMapOptionDetailId", DbType.Int32, sitemapOptionDetailId);
                _database.AddInParameter(cmd, "SiteMapRoleId", DbType.String, sitemapRoleId);
                _database.AddInParameter(cmd, "IsVisible", DbType.String, isVisible);

                _database.ExecuteNonQuery(cmd);

                // The returned id has the same name as the SiteMapOptionDetailRoleId column that
                // GetSiteMapOptionDetailsRole reads back.
                return (int)cmd.Parameters["@SiteMapOptionDetailRoleId"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsSiteMapOptionDetailRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The option-level counterpart of CreateSiteMapOptionDetailRole; the returned id is the
        /// value DeleteSiteMapOptionRole expects and the SiteMapOptionRoleId that
        /// GetSiteMapOptionsRole reports.
        /// </summary>
        public int CreateSiteMapOptionRole(int siteMapOptionId, int siteMapRoleId, bool isVisible)
        {
            try
            {
                const string spInsSiteMapOptionRoleForWeb = "dbo.spInsSiteMapOptionRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spInsSiteMapOptionRoleForWeb);

                _database.AddOutParameter(cmd, "SiteMapOptionRoleId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "SiteMapOptionId", DbType.Int32, siteMapOptionId);
                _database.AddInParameter(cmd, "SiteMapRoleId", DbType.String, siteMapRoleId);
                _database.AddInParameter(cmd, "IsVisible", DbType.String, isVisible);

                _database.ExecuteNonQuery(cmd);

                return (int)cmd.Parameters["@SiteMapOptionRoleId"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsSiteMapOptionRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Removes one record-type-to-role mapping by its PersonTypeRoleId, the value
        /// GetRoleRecordTypes puts on each RecordType; DeleteRecordTypeMappings removes every
        /// mapping of a record type instead.
        /// </summary>
        public void DeleteMappingRoleRecordType(int personTypeRoleId)
        {
            try
            {
                const string spDelPersonTypeRole = "dbo.spDelPersonTypeRole";

                var cmd = _database.GetStoredProcCommand(spDelPersonTypeRole);

                _database.AddInParameter(cmd, "PersonTypeRoleId", DbType.Int32, personTypeRoleId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelPersonTypeRole",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Returns the procedure's RETURN status unchanged rather than a bool, so the meaning of
        /// each value is set by the procedure; UpdateUserName and UpdateTemporaryUserName reduce
        /// the same kind of status to a greater-than-zero test.
        /// </summary>
        public int DeletePersonUser(string userName)
        {
            try
            {
                const string spDelPersonUserForWeb = "dbo.spDelPersonUserForWeb";

                var cmd = _database.GetStoredProcCommand(spDelPersonUserForWeb);

                _database.AddInParameter(cmd, "UserName", DbType.String, userName);
                // A ReturnValue-direction parameter captures the procedure's RETURN value; it is
                // registered with the @ prefix already, and the read below uses that identical
                // name.
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(cmd);

                // The cast needs an int; a RETURN value is an integer on SQL Server, so the
                // parameter is filled whenever execution completes.
                return (int)cmd.Parameters["@ReturnStatus"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelPersonUserForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The record type id is sent as PersonTypeId, the same parameter GetRolesFromRecordType
        /// and InsertRecordTypeMapping use, so in all these mapping calls a record type id and a
        /// person type id are one value.
        /// </summary>
        public void DeleteRecordTypeMappings(int recordTypeId)
        {
            try
            {
                const string spDelPersonTypeRoleByIdForWeb = "dbo.spDelPersonTypeRoleByIdForWeb";

                var cmd = _database.GetStoredProcCommand(spDelPersonTypeRoleByIdForWeb);

                _database.AddInParameter(cmd, "PersonTypeId", DbType.Int32, recordTypeId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelPersonTypeRoleByIdForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The delete methods from here on share one shape: a single int key, no result, and
        /// log-then-rethrow on failure; none of them reads back how many rows were affected.
        /// </summary>
        public void DeleteSiteMapOption(int siteMapOptionId)
        {
            try
            {
                const string spDelSiteMapOptionForWeb = "dbo.spDelSiteMapOptionForWeb";

                var cmd = _database.GetStoredProcCommand(spDelSiteMapOptionForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionId", DbType.Int32, siteMapOptionId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelSiteMapOptionForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void DeleteSiteMapOptionDetail(int siteMapOptionDetailId)
        {
            try
            {
                const string spDelSiteMapOptionDetailForWeb = "dbo.spDelSiteMapOptionDetailForWeb";

                var cmd = _database.GetStoredProcCommand(spDelSiteMapOptionDetailForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionDetailId", DbType.Int32, siteMapOptionDetailId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelSiteMapOptionDetailForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void DeleteSiteMapOptionDetailRole(int sitemapOptionDetailRoleId)
        {
            try
            {
                const string spDelSiteMapOptionDetailRoleForWeb = "dbo.spDelSiteMapOptionDetailRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spDelSiteMapOptionDetailRoleForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionDetailRoleId", DbType.Int32, sitemapOptionDetailRoleId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelSiteMapOptionDetailRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public void DeleteSiteMapOptionRole(int siteMapOptionRoleId)
        {
            try
            {
                const string spDelSiteMapOptionRoleForWeb = "dbo.spDelSiteMapOptionRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spDelSiteMapOptionRoleForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionRoleId", DbType.Int32, siteMapOptionRoleId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelSiteMapOptionRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The procedure name is written as a literal twice, once for the command and once in the
        /// log message, so both must be edited together.
        /// </summary>
        public void DeleteSiteMapRole(int id)
        {
            try
            {
                var cmd = _database.GetStoredProcCommand("dbo.spDelSiteMapRoleForWeb");

                _database.AddInParameter(cmd, "SiteMapRoleId", DbType.Int32, id);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spDelSiteMapRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        public bool FacultyAssistantHasSectionAssigned(int assistantId)
        {
            var rValue = false;
            const string sql = "Select dbo.fnFacultyAssistantHasSectionAssigned(@AssistantId)";

            try
            {
                var sqlCommand = _database.GetSqlStringCommand(sql);

                _database.AddInParameter(sqlCommand, "AssistantId", DbType.Int32, assistantId);

                // ExecuteScalar returns the first column of the first row as object; the unboxing
                // cast assumes a non-NULL bit, since a NULL result arrives as DBNull and makes the
                // cast throw.
                rValue = (bool)_database.ExecuteScalar(sqlCommand);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + sql,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
            return rValue;
        }

        /// <summary>
        /// Reads one institution setting through a scalar function with fixed area, section and
        /// label names. There is no try/catch here, so a database error reaches the caller without
        /// being logged.
        /// </summary>
        public string GetEmailRegExp()
        {
            string emailRegExp;

            const string sqlCommandText = "select dbo.fnGetAbtSetting(@Area_Name, @Section_Name, @Label_Name)";

            var sqlCommand = _database.GetSqlStringCommand(sqlCommandText);

            // These names carry the @ prefix while most calls in this class omit it; both forms
            // bind the same parameter because the provider only adds the prefix when it is absent.
            _database.AddInParameter(sqlCommand, "@Area_Name", DbType.String, "SYSADMIN");
            _database.AddInParameter(sqlCommand, "@Section_Name", DbType.String, "EMAIL_ADDRESS");
            _database.AddInParameter(sqlCommand, "@Label_Name", DbType.String, "REGULAR_EXPRESSION");

            // The as-cast turns both a missing row (null) and a NULL setting (DBNull) into null,
            // so callers get null rather than an exception when no expression is stored; a
            // non-string value would also become null.
            emailRegExp = _database.ExecuteScalar(sqlCommand) as string;

            return emailRegExp;
        }

        /// <summary>
        /// Returns every row the procedure matches for the three names; whether a null argument
        /// widens the match is the procedure's rule. Unlike the other readers it never throws: on
        /// failure it logs the arguments and returns the list as built so far.
        /// </summary>
        public List<InstitutionSetting> GetInstitutionSettings(string areaName, string sectionName, string labelName)
        {
            List<InstitutionSetting> iSettings = new List<InstitutionSetting>();

            const string storedProcedure = "dbo.spSelInstitutionSetting";

            try
            {
                var spCommand = _database.GetStoredProcCommand(storedProcedure);

                _database.AddInParameter(spCommand, "@AreaName", DbType.String, areaName);
                _database.AddInParameter(spCommand, "@SectionName", DbType.String, sectionName);
                _database.AddInParameter(spCommand, "@LabelName", DbType.String, labelName);

                // A fresh DataSet per call, so no rows carry over between lookups.
                var ds = new System.Data.DataSet();

                _database.LoadDataSet(spCommand, ds, "InstitutionSettings");

                // If a row fails to map partway through, the rows already added stay in the list,
                // so a failure can yield a partial result as well as an empty one.
                foreach (System.Data.DataRow dataRow in ds.Tables["InstitutionSettings"].Rows)
                {
                    // CreateDatetime and RevisionDatetime are cast without DBNull checks, so a
                    // NULL in either throws and ends the loop; the string columns and PersonId
                    // turn NULL into null.
                    var settingRecord = new InstitutionSetting
                    {
                        AreaName = dataRow["AreaName"] is System.DBNull ? null : (string)dataRow["AreaName"],
                        SectionName = dataRow["SectionName"] is System.DBNull ? null : (string)dataRow["SectionName"],
                        LabelName = dataRow["LabelName"] is System.DBNull ? null : (string)dataRow["LabelName"],
                        Setting = dataRow["Setting"] is System.DBNull ? null : (string)dataRow["Setting"],
                        PersonId = dataRow["PersonId"] is System.DBNull ? null : (int?)dataRow["PersonId"],
                        CreateDatetime = (DateTime)dataRow["CreateDatetime"],
                        RevisionDatetime = (DateTime)dataRow["RevisionDatetime"]
                    };
                    iSettings.Add(settingRecord);
                }
            }
            catch (Exception e)
            {
                // The message carries the three filter values so a logged failure can be tied to
                // the exact lookup that caused it.
                var logDetail = new LogDetail
                {
                    Message = $"Unable to execute {storedProcedure} areaName = {areaName}, sectionName = {sectionName}, labelName = {labelName}",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
            }

            // Reached both on success and after a logged failure; an empty list therefore means
            // either no matching settings or an error.
            return iSettings;
        }

        /// <summary>
        /// Returns all name format categories as a list; a NULL Category becomes null, while a NULL
        /// NameFormatCategoryId would fail its int cast and be logged and rethrown.
        /// </summary>
        public List<NameFormatCategory> GetNameFormatCategories()
        {
            try
            {
                const string spSelNameFormatCategoryForWeb = "dbo.spSelNameFormatCategoryForWeb";

                var spCommand = _database.GetStoredProcCommand(spSelNameFormatCategoryForWeb);

                var ds = new System.Data.DataSet();
                // The DataSet table name is only a local label; it must match the Tables lookup
                // below, otherwise that lookup returns null and reading Rows throws
                // NullReferenceException.
                _database.LoadDataSet(spCommand, ds, "RecordType");

                var data = ds.Tables["RecordType"];
                var nameFormatCategories = new List<NameFormatCategory>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    nameFormatCategories.Add(new NameFormatCategory
                    {
                        NameFormatCategoryId = (int)drCurrent["NameFormatCategoryId"],
                        Category = (drCurrent["Category"] is System.DBNull ? null : (string)drCurrent["Category"])
                    });
                }

                return nameFormatCategories;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelNameFormatCategoryForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Returns the PeopleType values for one people code id in the order the procedure returns
        /// them, dropping NULL entries instead of returning them as null.
        /// </summary>
        public string[] GetPeopleTypes(string peopleCodeId)
        {
            try
            {
                const string selPersonTypes = "dbo.spSelPeopleTypesForWeb";

                var spCommand = _database.GetStoredProcCommand(selPersonTypes);

                _database.AddInParameter(spCommand, "PeopleCodeId", DbType.String, peopleCodeId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetPeopleTypes");

                var data = ds.Tables["GetPeopleTypes"];
                var r = new List<string>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // For rows "A", NULL, "B" the result is the two-element array { "A", "B" }.
                    if (!(drCurrent["PeopleType"] is System.DBNull)) r.Add(((string)drCurrent["PeopleType"]));
                }

                return r.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPeopleTypesForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Looks a person up by people code id through the same procedure as
        /// GetPeopleUserByPersonId, sending PersonId as NULL so the code id is the key. It maps
        /// fewer columns than that method: LastNamePrefix, LegalName, Nickname and Suffix stay
        /// unset.
        /// </summary>
        public PeopleUser GetPeopleUserByPeopleCodeId(string peopleCodeId)
        {
            // Named methodName but holds the procedure name; it is reused in the log message.
            const string methodName = "dbo.spSelPersonForWeb";

            try
            {
                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "PersonId", DbType.Int32, null);
                _database.AddInParameter(spCommand, "PeopleCodeId", DbType.String, peopleCodeId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "PeopleUser");

                var data = ds.Tables["PeopleUser"];
                // No row gives null rather than an exception; when several rows come back only the
                // first is mapped and the rest are ignored.
                if (data.Rows.Count < 1) return null;

                var result = new PeopleUser
                {
                    DisplayName = data.Rows[0]["DisplayName"] is System.DBNull ? null : (string)data.Rows[0]["DisplayName"],
                    Email = data.Rows[0]["Email"] is System.DBNull ? null : (string)data.Rows[0]["Email"],
                    FirstName = data.Rows[0]["FirstName"] is System.DBNull ? null : (string)data.Rows[0]["FirstName"],
                    GovernmentId = data.Rows[0]["GovernmentId"] is System.DBNull ? null : (string)data.Rows[0]["GovernmentId"],
                    LastName = data.Rows[0]["LastName"] is System.DBNull ? null : (string)data.Rows[0]["LastName"],
                    MiddleName = data.Rows[0]["MiddleName"] is System.DBNull ? null : (string)data.Rows[0]["MiddleName"],
                    PeopleCodeId = data.Rows[0]["PeopleCodeId"] is System.DBNull ? null : (string)data.Rows[0]["PeopleCodeId"],
                    PeopleId = data.Rows[0]["PeopleId"] is System.DBNull ? null : (string)data.Rows[0]["PeopleId"],
                    PersonId = (int)data.Rows[0]["PersonId"],
                    Prefix = data.Rows[0]["Prefix"] is System.DBNull ? null : (string)data.Rows[0]["Prefix"],
                    Pronoun = data.Rows[0]["Pronoun"] is System.DBNull ? null : (string)data.Rows[0]["Pronoun"]
                };

                return result;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + methodName,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Binds only PersonId; PeopleCodeId is not added at all, whereas the lookup by code id
        /// sends both parameters.
        /// </summary>
        public PeopleUser GetPeopleUserByPersonId(int personId)
        {
            try
            {
                const string selPersonForWeb = "dbo.spSelPersonForWeb";

                var spCommand = _database.GetStoredProcCommand(selPersonForWeb);

                _database.AddInParameter(spCommand, "PersonId", DbType.Int32, personId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "PeopleUser");

                var data = ds.Tables["PeopleUser"];
                // Null for an unknown id. PersonId is cast without a DBNull check, so any returned
                // row must carry it; every other column maps NULL to null.
                if (data.Rows.Count < 1) return null;

                var p = new PeopleUser
                {
                    DisplayName = data.Rows[0]["DisplayName"] is System.DBNull ? null : (string)data.Rows[0]["DisplayName"],
                    Email = data.Rows[0]["Email"] is System.DBNull ? null : (string)data.Rows[0]["Email"],
                    FirstName = data.Rows[0]["FirstName"] is System.DBNull ? null : (string)data.Rows[0]["FirstName"],
                    GovernmentId = data.Rows[0]["GovernmentId"] is System.DBNull ? null : (string)data.Rows[0]["GovernmentId"],
                    LastName = data.Rows[0]["LastName"] is System.DBNull ? null : (string)data.Rows[0]["LastName"],
                    LastNamePrefix = data.Rows[0]["LastNamePrefix"] is System.DBNull ? null : (string)data.Rows[0]["LastNamePrefix"],
                    LegalName = data.Rows[0]["LegalName"] is System.DBNull ? null : (string)data.Rows[0]["LegalName"],
                    MiddleName = data.Rows[0]["MiddleName"] is System.DBNull ? null : (string)data.Rows[0]["MiddleName"],
                    Nickname = data.Rows[0]["Nickname"] is System.DBNull ? null : (string)data.Rows[0]["Nickname"],
                    PeopleCodeId = data.Rows[0]["PeopleCodeId"] is System.DBNull ? null : (string)data.Rows[0]["PeopleCodeId"],
                    PeopleId = data.Rows[0]["PeopleId"] is System.DBNull ? null : (string)data.Rows[0]["PeopleId"],
                    PersonId = (int)data.Rows[0]["PersonId"],
                    Prefix = data.Rows[0]["Prefix"] is System.DBNull ? null : (string)data.Rows[0]["Prefix"],
                    Pronoun = data.Rows[0]["Pronoun"] is System.DBNull ? null : (string)data.Rows[0]["Pronoun"],
                    Suffix = data.Rows[0]["Suffix"] is System.DBNull ? null : (string)data.Rows[0]["Suffix"]
                };

                return p;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Runs a multi-field user search and maps each row to a PeopleUser including UserName;
        /// unlike the single-person lookups it maps no Email, GovernmentId, LegalName or Nickname.
        /// </summary>
        public List<PeopleUser> GetPeopleUsers(UserSearchParameters searchParameters)
        {
            try
            {
                const string searchMethod = "dbo.spSelPersonUserSearchForWeb";

                var spCommand = _database.GetStoredProcCommand(searchMethod);

                // The null-conditional reads let a null searchParameters through: every filter is
                // then sent as NULL instead of the method throwing, and how NULL filters behave is
                // up to the procedure.
                _database.AddInParameter(spCommand, "@Keyword", DbType.String, searchParameters?.Keyword);
                _database.AddInParameter(spCommand, "@UserName", DbType.String, searchParameters?.Username);
                _database.AddInParameter(spCommand, "@PeopleId", DbType.String, searchParameters?.PeopleId);
                _database.AddInParameter(spCommand, "@DisplayName", DbType.String, searchParameters?.FirstName);
                _database.AddInParameter(spCommand, "@MiddleName", DbType.String, searchParameters?.MiddleName);
                _database.AddInParameter(spCommand, "@LastNamePrefix", DbType.String, searchParameters?.LastNamePrefix);
                _database.AddInParameter(spCommand, "@LastName", DbType.String, searchParameters?.LastName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "PeopleUser");

                var data = ds.Tables["PeopleUser"];

                var r = new List<PeopleUser>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // FirstName, LastName, PeopleCodeId, PeopleId and UserName are cast without
                    // DBNull checks. A NULL in any of them throws InvalidCastException, which is
                    // logged and rethrown, so the whole search fails rather than returning
                    // partial results.
                    r.Add(new PeopleUser
                    {
                        DisplayName = (drCurrent["DisplayName"] is System.DBNull ? null : (string)drCurrent["DisplayName"]),
                        FirstName = ((string)drCurrent["FirstName"]),
                        LastName = ((string)drCurrent["LastName"]),
                        LastNamePrefix = (drCurrent["LastNamePrefix"] is System.DBNull ? null : (string)drCurrent["LastNamePrefix"]),
                        MiddleName = (drCurrent["MiddleName"] is System.DBNull ? null : (string)drCurrent["MiddleName"]),
                        PeopleCodeId = ((string)drCurrent["PeopleCodeId"]),
                        PeopleId = ((string)drCurrent["PeopleId"]),
                        PersonId = ((int)drCurrent["PersonId"]),
                        Prefix = (drCurrent["Prefix"] is System.DBNull ? null : (string)drCurrent["Prefix"]),
                        Pronoun = (drCurrent["Pronoun"] is System.DBNull ? null : (string)drCurrent["Pronoun"]),
                        Suffix = (drCurrent["Suffix"] is System.DBNull ? null : (string)drCurrent["Suffix"]),
                        UserName = ((string)drCurrent["UserName"])
                    });
                }
                return r;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonUserSearchForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Reads the person id from an output parameter rather than a result set; a DBNull output
        /// becomes null, which stays distinct from any real id, including 0.
        /// </summary>
        public int? GetPersonIdByUserName(string username)
        {
            // Kept outside the try so the catch can name the procedure in its log message.
            const string spGetPersonUserPersonId = "dbo.spGetPersonUserPersonId";

            try
            {
                var cmd = _database.GetStoredProcCommand(spGetPersonUserPersonId);

                _database.AddInParameter(cmd, "UserName", DbType.String, username);
                _database.AddOutParameter(cmd, "PersonId", DbType.Int32, 0);

                _database.ExecuteNonQuery(cmd);

                // Checking for DBNull before the nullable cast is required, because unboxing
                // DBNull to int? throws instead of producing null.
                int? personId = cmd.Parameters["@PersonId"].Value is DBNull ? null : (int?)cmd.Parameters["@PersonId"].Value;
                return personId;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + spGetPersonUserPersonId,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Lists record-type-to-role mappings as one RecordType per returned row; nothing here
        /// merges rows, so the same RecordTypeId can appear on several entries with different role
        /// names.
        /// </summary>
        public RecordType[] GetPersonTypeRole()
        {
            const string methodName = "dbo.spSelPersonTypeRoleForWeb";

            try
            {
                var spCommand = _database.GetStoredProcCommand(methodName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetPersonTypeRole");

                var data = ds.Tables["GetPersonTypeRole"];
                var list = new List<RecordType>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // RoleName lands in PersonTypeRoleName and is cast without a DBNull check, so
                    // a NULL role name fails the whole call.
                    list.Add(new RecordType
                    {
                        CodeValueKey = (drCurrent["CodeValueKey"] is System.DBNull ? null : (string)drCurrent["CodeValueKey"]),
                        Description = (drCurrent["Description"] is System.DBNull ? null : (string)drCurrent["Description"]),
                        RecordTypeId = ((int)drCurrent["RecordTypeId"]),
                        PersonTypeRoleName = ((string)drCurrent["RoleName"])
                    });
                }
                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + methodName,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Resolves a person's primary email through a scalar function over a text command.
        /// </summary>
        public string GetPrimaryEmail(int personId)
        {
            string primaryEmail;

            try
            {
                var cmd = _database.GetSqlStringCommand("select dbo.fnGetPrimaryEmailByPersonId(@PersonId)");

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);

                object o = _database.ExecuteScalar(cmd);

                // Both a NULL result (DBNull) and no row at all (null, whose string cast stays
                // null) end as a null email.
                primaryEmail = o is System.DBNull ? null : (string)o;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.fnGetPrimaryEmailByPersonId",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }

            return primaryEmail;
        }

        /// <summary>
        /// Maps a people type to its record type id through a result set.
        /// </summary>
        public int GetRecordTypeId(string peopleType)
        {
            try
            {
                const string methodName = "dbo.spSelRecordTypesForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "PeopleType", DbType.String, peopleType);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetRecordTypeId");

                var data = ds.Tables["GetRecordTypeId"];
                // Returns 0 when no row matches, so 0 is the not-found value; with several matches
                // only the first row's id is used.
                if (data.Rows.Count < 1) return 0;

                return (int)data.Rows[0]["RecordTypeId"];
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelRecordTypesForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Role names for a record type identified by its code value key, with NULL names dropped;
        /// GetRolesFromRecordType answers the same kind of question keyed by the numeric id.
        /// </summary>
        public string[] GetRecordTypeRoles(string codeValueKey)
        {
            try
            {
                const string methodName = "dbo.spSelPersonTypeRolesForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "CodeValueKey", DbType.String, codeValueKey);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetRecordTypeRoles");

                var data = ds.Tables["GetRecordTypeRoles"];
                var r = new List<string>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    if (!(drCurrent["RoleName"] is System.DBNull)) r.Add(((string)drCurrent["RoleName"]));
                }

                return r.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonTypeRolesForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Keeps only rows whose IsPeopleType equals 1; that column must hold an int, since
        /// unboxing any other type throws. Code and description come from the RecordType and
        /// RecordTypeDesc columns, not from the CodeValueKey and Description columns the other
        /// RecordType readers use.
        /// </summary>
        public RecordType[] GetRecordTypes()
        {
            try
            {
                const string methodName = "dbo.spSelAllRecordTypes";

                var spCommand = _database.GetStoredProcCommand(methodName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "RecordType");

                var data = ds.Tables["RecordType"];
                var recordTypes = new List<RecordType>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // A row with IsPeopleType 0 is skipped, so the array can be shorter than the
                    // procedure's result set.
                    if ((int)drCurrent["IsPeopleType"] == 1)
                    {
                        recordTypes.Add(new RecordType
                        {
                            CodeValueKey = (drCurrent["RecordType"] is System.DBNull ? null : (string)drCurrent["RecordType"]),
                            Description = (drCurrent["RecordTypeDesc"] is System.DBNull ? null : (string)drCurrent["RecordTypeDesc"]),
                            RecordTypeId = ((int)drCurrent["RecordTypeId"])
                        });
                    }
                }

                return recordTypes.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelAllRecordTypes",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The reverse of GetRecordTypeRoles: record types mapped to one role name, each carrying
        /// the PersonTypeRoleId that DeleteMappingRoleRecordType needs to remove that single
        /// mapping.
        /// </summary>
        public RecordType[] GetRoleRecordTypes(string roleName)
        {
            try
            {
                const string methodName = "dbo.spSelPersonTypeByRoleForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "RoleName", DbType.String, roleName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetRoleRecordTypes");

                var data = ds.Tables["GetRoleRecordTypes"];
                var list = new List<RecordType>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    list.Add(new RecordType
                    {
                        CodeValueKey = (drCurrent["CodeValueKey"] is System.DBNull ? null : (string)drCurrent["CodeValueKey"]),
                        Description = (drCurrent["Description"] is System.DBNull ? null : (string)drCurrent["Description"]),
                        RecordTypeId = ((int)drCurrent["RecordTypeId"]),
                        PersonTypeRoleId = ((int)drCurrent["PersonTypeRoleId"])
                    });
                }
                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonTypeByRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Same procedure name pattern as DeleteRecordTypeMappings but the select variant: role
        /// names mapped to one record type, NULL names dropped.
        /// </summary>
        public string[] GetRolesFromRecordType(int recordTypeId)
        {
            try
            {
                const string methodName = "dbo.spSelPersonTypeRoleByIdForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "PersonTypeId", DbType.Int32, recordTypeId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "GetRolesFromRecordType");

                var data = ds.Tables["GetRolesFromRecordType"];
                var list = new List<string>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    if (!(drCurrent["RoleName"] is System.DBNull)) list.Add(((string)drCurrent["RoleName"]));
                }

                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonTypeRoleByIdForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Loads every option detail across all options, each carrying its parent SiteMapOptionId;
        /// grouping details under their options is left to the caller.
        /// </summary>
        public SiteMapOptionDetail[] GetSiteMapOptionDetails()
        {
            try
            {
                const string methodName = "dbo.spSelSiteMapOptionDetailsForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "SiteMapOptionDetail");

                var data = ds.Tables["SiteMapOptionDetail"];
                var list = new List<SiteMapOptionDetail>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // IsAssigned arrives as an int and becomes true for anything above zero: 0
                    // gives false, 3 gives true. IsCustom must be a non-NULL bit, and a NULL
                    // NameFormatCategoryId becomes a null NameFormatCategory.
                    list.Add(new Models.SiteMapOptionDetail
                    {
                        ExternalLink = (drCurrent["ExternalLink"] is System.DBNull ? null : (string)drCurrent["ExternalLink"]),
                        IsAssigned = ((int)drCurrent["IsAssigned"]) > 0,
                        IsCustom = ((bool)drCurrent["IsCustom"]),
                        LinkId = (drCurrent["LinkId"] is System.DBNull ? null : (string)drCurrent["LinkId"]),
                        NameFormatCategory = (drCurrent["NameFormatCategoryId"] is System.DBNull ? null : (int?)drCurrent["NameFormatCategoryId"]),
                        SiteMapOptionDetailId = ((int)drCurrent["SiteMapOptionDetailId"]),
                        SiteMapOptionId = ((int)drCurrent["SiteMapOptionId"]),
                        SortOrder = ((int)drCurrent["SortOrder"])
                    });
                }

                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelSiteMapOptionDetailsForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Details of one option as seen by one site map role. IsVisible and
        /// SiteMapOptionDetailRoleId are nullable, so a NULL stays distinct from false and from id
        /// 0; a null link id leaves nothing to pass to DeleteSiteMapOptionDetailRole.
        /// </summary>
        public SiteMapOptionDetailRole[] GetSiteMapOptionDetailsRole(int sitemapRoleId, int sitemapOptionId)
        {
            try
            {
                const string methodName = "dbo.spSelSiteMapOptionDetailsByRoleForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "SiteMapRoleId", DbType.Int32, sitemapRoleId);
                _database.AddInParameter(spCommand, "SiteMapOptionId", DbType.Int32, sitemapOptionId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "SiteMapOptionDetailRole");

                var data = ds.Tables["SiteMapOptionDetailRole"];
                var list = new List<SiteMapOptionDetailRole>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // IsInclude is true only for exactly 1, unlike IsAssigned in the detail list,
                    // which accepts any positive value: 1 gives true, 2 gives false.
                    list.Add(new Models.SiteMapOptionDetailRole
                    {
                        IsCustom = ((bool)drCurrent["IsCustom"]),
                        IsInclude = ((int)drCurrent["IsInclude"] == 1),
                        IsVisible = (drCurrent["IsVisible"] is System.DBNull ? null : (bool?)drCurrent["IsVisible"]),
                        LinkId = (drCurrent["LinkId"] is System.DBNull ? null : (string)drCurrent["LinkId"]),
                        SiteMapOptionDetailId = ((int)drCurrent["SiteMapOptionDetailId"]),
                        SiteMapOptionDetailRoleId = (drCurrent["SiteMapOptionDetailRoleId"] is System.DBNull ? null : (int?)drCurrent["SiteMapOptionDetailRoleId"])
                    });
                }

                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelSiteMapOptionDetailsByRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Loads every top-level option with the same field rules as the detail list: IsAssigned is
        /// true above zero, and IsCustom and SortOrder must be non-NULL.
        /// </summary>
        public SiteMapOption[] GetSiteMapOptions()
        {
            try
            {
                const string methodName = "dbo.spSelSiteMapOptionsForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "SiteMapOption");

                var data = ds.Tables["SiteMapOption"];
                var list = new List<Models.SiteMapOption>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    list.Add(new Models.SiteMapOption
                    {
                        ExternalLink = (drCurrent["ExternalLink"] is System.DBNull ? null : (string)drCurrent["ExternalLink"]),
                        IsAssigned = ((int)drCurrent["IsAssigned"]) > 0,
                        IsCustom = ((bool)drCurrent["IsCustom"]),
                        LinkId = (drCurrent["LinkId"] is System.DBNull ? null : (string)drCurrent["LinkId"]),
                        SiteMapOptionId = ((int)drCurrent["SiteMapOptionId"]),
                        SortOrder = ((int)drCurrent["SortOrder"])
                    });
                }

                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelSiteMapOptionsForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// siteMapRoleId is nullable and a null goes out as database NULL; what the procedure
        /// returns for NULL is its own rule.
        /// </summary>
        public SiteMapOptionRole[] GetSiteMapOptionsRole(int? siteMapRoleId)
        {
            try
            {
                const string methodName = "dbo.spSelSiteMapOptionsByRoleForWeb";
                var spCommand = _database.GetStoredProcCommand(methodName);

                _database.AddInParameter(spCommand, "SiteMapRoleId", DbType.Int32, siteMapRoleId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "SiteMapOptionRole");

                var data = ds.Tables["SiteMapOptionRole"];
                var list = new List<SiteMapOptionRole>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    // Same conversions as the detail-level role list: IsInclude needs exactly 1,
                    // and a NULL IsVisible or SiteMapOptionRoleId stays null.
                    list.Add(new Models.SiteMapOptionRole
                    {
                        IsCustom = (bool)drCurrent["IsCustom"],
                        IsInclude = ((int)drCurrent["IsInclude"] == 1),
                        IsVisible = (drCurrent["IsVisible"] is System.DBNull ? null : (bool?)drCurrent["IsVisible"]),
                        LinkId = (drCurrent["LinkId"] is System.DBNull ? null : (string)drCurrent["LinkId"]),
                        SiteMapOptionId = ((int)drCurrent["SiteMapOptionId"]),
                        SiteMapOptionRoleId = (drCurrent["SiteMapOptionRoleId"] is System.DBNull ? null : (int?)drCurrent["SiteMapOptionRoleId"])
                    });
                }

                return list.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelSiteMapOptionsByRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Returns a List rather than an array like most readers here; a NULL RoleName becomes
        /// null, while SiteMapRoleId and SortOrder must be present.
        /// </summary>
        public List<SiteMapRole> GetSiteMapRoles()
        {
            try
            {
                const string methodName = "dbo.spSelSiteMapRolesForWeb";

                var spCommand = _database.GetStoredProcCommand(methodName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "SiteMapRole");

                var data = ds.Tables["SiteMapRole"];
                var siteMapRoles = new List<SiteMapRole>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    siteMapRoles.Add(new SiteMapRole
                    {
                        RoleName = (drCurrent["RoleName"] is System.DBNull ? null : (string)drCurrent["RoleName"]),
                        SiteMapRoleId = ((int)drCurrent["SiteMapRoleId"]),
                        SortOrder = ((int)drCurrent["SortOrder"])
                    });
                }

                return siteMapRoles;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelSiteMapRolesForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Looks up a temporary user by user name; the TemporaryUserId column becomes Id on the
        /// model.
        /// </summary>
        public TemporaryUser GetTemporaryUserByUserName(string userName)
        {
            try
            {
                const string spSelTemporaryUser = "dbo.spSelTemporaryUserByUserNameForWeb";

                var spCommand = _database.GetStoredProcCommand(spSelTemporaryUser);

                _database.AddInParameter(spCommand, "UserName", DbType.String, userName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "TemporaryUser");

                var data = ds.Tables["TemporaryUser"];
                // No row gives null; with several rows only the first is mapped.
                if (data.Rows.Count < 1) return null;

                var result = new TemporaryUser
                {
                    Email = (data.Rows[0]["Email"] is System.DBNull ? null : (string)data.Rows[0]["Email"]),
                    FirstName = (data.Rows[0]["FirstName"] is System.DBNull ? null : (string)data.Rows[0]["FirstName"]),
                    Id = ((int)data.Rows[0]["TemporaryUserId"]),
                    LastName = (data.Rows[0]["LastName"] is System.DBNull ? null : (string)data.Rows[0]["LastName"]),
                    UserName = (data.Rows[0]["UserName"] is System.DBNull ? null : (string)data.Rows[0]["UserName"])
                };

                return result;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelTemporaryUserByUserNameForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Searches temporary users but returns PeopleUser objects with only FirstName, LastName
        /// and UserName set; PersonId and the other fields keep their defaults. Those three columns
        /// are cast without DBNull checks, so one NULL fails the whole search.
        /// </summary>
        public List<PeopleUser> GetTemporaryUsers(UserSearchParameters searchParameters)
        {
            try
            {
                const string searchMethod = "dbo.spSelTemporaryUserSearchForWeb";

                var spCommand = _database.GetStoredProcCommand(searchMethod);

                // Only four filters apply here, and as in the person search a null
                // searchParameters sends all of them as NULL.
                _database.AddInParameter(spCommand, "@Keyword", DbType.String, searchParameters?.Keyword);
                _database.AddInParameter(spCommand, "@UserName", DbType.String, searchParameters?.Username);
                _database.AddInParameter(spCommand, "@FirstName", DbType.String, searchParameters?.FirstName);
                _database.AddInParameter(spCommand, "@LastName", DbType.String, searchParameters?.LastName);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "PeopleUser");

                var data = ds.Tables["PeopleUser"];

                var r = new List<PeopleUser>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                    r.Add(new PeopleUser
                    {
                        FirstName = ((string)drCurrent["FirstName"]),
                        LastName = ((string)drCurrent["LastName"]),
                        UserName = ((string)drCurrent["UserName"])
                    });

                return r;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelTemporaryUserSearchForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Reads a person's user name from an output parameter; a DBNull output becomes null.
        /// </summary>
        public string GetUserNameByPersonId(int personId)
        {
            const string spGetPersonUserUserName = "dbo.spGetPersonUserUserName";

            try
            {
                var cmd = _database.GetStoredProcCommand(spGetPersonUserUserName);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);
                // For an output parameter the last argument is its size, so 256 bounds how many
                // characters of the user name the provider returns.
                _database.AddOutParameter(cmd, "UserName", DbType.String, 256);

                _database.ExecuteNonQuery(cmd);

                return cmd.Parameters["@UserName"].Value is DBNull ? null : (string)cmd.Parameters["@UserName"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spGetPersonUserUserName",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Loads the full relation list only to test whether it has any row: zero rows gives false,
        /// one or more gives true.
        /// </summary>
        public bool HasStudentSharedAccess(int relativeId)
        {
            const string method = "dbo.spSelStudentsByRelativeForWeb";

            try
            {
                var spCommand = _database.GetStoredProcCommand(method);

                _database.AddInParameter(spCommand, "@RelativeId", DbType.Int32, relativeId);

                System.Data.DataSet ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "RelationList");

                return ds.Tables["RelationList"].Rows.Count > 0;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute " + method,
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Creates the shared database object from configuration under the inherited connection
        /// name, replacing whatever _database held. Any failure is swallowed without logging:
        /// _database is set to null and false returned, after which the other methods fail inside
        /// their try blocks and log and rethrow, or return false or an empty list where they do not
        /// rethrow.
        /// </summary>
        public bool InitializeDatabase()
        {
            try
            {
                _database = DatabaseFactory.CreateDatabase(this._connectionName);
                return true;
            }
            catch
            {
                // Clearing the field means a failed setup never leaves an earlier database object
                // in use.
                _database = null;
                return false;
            }
        }

        /// <summary>
        /// Adds one role to a record type and returns nothing; the new mapping's PersonTypeRoleId
        /// can be read afterwards through GetRoleRecordTypes.
        /// </summary>
        public void InsertRecordTypeMapping(int recordTypeId, string role)
        {
            try
            {
                const string spInsPersonTypeRole = "dbo.spInsPersonTypeRole";

                var cmd = _database.GetStoredProcCommand(spInsPersonTypeRole);

                _database.AddOutParameter(cmd, "PersonTypeRoleId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "PersonTypeId", DbType.Int32, recordTypeId);
                _database.AddInParameter(cmd, "RoleName", DbType.String, role);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsPersonTypeRole",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Maps each row through GetRoleChange; any mapping error escapes the helper and is logged
        /// here as a failure of the procedure.
        /// </summary>
        public RoleChange[] RetrieveRoleChanges(int personId)
        {
            const string spSelPersonTypeRoleChanges = "dbo.spSelPersonTypeRoleChanges";

            try
            {
                var cmd = _database.GetStoredProcCommand(spSelPersonTypeRoleChanges);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(cmd, ds, "RoleChange");

                var data = ds.Tables["RoleChange"];
                var r = new List<RoleChange>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    r.Add(GetRoleChange(drCurrent));
                }

                return r.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelPersonTypeRoleChanges",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Maps each row through GetRoleQueue, which fills only the id, section name, action and
        /// status.
        /// </summary>
        public Models.RoleQueue[] RetrieveRoleQueue(int personId)
        {
            const string spSelRoleQueue = "dbo.spSelRoleQueueByPersonForWeb";

            try
            {
                var cmd = _database.GetStoredProcCommand(spSelRoleQueue);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(cmd, ds, "RoleQueue");

                var data = ds.Tables["RoleQueue"];
                var r = new List<Models.RoleQueue>();
                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    r.Add(GetRoleQueue(drCurrent));
                }

                return r.ToArray();
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelRoleQueueByPersonForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Validates before any database work: a blank or whitespace AreaName or LabelName throws
        /// ArgumentException inside the try, which is caught, logged and turned into false. A null
        /// setting also ends as false, through a NullReferenceException in the check. SectionName
        /// may be blank.
        /// </summary>
        public bool SaveInstitutionSetting(InstitutionSetting setting)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(setting.AreaName) || string.IsNullOrWhiteSpace(setting.LabelName))
                {
                    throw new ArgumentException("Invalid values for AreaName or LabelName", nameof(setting));
                }

                const string spUpdInstitutionSetting = "dbo.spUpdInstitutionSetting";

                var cmd = _database.GetStoredProcCommand(spUpdInstitutionSetting);

                _database.AddInParameter(cmd, "@AreaName", DbType.String, setting.AreaName);
                _database.AddInParameter(cmd, "@SectionName", DbType.String, setting.SectionName); 
                _database.AddInParameter(cmd, "@LabelName", DbType.String, setting.LabelName);
                _database.AddInParameter(cmd, "@Setting", DbType.String, setting.Setting);
                // PersonId is nullable; a null goes out as database NULL.
                _database.AddInParameter(cmd, "@PersonId", DbType.Int32, setting.PersonId);

                _database.ExecuteNonQuery(cmd);
                return true;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdInstitutionSetting",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                return false;
            }
        }

        /// <summary>
        /// Inserts a role by name only; SortOrder is not sent, and the returned id is what
        /// UpdateSiteMapRole and DeleteSiteMapRole take.
        /// </summary>
        public int SaveSiteMapRole(SiteMapRole siteMapRole)
        {
            try
            {
                const string spInsSiteMapRole = "dbo.spInsSiteMapRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spInsSiteMapRole);

                _database.AddOutParameter(cmd, "SiteMapRoleId", DbType.Int32, 0);
                _database.AddInParameter(cmd, "RoleName", DbType.String, siteMapRole.RoleName);

                _database.ExecuteNonQuery(cmd);

                // A NULL identity output would fail the int cast and be logged and rethrown.
                return (int)cmd.Parameters["@SiteMapRoleId"].Value;
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spInsSiteMapRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Rewrites an option's link fields keyed on SiteMapOptionId; its position is changed
        /// separately through UpdateSiteMapOptionSort.
        /// </summary>
        public void UpdateSiteMapOption(SiteMapOption siteMapOption)
        {
            try
            {
                const string spUpdSiteMapOption = "dbo.spUpdSiteMapOptionForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdSiteMapOption);

                _database.AddInParameter(cmd, "SiteMapOptionId", DbType.Int32, siteMapOption.SiteMapOptionId);
                _database.AddInParameter(cmd, "LinkId", DbType.String, siteMapOption.LinkId);
                _database.AddInParameter(cmd, "ExternalLink", DbType.String, siteMapOption.ExternalLink);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdSiteMapOptionForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Sends IsCustom and NameFormatCategory as well as the link fields; a null
        /// NameFormatCategory goes out as database NULL.
        /// </summary>
        public void UpdateSiteMapOptionDetail(SiteMapOptionDetail siteMapOptionDetail)
        {
            try
            {
                const string spUpdSiteMapOptionDetail = "dbo.spUpdSiteMapOptionDetailForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdSiteMapOptionDetail);

                _database.AddInParameter(cmd, "SiteMapOptionDetailId", DbType.Int32, siteMapOptionDetail.SiteMapOptionDetailId);
                _database.AddInParameter(cmd, "LinkId", DbType.String, siteMapOptionDetail.LinkId);
                _database.AddInParameter(cmd, "ExternalLink", DbType.String, siteMapOptionDetail.ExternalLink);
                _database.AddInParameter(cmd, "IsCustom", DbType.String, siteMapOptionDetail.IsCustom);
                _database.AddInParameter(cmd, "NameFormatCategoryId", DbType.Int32, siteMapOptionDetail.NameFormatCategory);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdSiteMapOptionDetailForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Moves one detail only; reordering several means one call per item, each its own command
        /// with no shared transaction, so a failure partway leaves the earlier moves saved.
        /// </summary>
        public void UpdateSiteMapOptionDetailSort(int id, int sortOrder)
        {
            try
            {
                const string spUpdSiteMapOptionDetailSortForWeb = "dbo.spUpdSiteMapOptionDetailSortForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdSiteMapOptionDetailSortForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionDetailId", DbType.Int32, id);
                _database.AddInParameter(cmd, "SortOrder", DbType.String, sortOrder);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdSiteMapOptionDetailSortForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// The option-level counterpart of the detail sort update, with the same one-item-per-call
        /// behaviour.
        /// </summary>
        public void UpdateSiteMapOptionSort(int id, int sortOrder)
        {
            try
            {
                const string spUpdSiteMapOptionSortForWeb = "dbo.spUpdSiteMapOptionSortForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdSiteMapOptionSortForWeb);

                _database.AddInParameter(cmd, "SiteMapOptionId", DbType.Int32, id);
                _database.AddInParameter(cmd, "SortOrder", DbType.String, sortOrder);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdSiteMapOptionSortForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Unlike SaveSiteMapRole, sends SortOrder along with the id and name.
        /// </summary>
        public void UpdateSiteMapRole(SiteMapRole siteMapRole)
        {
            try
            {
                const string spUpdSiteMapRole = "dbo.spUpdSiteMapRoleForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdSiteMapRole);

                _database.AddInParameter(cmd, "SiteMapRoleId", DbType.Int32, siteMapRole.SiteMapRoleId);
                _database.AddInParameter(cmd, "RoleName", DbType.String, siteMapRole.RoleName);
                _database.AddInParameter(cmd, "SortOrder", DbType.String, siteMapRole.SortOrder);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdSiteMapRoleForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Renames a temporary user by old user name. True only when the procedure's RETURN value
        /// is above zero: 1 gives true, 0 or any negative value gives false. Errors still throw
        /// after logging, so false and an exception are separate outcomes.
        /// </summary>
        public bool UpdateTemporaryUserName(string oldUserName, string newUserName)
        {
            try
            {
                const string spUpdTemporaryUserName = "dbo.spUpdTemporaryUserNameForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdTemporaryUserName);

                _database.AddInParameter(cmd, "OldUserName", DbType.String, oldUserName);
                _database.AddInParameter(cmd, "NewUserName", DbType.String, newUserName);
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(cmd);

                return ((int)cmd.Parameters["@ReturnStatus"].Value > 0);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdUserNameForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Renames the user account of one person; the same greater-than-zero rule turns the
        /// procedure's RETURN value into the result.
        /// </summary>
        public bool UpdateUserName(string newUserName, int personId)
        {
            try
            {
                const string spUpdUserName = "dbo.spUpdUserNameForWeb";

                var cmd = _database.GetStoredProcCommand(spUpdUserName);

                _database.AddInParameter(cmd, "PersonId", DbType.Int32, personId);
                _database.AddInParameter(cmd, "NewUserName", DbType.String, newUserName);
                _database.AddParameter(cmd, "@ReturnStatus", DbType.Int32, ParameterDirection.ReturnValue, null, DataRowVersion.Default, null);

                _database.ExecuteNonQuery(cmd);

                return ((int)cmd.Parameters["@ReturnStatus"].Value > 0);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdUserNameForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Writes back status and reviser for one queue entry. GetRoleQueue does not fill
        /// RevisionById, so an entry taken from RetrieveRoleQueue must have it set before this
        /// call, or whatever default it holds is sent.
        /// </summary>
        public void UpdRoleQueue(Models.RoleQueue roleQueue)
        {
            const string spUpdRoleQueue = "dbo.spUpdRoleQueueForWeb";

            try
            {
                var cmd = _database.GetStoredProcCommand(spUpdRoleQueue);

                _database.AddInParameter(cmd, "RoleQueueId", DbType.Int32, roleQueue.RoleQueueId);
                _database.AddInParameter(cmd, "Status", DbType.String, roleQueue.Status);
                _database.AddInParameter(cmd, "RevisionById", DbType.String, roleQueue.RevisionById);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelRoleQueueByPersonForWeb",
                    Exception = e,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Has no try/catch of its own; a cast failure reaches the caller's catch, which logs it as
        /// a failure of the role-change procedure.
        /// </summary>
        private RoleChange GetRoleChange(System.Data.DataRow dataRow)
        {
            // IsCurrent, PersonTypeRoleId and WasDeleted are unboxed directly, so each must be
            // non-NULL and of the exact type; only RoleName tolerates NULL.
            return new RoleChange
            {
                IsCurrent = ((bool)dataRow["IsCurrent"]),
                PersonTypeRoleId = ((int)dataRow["PersonTypeRoleId"]),
                WasDeleted = ((bool)dataRow["WasDeleted"]),
                Name = (dataRow["RoleName"] is System.DBNull ? null : (string)dataRow["RoleName"])
            };
        }

        /// <summary>
        /// RoleQueueId must be present; the three text columns map NULL to null.
        /// </summary>
        private Models.RoleQueue GetRoleQueue(System.Data.DataRow dataRow)
        {
            return new Models.RoleQueue
            {
                RoleQueueId = (int)dataRow["RoleQueueId"],
                SectionName = (dataRow["SectionName"] is System.DBNull ? null : (string)dataRow["SectionName"]),
                Action = (dataRow["Action"] is System.DBNull ? null : (string)dataRow["Action"]),
                Status = (dataRow["Status"] is System.DBNull ? null : (string)dataRow["Status"])
            };
        }

        /// <summary>
        /// Returns the provisioning row for one area, null when none exists; with several rows only
        /// the first is mapped.
        /// </summary>
        public UserAccountProvision GetUserAccountProvisionByArea(int area)
        {
            try
            {
                const string procedure = "dbo.spSelUserAccountProvisionByArea";
                var spCommand = _database.GetStoredProcCommand(procedure);

                _database.AddInParameter(spCommand, "Area", DbType.Int32, area);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "UserAccountProvision");

                var data = ds.Tables["UserAccountProvision"];

                return data.Rows.Count == 0 ? null : GetUserAccountProvision(data.Rows[0]);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelUserAccountProvisionByArea",
                    Exception = ex,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Same mapping as the lookup by area, keyed on the row id instead.
        /// </summary>
        public UserAccountProvision GetUserAccountProvisionById(int id)
        {
            try
            {
                const string procedure = "dbo.spSelUserAccountProvisionById";
                var spCommand = _database.GetStoredProcCommand(procedure);

                _database.AddInParameter(spCommand, "UserAccountProvisionId", DbType.Int32, id);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "UserAccountProvision");

                var data = ds.Tables["UserAccountProvision"];

                return data.Rows.Count == 0 ? null : GetUserAccountProvision(data.Rows[0]);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelUserAccountProvisionById",
                    Exception = ex,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Maps every provisioning row through the shared helper, so all three readers convert
        /// columns identically.
        /// </summary>
        public UserAccountProvision[] GetUserAccountProvisions()
        {
            try
            {
                const string procedure = "dbo.spSelUserAccountProvision";
                var spCommand = _database.GetStoredProcCommand(procedure);

                var ds = new System.Data.DataSet();
                _database.LoadDataSet(spCommand, ds, "UserAccountProvision");

                var data = ds.Tables["UserAccountProvision"];
                var list = new List<UserAccountProvision>();

                foreach (System.Data.DataRow drCurrent in data.Rows)
                {
                    list.Add(GetUserAccountProvision(drCurrent));
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spSelUserAccountProvision",
                    Exception = ex,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Sends the editable fields plus the reviser's person id; AccountFormatJsonDefault, Area
        /// and RoleName are mapped on read but not written here.
        /// </summary>
        public void UpdateUserAccountProvision(UserAccountProvision uaProvision)
        {
            try
            {
                const string procedure = "dbo.spUpdUserAccountProvision";
                var cmd = _database.GetStoredProcCommand(procedure);

                _database.AddInParameter(cmd, "UserAccountProvisionId", DbType.Int32, uaProvision.UserAccountProvisionId);
                _database.AddInParameter(cmd, "UserStoreNameAuth", DbType.String, uaProvision.UserStoreNameAuth);
                _database.AddInParameter(cmd, "UserStoreNameCreation", DbType.String, uaProvision.UserStoreNameCreation);
                _database.AddInParameter(cmd, "AccountFormatJson", DbType.String, uaProvision.AccountFormatJson);
                // The cast to object gives both branches of the conditional a common type; a
                // RoleId of 0 goes out as database NULL.
                _database.AddInParameter(cmd, "RoleId", DbType.Int32, (uaProvision.RoleId == 0) ? null : (object) uaProvision.RoleId);
                _database.AddInParameter(cmd, "RevisionPersonId", DbType.Int32, uaProvision.RevisionPersonId);

                _database.ExecuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                var logDetail = new LogDetail
                {
                    Message = "Unable to execute dbo.spUpdUserAccountProvision",
                    Exception = ex,
                    Layer = typeof(SelfServiceDataAccess).FullName
                };

                LoggerHelper.LogError(logDetail);
                throw;
            }
        }

        /// <summary>
        /// Maps one provisioning row. Area is unboxed as byte and then widened, because a boxed
        /// value can only be unboxed to its exact stored type. Casting the cell straight to int
        /// would throw InvalidCastException. A NULL RoleId, which the matching update method
        /// writes for a RoleId of 0, reads back as 0.
        /// </summary>
        private UserAccountProvision GetUserAccountProvision(System.Data.DataRow dataRow)
        {
            return new UserAccountProvision
            {
                AccountFormatJson = dataRow["AccountFormatJson"] is System.DBNull ? null : (string)dataRow["AccountFormatJson"],
                AccountFormatJsonDefault = dataRow["AccountFormatJsonDefault"] is System.DBNull ? null : (string)dataRow["AccountFormatJsonDefault"],
                Area = (byte)dataRow["Area"],
                RoleId = dataRow["RoleId"] is System.DBNull ? 0 : (int)dataRow["RoleId"],
                UserAccountProvisionId = (int)dataRow["UserAccountProvisionId"],
                UserStoreNameAuth = dataRow["UserStoreNameAuth"] is System.DBNull ? null : (string)dataRow["UserStoreNameAuth"],
                UserStoreNameCreation = dataRow["UserStoreNameCreation"] is System.DBNull ? null : (string)dataRow["UserStoreNameCreation"],
                RoleName = dataRow["RoleName"] is System.DBNull ? null : (string)dataRow["RoleName"],
            };
        }

        #endregion Methods
    }
}
