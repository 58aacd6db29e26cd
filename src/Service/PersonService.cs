/*
 * Passes person and user lookups through to SelfServiceDataAccess. Each public method wraps its
 * call in the same handler, which builds a LogDetail tagged with this class's full name, logs the
 * exception, and rethrows it with `throw;` so the original stack trace is kept.
 * GetPeopleUserByUsername reuses the int-id GetPeopleUser overload.
 */
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Logger;
using System;

namespace Tormevo.PowerCampus.Administration.Service
{
	public class PersonService
	{
		/// <summary>
		/// Created once in the constructor and shared by every method of the instance.
		/// </summary>
		SelfServiceDataAccess SelfServiceDA { get; }

		public PersonService()
		{
			SelfServiceDA = new SelfServiceDataAccess();
		}

		public bool CreatePersonUser(int personId, string userName, string nonQualifiedUserName)
		{
			try
			{
				return SelfServiceDA.CreatePersonUser(personId, userName, nonQualifiedUserName);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				// Rethrows after logging, so callers still see the failure.
				throw;
			}
		}

		public string GetEmailRegExp()
		{
			try
			{
				return SelfServiceDA.GetEmailRegExp();
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public PeopleUser GetPeopleUser(int personId)
		{
			try
			{
				return SelfServiceDA.GetPeopleUserByPersonId(personId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public PeopleUser GetPeopleUser(string peopleId)
		{
			try
			{
				// A null or empty id returns null without querying.
				if (string.IsNullOrEmpty(peopleId))
					return null;

				// Adds the "P" prefix before the lookup: "000123" is looked up as "P000123".
				return SelfServiceDA.GetPeopleUserByPeopleCodeId("P" + peopleId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public PeopleUser GetPeopleUserByUsername(string username)
		{
			try
			{
				// An unknown username gives no personId and the method returns null. If the nested
				// GetPeopleUser call fails, its exception is logged there and again in this catch.
				var personId = SelfServiceDA.GetPersonIdByUserName(username);

				if (personId.HasValue)
					return GetPeopleUser(personId.Value);
				else
					return null;
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public string GetPrimaryEmail(int personId)
		{
			try
			{
				return SelfServiceDA.GetPrimaryEmail(personId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}

		public string GetUserNameByPersonId(int personId)
		{
			try
			{
				return SelfServiceDA.GetUserNameByPersonId(personId);
			}
			catch (Exception ex)
			{
				var logDetail = new LogDetail();
				logDetail.Layer = typeof(PersonService).FullName;
				logDetail.Message = ex.Message;
				logDetail.Exception = ex;
				LoggerHelper.LogError(logDetail);
				throw;
			}
		}
	}
}
