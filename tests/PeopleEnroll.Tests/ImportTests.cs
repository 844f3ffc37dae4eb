/*
 * Each test runs the built program in a temporary folder and then reads the database back to check
 * what it wrote. The constructor and Dispose both reset the database to the example's rows, so
 * each test starts from the same data and leaves the example usable afterwards. Tests pass the CSV
 * either through the example's config and template or through a generated config. Results are
 * compared as text: user rows through Users, and decrypted enrollments through Enrollments.
 * Because the database is shared, the assembly attribute in the harness keeps these tests from
 * running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MitaNix.PeoplePassword.DataImportConsole;
using Xunit;

namespace PeopleEnroll.Tests
{
    /// <summary>
    /// The import jobs, run as a user runs them, on a database that holds just the example's rows
    /// (and is left so, for the example).
    /// </summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// objectGUIDs are written in lowercase hex so they compare equal to the output of
        /// encode(guid, 'hex') in the queries below.
        /// </summary>
        private const string Alice = "0f1e2d3c4b5a69788796a5b4c3d2e1f0";
        private const string Bob = "112233445566778899aabbccddeeff00";
        private const string Carol = "a0b1c2d3e4f5061728394a5b6c7d8e9f";
        /// <summary>
        /// This is the form that Enrollments returns: prompt, response, regex, message and
        /// responseType joined by '|', with the final 1 being the stored responseType.
        /// </summary>
        private const string AlicePet = "What was the name of your first pet?|Rex|^.{2,}$|Answer with two characters or more.|1";
        private const string CityParis = "In what city were you born?|Paris|^[A-Za-z ]+$|Answer with letters only.|1";

        /// <summary>
        /// A single instance serves every test, both to decrypt the columns the program wrote and
        /// to encrypt the bind password that one test inserts.
        /// </summary>
        private static readonly EncryptionHelper Encryption = new EncryptionHelper();

        public ImportTests()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test.
            Harness.ResetDatabase();
        }

        public void Dispose()
        {
            Harness.ResetDatabase();
        }

        /// <summary>
        /// Copies of the example's config and template go into a new folder, so runs without
        /// arguments work from these copies and their log is written there.
        /// </summary>
        private static string ExampleFolder()
        {
            string example = Path.Combine(Harness.RepositoryRoot, "example");
            return Harness.NewFolder(
                "PeopleEnroll.config", File.ReadAllText(Path.Combine(example, "PeopleEnroll.config")),
                "PeopleEnroll_Template.csv", File.ReadAllText(Path.Combine(example, "PeopleEnroll_Template.csv")));
        }

        /// <summary>
        /// Harness.Run already asserts exit code 0, so every import, including one that aborts on a
        /// bad header, must still exit with 0. The log text is returned for assertions.
        /// </summary>
        private static string Import(string csv)
        {
            string folder = Harness.ImportFolder(csv);
            Harness.Run(folder, "/configfile", "PeopleEnroll.config");
            return Harness.Log(folder);
        }

        /// <summary>
        /// The imported enrollments of the user with this objectGUID (hex), decrypted, each as
        /// "prompt|response|regex|message|responseType".
        /// </summary>
        private static List<string> Enrollments(string guid)
        {
            List<string> enrollments = new List<string>();
            // Only rows with enrollmentSource 1 are selected, ordered by enrollmentID, so the list
            // follows insertion order. responseType is the only column left undecrypted.
            foreach (object[] row in Harness.Query("SELECT e.\"prompt\", e.\"response\", e.\"regex\", e.\"validationMessage\", e.\"responseType\" FROM \"Enrollment\" e JOIN \"User\" u ON u.\"userID\" = e.\"userID\" WHERE encode(u.\"guid\", 'hex') = @p0 AND e.\"enrollmentSource\" = @p1 ORDER BY e.\"enrollmentID\"", guid, 1))
            {
                enrollments.Add(string.Join("|", Encryption.DecryptUTF32((string)row[0]), Encryption.DecryptUTF32((string)row[1]), Encryption.DecryptUTF32((string)row[2]), Encryption.DecryptUTF32((string)row[3]), row[4]));
            }
            return enrollments;
        }

        /// <summary>
        /// The User rows, each as "objectGUID (hex)|LdapConfigurationId|decrypted AlternateEmail".
        /// </summary>
        private static List<string> Users()
        {
            List<string> users = new List<string>();
            foreach (object[] row in Harness.Query("SELECT encode(\"guid\", 'hex'), \"ldapConfigurationId\", \"alternateEmail\", \"enrollmentDate\" FROM \"User\" ORDER BY \"userID\""))
            {
                // Every user must have an enrollmentDate, but its value is never compared.
                Assert.NotNull(row[3]);
                users.Add(string.Join("|", row[0], row[1], Encryption.DecryptUTF32((string)row[2])));
            }
            return users;
        }

        [Fact]
        public void OverwriteImportOfTheExampleEnrollsTheUsersFoundAndReplacesTheirEnrollmentsWhenRunAgain()
        {
            string folder = ExampleFolder();
            // An empty regex or message shows up as adjacent separators, as in "|||1".
            string[] alice = { AlicePet, "In what city were you born?|Springfield|^[A-Za-z ]+$|Answer with letters only.|1", "What is your favourite colour, and why?|Blue, like the sea|||1" };
            string[] users = { Alice + "|1|alice@home.example.org", Bob + "|1|bob@home.example.org" };
            // The second run must produce the same users and the same three enrollments, not six,
            // so rerunning replaces enrollments rather than adding to them.
            for (int run = 0; run < 2; run++)
            {
                Harness.Run(folder);
                Assert.Equal(users, Users());
                Assert.Equal(alice, Enrollments(Alice));
                // The third enrollment checks that doubled quotes in a CSV field come out as one
                // literal quote.
                Assert.Equal("What was your first car?|A \"Beetle\"|||1", Enrollments(Bob)[2]);
            }
            Assert.Contains("Unable to find a user for importing enrollment data: dave@example.com", Harness.Log(folder));
        }

        [Fact]
        public void AppendImportKeepsTheEarlierEnrollments()
        {
            string folder = ExampleFolder();
            Harness.Run(folder);
            // The first run stores 3 enrollments per user and the append run adds 3 more, giving
            // the 6 asserted below.
            Harness.Run(folder, "/configfileappend", "PeopleEnroll.config");
            Assert.Equal(6, Enrollments(Alice).Count);
            Assert.Equal(6, Enrollments(Bob).Count);
        }

        [Fact]
        public void ImportOfOneUserUpdatesThatUserAndReplacesOnlyTheirEnrollments()
        {
            Harness.Run(ExampleFolder());
            // This CSV has only a Response:1 column for alice. She ends with just that answer, Bob
            // keeps his three, and the alternate emails from the first run stay the same.
            Import("UPN,Response:1\nalice@example.com,Rex\n");
            Assert.Equal(new[] { AlicePet }, Enrollments(Alice));
            Assert.Equal(3, Enrollments(Bob).Count);
            Assert.Equal(new[] { Alice + "|1|alice@home.example.org", Bob + "|1|bob@home.example.org" }, Users());
        }

        [Theory]
        [InlineData("UserEmail,Response:2\nbob.baker@example.com,Paris\n", Bob)]
        [InlineData("Domain,User,Response:2\nEXAMPLE,carol,Paris\n", Carol)]
        [InlineData("DomainUser,User,Response:2\nEXAMPLE,carol,Paris\n", Carol)]
        public void EachLayoutFindsItsUser(string csv, string guid)
        {
            // There is no example run here, so the single imported answer is the user's only
            // enrollment.
            Import(csv);
            Assert.Equal(new[] { CityParis }, Enrollments(guid));
        }

        [Fact]
        public void EveryConfigurationOfTheResourceIsSearchedWithItsFilterAndCredentials()
        {
            // The filter limits the existing configuration to bob. The new configuration 2 has its
            // own encrypted credentials and is linked into the resource by the third statement.
            Harness.Execute("UPDATE \"LdapConfiguration\" SET \"filter\" = @p0", "sAMAccountName=bob");
            Harness.Execute("INSERT INTO \"LdapConfiguration\" (\"ldapConfigurationId\", \"bindPath\", \"username\", \"password\") VALUES (2, @p0, @p1, @p2)", "LDAP://localhost/DC=example,DC=com", "CN=Binder,CN=Users,DC=example,DC=com", Encryption.EncryptUTF32("binder-password"));
            Harness.Execute("INSERT INTO \"LdapConfigurationResource\" VALUES (2, 2, 1)");

            string log = Import("UPN,AlternateEmailAddress\nalice@example.com,a@home\nbob@example.com,b@home\n");
            // The configuration id stored for each user records which search found them: 2 for
            // alice, 1 for bob, whose filter matches him.
            Assert.Equal(new[] { Alice + "|2|a@home", Bob + "|1|b@home" }, Users());
            Assert.Contains("Binding as user=CN=Binder,CN=Users,DC=example,DC=com", log);
        }

        /// <summary>
        /// The index is the zero-based header column. Every case must log its message and create no
        /// user.
        /// </summary>
        [Theory]
        [InlineData("UPN,Response:x", "Malformed header at index 1:Response:x")]
        [InlineData("UPN,Response", "Malformed header at index 1:Response")]
        [InlineData("UPN,Question:1", "Malformed header at index 1:Question:1")]
        [InlineData("UPN,Response:99", "Could not find required question at index 1:Response:99")]
        [InlineData("UPN,Prompt:99,Answer", "Could not find custom question at index 1:Prompt:99")]
        public void AHeaderErrorAbortsTheImport(string header, string message)
        {
            Assert.Contains(message, Import(header + "\nalice@example.com,Rex\n"));
            Assert.Empty(Users());
        }

        [Fact]
        public void ABlankLineIsLoggedAndSkipped()
        {
            Assert.Contains("Blank line encountered at line 1.", Import("UPN,Response:1\n\nalice@example.com,Rex\n"));
            Assert.Equal(new[] { AlicePet }, Enrollments(Alice));
        }

        [Fact]
        public void FilterCharactersInAnIdentityMatchOnlyThemselves()
        {
            // A bare "*" is matched as a literal character, so no user is found and none is
            // created.
            Assert.Contains("Unable to find a user for importing enrollment data: *", Import("UserEmail\n*\n"));
            Assert.Empty(Users());
        }
    }
}
