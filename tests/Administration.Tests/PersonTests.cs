/*
 * Exercises PersonService and SelfServiceDataAccess against the database. Persons are inserted
 * directly with SQL through NewPerson and TestData.Dbo. The tests then create, look up, rename,
 * search and delete person users, and read people types, temporary users, assistants and
 * relatives. The last tests cover role changes and the role queue. Every test makes its own rows
 * with TestData.Unique values, so counts and Single checks see only that test's data.
 */
using System;
using System.Linq;
using Tormevo.PowerCampus.Administration.DataAccess;
using Tormevo.PowerCampus.Administration.Models;
using Tormevo.PowerCampus.Administration.Service;
using Xunit;

namespace Tormevo.PowerCampus.Administration.Tests
{
    public class PersonTests
    {
        private readonly PersonService _persons = new PersonService();
        private readonly SelfServiceDataAccess _data = new SelfServiceDataAccess();

        /// <summary>Inserts a person, which no call of the project creates.</summary>
        private static (int PersonId, string PeopleId) NewPerson(string firstName = "Ada", string lastName = "Lovelace")
        {
            // PeopleId is the first nine characters of a unique string, and Substring throws if
            // that string is shorter. PeopleCodeId is the same id with a leading 'P', which is why
            // GetPeopleTypes is later called with "P" + peopleId.
            var peopleId = TestData.Unique("").Substring(0, 9);
            // The value Dbo returns is used as the new PersonId. The display name is built in SQL
            // as first name, a space and last name.
            var id = TestData.Dbo("INSERT INTO dbo.Person (PeopleId, PeopleCodeId, FirstName, MiddleName, LastName, DisplayName) VALUES (@id, CONCAT('P', @id), @first, 'M', @last, CONCAT(@first, ' ', @last))",
                ("@id", peopleId), ("@first", firstName), ("@last", lastName));
            return (id, peopleId);
        }

        [Fact]
        public void PersonUsersAreCreatedAndLookedUp()
        {
            var (personId, peopleId) = NewPerson();
            var other = NewPerson();
            var userName = TestData.Unique("ada");
            // Of the two addresses only the second is primary, so GetPrimaryEmail has to choose by
            // IsPrimary and not by row order.
            TestData.Dbo("INSERT INTO dbo.EmailAddress (PersonId, Email, IsPrimary) VALUES (@p, 'other@campus.test', 0), (@p, 'ada@campus.test', 1)", ("@p", personId));

            Assert.True(_persons.CreatePersonUser(personId, userName, userName));
            // A user name already held by another person is refused with false rather than an
            // exception.
            Assert.False(_persons.CreatePersonUser(other.PersonId, userName, userName));

            Assert.Equal("Lovelace", _persons.GetPeopleUser(personId).LastName);
            // int.MaxValue serves as an id that no row has. Lookups by an absent id, an empty
            // PeopleId or an unknown user name all give null.
            Assert.Null(_persons.GetPeopleUser(int.MaxValue));
            Assert.Equal(personId, _persons.GetPeopleUser(peopleId).PersonId);
            Assert.Null(_persons.GetPeopleUser(string.Empty));
            Assert.Equal(personId, _persons.GetPeopleUserByUsername(userName).PersonId);
            Assert.Null(_persons.GetPeopleUserByUsername(TestData.Unique("nobody")));
            Assert.Equal("ada@campus.test", _persons.GetPrimaryEmail(personId));
            // The other person has no email rows at all, so the primary email is null.
            Assert.Null(_persons.GetPrimaryEmail(other.PersonId));
            Assert.Equal(userName, _persons.GetUserNameByPersonId(personId));
            // GetEmailRegExp returns a pattern string, which Assert.Matches applies to the
            // address.
            Assert.Matches(_persons.GetEmailRegExp(), "ada@campus.test");
        }

        [Fact]
        public void PersonUsersAreRenamedSearchedAndDeleted()
        {
            var first = NewPerson("Grace", TestData.Unique("Hopper"));
            var second = NewPerson("Alan", TestData.Unique("Turing"));
            var lonely = NewPerson();
            var firstName = TestData.Unique("grace");
            var secondName = TestData.Unique("alan");
            _persons.CreatePersonUser(first.PersonId, firstName, firstName);
            _persons.CreatePersonUser(second.PersonId, secondName, secondName);

            // Renaming to a name that another person holds fails, and so does renaming a person
            // who has no user. Only a free name for an existing user succeeds.
            Assert.False(_data.UpdateUserName(secondName, first.PersonId));
            Assert.False(_data.UpdateUserName(TestData.Unique("x"), lonely.PersonId));
            Assert.True(_data.UpdateUserName(firstName + "2", first.PersonId));

            // The keyword matches the new user name, and Single also proves that no other person
            // matches it.
            Assert.Equal(first.PersonId, _data.GetPeopleUsers(new UserSearchParameters { Keyword = firstName + "2" }).Single().PersonId);
            // Clearing MiddleName checks that a NULL column reads back as null and that the person
            // is still found by a PeopleId keyword.
            TestData.Dbo("UPDATE dbo.Person SET MiddleName = NULL WHERE PersonId = @p", ("@p", second.PersonId));
            var found = _data.GetPeopleUsers(new UserSearchParameters { Keyword = second.PeopleId }).Single();
            Assert.Equal((second.PersonId, (string)null), (found.PersonId, found.MiddleName));
            // Keyword and Username must both match: pairing Alan with Grace's renamed user name
            // finds nothing.
            Assert.Equal(second.PersonId, _data.GetPeopleUsers(new UserSearchParameters { Keyword = "Alan", Username = secondName }).Single().PersonId);
            Assert.Empty(_data.GetPeopleUsers(new UserSearchParameters { Keyword = "Alan", Username = firstName + "2" }));

            // DeletePersonUser returns the number of removed users, so a second delete of the same
            // name returns 0.
            Assert.Equal(1, _data.DeletePersonUser(secondName));
            Assert.Equal(0, _data.DeletePersonUser(secondName));
            Assert.Null(_persons.GetUserNameByPersonId(second.PersonId));
        }

