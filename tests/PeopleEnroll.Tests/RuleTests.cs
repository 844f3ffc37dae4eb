/*
 * These tests call the program's classes directly, with no process and no database. The covered
 * rules are CSV splitting, LDAP filter building, decryption with fallback, and level- and
 * mode-based logging to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MitaNix.PeoplePassword.DataImportConsole;
using Xunit;

namespace PeopleEnroll.Tests
{
    /// <summary>
    /// The rules that the import rests on, called in the program's own classes.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void CsvFieldsSplitOnCommasOutsideQuotes()
        {
            // The input holds a quoted field with an embedded comma and doubled quotes, a blank
            // line, and a trailing comma.
            List<List<string>> records = Utility.ParseCsvData(new MemoryStream(Encoding.UTF8.GetBytes("a,\"b,\"\"c\"\"\",d\n\nx,\n")));
            Assert.Equal(new[] { "a", "b,\"c\"", "d" }, records[0]);
            // A blank line becomes one empty field rather than an empty record.
            Assert.Equal(new[] { "" }, records[1]);
            Assert.Equal(new[] { "x", "" }, records[2]);
        }

        [Fact]
        public void LdapFiltersAreWrappedAndJoinedByTheirOperator()
        {
            Assert.Equal("(&(objectCategory=person)(mail=a@b))", AdHelper.CreateLdapFilter(new[] { "objectCategory=person", "mail=a@b" }, LdapLogicalOperator.AND));
            // A null condition is dropped, and a single remaining condition is not wrapped in an
            // operator.
            Assert.Equal("(mail=a@b)", AdHelper.CreateLdapFilter(new[] { null, "mail=a@b" }, LdapLogicalOperator.AND));
            // A condition that already has parentheses is not wrapped a second time.
            Assert.Equal("(|(objectGUID=\\01)(objectGUID=\\02))", AdHelper.CreateLdapFilter(new[] { "objectGUID=\\01", "(objectGUID=\\02)" }, LdapLogicalOperator.OR));
        }

        [Fact]
        public void DecryptUtf32FallsBackToTheOlderFormatAndFailsOnDataNeitherDecrypts()
        {
            EncryptionHelper helper = new EncryptionHelper();
            Assert.Equal("café", helper.DecryptUTF32(helper.EncryptUTF32("café")));
#pragma warning disable CS0618
            // Encrypt is marked obsolete, hence the suppressed CS0618, yet DecryptUTF32 still
            // reads its output.
            Assert.Equal("secret", helper.DecryptUTF32(helper.Encrypt("secret")));
#pragma warning restore CS0618
            // Data that neither format can decrypt raises a plain Exception carrying this message.
            Exception error = Assert.Throws<Exception>(() => helper.DecryptUTF32(Convert.ToBase64String(new byte[5])));
            Assert.Equal("Error decrypting data.", error.Message);
        }

        [Fact]
        public void TheLogKeepsMessagesUpToItsLevelAndIsOverwrittenOnlyByItsFirstWrite()
        {
            string file = Path.Combine(Harness.NewFolder("test.log", "an earlier run\r\n"), "test.log");
            // These settings are static, so they carry over to any later logging in the same
            // process.
            LoggingHelper.LogFile = file;
            LoggingHelper.LoggingLevel = LoggingLevel.Info;
            LoggingHelper.LoggingMode = LoggingMode.Overwrite;
            LoggingHelper.WriteMessage("first", LoggingLevel.Info);
            LoggingHelper.WriteMessage("detail", LoggingLevel.Verbose);
            // With Overwrite, only the first write truncates the earlier run's line. The Verbose
            // message falls below the Info level and is dropped, which leaves two lines, each
            // ending in ':' plus the message.
            LoggingHelper.WriteMessage("second", LoggingLevel.Info);

            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(":first", lines[0]);
            Assert.EndsWith(":second", lines[1]);
        }
    }
}
