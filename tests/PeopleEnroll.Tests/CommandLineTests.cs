/*
 * Runs the PeopleEnroll program through Harness, each test in a fresh folder from
 * Harness.NewFolder. The tests check the text Harness.Run returns, the files left in the folder
 * and, through Harness.Log, the log the run writes.
 */
using System.IO;
using Xunit;

namespace PeopleEnroll.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void HelpSwitchesAndUnknownArgumentsShowUsage()
        {
            string folder = Harness.NewFolder();
            foreach (string argument in new[] { "/?", "/h", "/help", "/bogus" })
            {
                Assert.Contains("PeopleEnroll Command Line Options", Harness.Run(folder, argument));
            }
            // Showing usage must leave the folder empty, with no config or log written.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void WriteBlankConfigWritesAConfigThatReadsBack()
        {
            string folder = Harness.NewFolder();
            Assert.Contains("Created a blank configuration file", Harness.Run(folder, "/writeblankconfig"));

            string config = File.ReadAllText(Path.Combine(folder, "PeopleEnroll.config"));
            Assert.Contains("<ConfigurationSet", config);
            Assert.Contains("LogFileName=\"PeopleEnroll.log\" LoggingLevel=\"Info\" LoggingMode=\"Append\" ImportFile=\"PeopleEnroll_Template.csv\"", config);

            // The blank config names PeopleEnroll_Template.csv as ImportFile, which the new folder
            // lacks, so reading that config back must reach the import step and then log a
            // could-not-find error for that file.
            Harness.Run(folder, "/configfile", "PeopleEnroll.config");
            string log = Harness.Log(folder);
            Assert.Contains("Starting Enrollment Data Import Processing", log);
            Assert.Contains("Could not find file", log);
            Assert.Contains("PeopleEnroll_Template.csv", log);
        }

        [Fact]
        public void MissingConfigFileIsReportedInTheFatalErrorLog()
        {
            string folder = Harness.NewFolder();
            Assert.Contains("could not read the configuration", Harness.Run(folder, "/configfile", "absent.config"));
            Assert.Contains("Fatal Configuration Error: File absent.config was not found.", File.ReadAllText(Path.Combine(folder, "PeopleEnroll_FatalConfigurationError.log")));
        }

        [Fact]
        public void RegisterReportsThatNoLicenseIsAvailable()
        {
            // SecureLicenseManager.Validate as built here throws NoLicenseException for every
            // request, so /register must report that no license is available, followed by that
            // exception's message.
            string output = Harness.Run(Harness.NewFolder(), "/register");
            Assert.Contains("You do not have a valid license available to run the application", output);
            Assert.Contains("Gory License Error Details: No valid license was found", output);
        }
    }
}