        [Fact]
        public void PeopleTypesTemporaryUsersAssistantsAndRelatives()
        {
            var (personId, peopleId) = NewPerson();
            var student = NewPerson();
            TestData.Dbo("INSERT INTO dbo.PeopleType (PersonId, PeopleType) VALUES (@p, 'STUDENT'), (@p, 'STAFF')", ("@p", personId));
            // The types are expected sorted, STAFF before STUDENT, although STUDENT was inserted
            // first. The lookup key is the P-prefixed PeopleCodeId.
            Assert.Equal(new[] { "STAFF", "STUDENT" }, _data.GetPeopleTypes("P" + peopleId));

            var temporary = TestData.Unique("temp");
            var lastName = TestData.Unique("Temp");
            TestData.Dbo("INSERT INTO dbo.TemporaryUser (UserName, FirstName, LastName, Email) VALUES (@u, 'Tess', @l, 'tess@campus.test')", ("@u", temporary), ("@l", lastName));
            Assert.Equal("tess@campus.test", _data.GetTemporaryUserByUserName(temporary).Email);
            Assert.Null(_data.GetTemporaryUserByUserName(TestData.Unique("nobody")));
            Assert.Equal(temporary, _data.GetTemporaryUsers(new UserSearchParameters { LastName = lastName }).Single().UserName);
            // The rename succeeds once. The second call fails because the old name no longer
            // exists.
            Assert.True(_data.UpdateTemporaryUserName(temporary, temporary + "2"));
            Assert.False(_data.UpdateTemporaryUserName(temporary, temporary + "3"));
            Assert.Equal(temporary + "2", _data.GetTemporaryUsers(new UserSearchParameters { Keyword = lastName }).Single().UserName);

            Assert.False(_data.FacultyAssistantHasSectionAssigned(personId));
            // Any SectionAssistant row that names the person as AssistantId turns the check true.
            TestData.Dbo("INSERT INTO dbo.SectionAssistant (SectionId, AssistantId) VALUES (7, @p)", ("@p", personId));
            Assert.True(_data.FacultyAssistantHasSectionAssigned(personId));

            TestData.Dbo("INSERT INTO dbo.Relative (RelativeId, StudentId, IsSharingAccess) VALUES (@r, @s, 0)", ("@r", personId), ("@s", student.PersonId));
            // A Relative row alone gives no shared access; IsSharingAccess has to be set.
            Assert.False(_data.HasStudentSharedAccess(personId));
            TestData.Dbo("UPDATE dbo.Relative SET IsSharingAccess = 1 WHERE RelativeId = @r", ("@r", personId));
            Assert.True(_data.HasStudentSharedAccess(personId));
        }

        [Fact]
        public void InitializeDatabaseReportsAMissingConnection()
        {
            var data = new SelfServiceDataAccess();
            // A bad connection name is reported by a false return. The test reaches
            // _connectionName directly to point the instance at a name that does not exist.
            Assert.True(data.InitializeDatabase());
            data._connectionName = "Missing";
            Assert.False(data.InitializeDatabase());
        }

        [Fact]
        public void RoleChangesAndTheRoleQueue()
        {
            var (personId, _) = NewPerson();
            var recordTypeId = TestData.Dbo("INSERT INTO dbo.RecordType (RecordType, RecordTypeDesc, IsPeopleType) VALUES (@c, 'Staff', 1)", ("@c", TestData.Unique("T")));
            // Maps the record type to the role name Staff. Its PersonTypeRoleId is found again by
            // filtering on the new record type id, because Staff may be mapped by other tests too.
            _data.InsertRecordTypeMapping(recordTypeId, "Staff");
            var mappingId = _data.GetRoleRecordTypes("Staff").Single(r => r.RecordTypeId == recordTypeId).PersonTypeRoleId;
            // Two change rows are made: a current one for the mapping, and one that is flagged
            // deleted and not current.
            TestData.Dbo("INSERT INTO dbo.PersonTypeRoleChange (PersonId, PersonTypeRoleId, IsCurrent, WasDeleted) VALUES (@p, @m, 1, 0), (@p, 0, 0, 1)", ("@p", personId), ("@m", mappingId));

            var changes = _data.RetrieveRoleChanges(personId);
            Assert.Equal(2, changes.Length);
            // The name comes from the mapped role. ClearDeletedRoleChanges then removes the
            // deleted row, leaving the current one.
            Assert.Equal("Staff", changes.Single(c => !c.WasDeleted).Name);
            _data.ClearDeletedRoleChanges(personId);
            Assert.True(Assert.Single(_data.RetrieveRoleChanges(personId)).IsCurrent);

            var queueId = TestData.Dbo("INSERT INTO dbo.RoleQueue (PersonId, SectionName, Action, Status) VALUES (@p, 'MATH 101', 'ADD', 'PENDING')", ("@p", personId));
            var entry = Assert.Single(_data.RetrieveRoleQueue(personId));
            Assert.Equal(("MATH 101", "PENDING"), (entry.SectionName, entry.Status));
            // The update locates the row by RoleQueueId and writes the new Status together with
            // RevisionById.
            _data.UpdRoleQueue(new RoleQueue { RoleQueueId = queueId, Status = "DONE", RevisionById = "admin" });
            Assert.Equal("DONE", _data.RetrieveRoleQueue(personId).Single().Status);
        }
    }
}
