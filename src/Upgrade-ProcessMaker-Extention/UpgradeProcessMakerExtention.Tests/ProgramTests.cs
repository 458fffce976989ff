/*
 * Tests run the built upgrade program end to end. Each test prepares xmlForms files under its own
 * temporary root, resets the dynaform table in a local MySQL database with chosen rows, and points
 * the program's config at that root and connection string. It then starts the program and checks
 * its console output and the files it leaves.
 */
using System.Diagnostics;
using System.IO;
using Dapper;
using MySql.Data.MySqlClient;
using Xunit;

namespace UpgradeProcessMakerExtention.Tests
{
    public class ProgramTests
    {
        private const string Config = "UpgradeProcessMakerExtention.dll.config";
        /// <summary>
        /// Read once, before any test rewrites the config, so each Run starts from the shipped text
        /// rather than an earlier test's edits.
        /// </summary>
        private static readonly string ShippedConfig = File.ReadAllText(Config);
        /// <summary>
        /// xUnit makes a new instance per test, so every test gets a separate directory.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory().FullName;

        private string Forms(string name)
        {
            return Path.Combine(_root, "htdocs", "shared", "sites", "workflow", "xmlForms", name);
        }

        // Runs the built program as a user does; stdin stays open unless input is null.
        private string Run(string args, string input, string rows = "", string connectionString = "")
        {
            new MySqlConnection("Server=localhost;Database=wf_workflow;Uid=wf_workflow;Pwd=wf_workflow;")
                .Execute("DELETE FROM dynaform;" + rows);
            // Swapping the install path for the temporary root keeps the program's reads and
            // writes inside it.
            File.WriteAllText(Config, ShippedConfig.Replace("/opt/processmaker", _root)
                .Replace("\"ConnectionString\" value=\"\"", string.Format("\"ConnectionString\" value=\"{0}\"", connectionString)));
            var process = Process.Start(new ProcessStartInfo("dotnet", "UpgradeProcessMakerExtention.dll " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            if (input == null)
            {
                // Closing stdin gives the program end of input; otherwise stdin stays open after
                // the given text.
                process.StandardInput.Close();
            }
            else
            {
                process.StandardInput.Write(input);
            }

            // A hung program is killed after 60 seconds so the assertion fails rather than
            // blocking the test run.
            var exited = process.WaitForExit(60000);
            if (!exited)
            {
                process.Kill();
            }

            Assert.True(exited);
            return process.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void Argument1WritesAStubForEachXmlFormItLacks()
        {
            Directory.CreateDirectory(Forms("p1"));
            File.WriteAllText(Forms("p1/kept.xml"), "mine");

            var output = Run("1", null, "INSERT INTO dynaform VALUES ('new','p1','xmlform','p1/new'), " +
                "('kept','p1','xmlform','p1/kept'), ('other','p2','xmlform','p2/other'), ('grid','p1','grid','p1/grid');");

            Assert.Contains("Generate XmlForms : Successful", output);
            Assert.Contains("name=\"p1/new\"", File.ReadAllText(Forms("p1/new.xml")));
            Assert.Contains("name=\"p2/other\"", File.ReadAllText(Forms("p2/other.xml")));
            Assert.Equal("mine", File.ReadAllText(Forms("p1/kept.xml")));
            // Expected files are kept, new and other; the grid row gets no stub.
            Assert.Equal(3, Directory.GetFiles(Forms(""), "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void MenuPassesOverWhatIsNotANumberRunsOperation1AndExitsOn0()
        {
            var output = Run("", "x\n1\n\n0\n", "INSERT INTO dynaform VALUES ('d1','p1','xmlform','p1/d1');");

            // Splitting into N pieces means N-1 occurrences of the menu text.
            Assert.Equal(3, output.Split("1 - Regenerate xmlForms").Length - 1);
            Assert.True(File.Exists(Forms("p1/d1.xml")));
        }

        [Fact]
        public void AnUnreachableConnectionStringIsPrintedAndTheProgramEnds()
        {
            // Port 1 makes the connection fail.
            var output = Run("1", null, connectionString: "Server=localhost;Port=1;Database=wf_workflow;Uid=wf_workflow;Pwd=wf_workflow;");

            Assert.Contains("Unable to connect", output);
            Assert.DoesNotContain("Successful", output);
        }
    }
}
