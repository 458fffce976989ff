/*
 * Console menu tool that reads an operation number from the first command-line argument and then
 * from standard input, running each choice until 0 is entered. Operation 1 reads the dynaform rows
 * whose DYN_TYPE is 'xmlform' from a MySQL database and writes a stub XML file for each one that
 * has no file on disk yet. All settings come from appSettings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using Dapper;
using MySql.Data.MySqlClient;

namespace UpgradeProcessMakerExtention
{
    internal static class Program
    {
        /// <summary>
        /// Serves as both the help menu text and the set of numbers OperationValidation accepts.
        /// </summary>
        private static readonly Dictionary<int, string> Operations = new Dictionary<int, string>
        {
            {1, "Regenerate xmlForms"},
            {0, "Exit"},
        };

        private static void Main(string[] args)
        {
            var operation = GetOperation(args);
            // Only 0 ends the loop, because 0 is a key and makes both sides false. Any other
            // value, valid or not, goes through Exec and back to the prompt.
            while (operation != 0 || !OperationValidation(operation))
            {
                Exec(operation);
                ShowHelp();
                operation = GetOperation();
            }
        }

        private static void Exec(int operation)
        {
            switch (operation)
            {
                // -1 marks missing or unparsable input and returns before the pause. So a start
                // without arguments goes straight to the menu.
                case -1:
                    return;
                case 0:
                    Environment.Exit(0);
                    break;
                case 1:
                    GenerateXmlForms();
                    break;
            }

            // Unknown numbers such as 5 match no case but still reach this pause.
            Console.Write("Press ant key to continue ...");
            Console.Read();
        }

        private static void GenerateXmlForms()
        {
            try
            {
                // Dapper opens the closed connection for the query and closes it afterwards.
                var dynaForms = CreateConnection().Query("SELECT\t*\nFROM\tdynaform\nWHERE\tDYN_TYPE = 'xmlform'");
                var xmlFormsPath =
                    Path.Combine(ConfigurationManager.AppSettings["ProcessMakerRoot"], "htdocs", "shared", "sites", "workflow", "xmlForms");

                foreach (var dynaForm in dynaForms)
                {
                    // Files are grouped by process, giving
                    // <root>/htdocs/shared/sites/workflow/xmlForms/<PRO_UID>/<DYN_UID>.xml.
                    var processUidPath = Path.Combine(xmlFormsPath, dynaForm.PRO_UID.ToString());
                    if (!Directory.Exists(processUidPath))
                    {
                        Directory.CreateDirectory(processUidPath);
                    }

                    var xmlFile =
                        Path.Combine(processUidPath, string.Format("{0}.xml", dynaForm.DYN_UID));
                    // Existing files are never overwritten, so repeated runs only fill gaps.
                    if (!File.Exists(xmlFile))
                    {
                        File.WriteAllText(xmlFile,
                            string.Format(
                                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<dynaForm type=\"xmlform\" name=\"{0}\" width=\"500\" enabletemplate=\"0\" mode=\"\" nextstepsave=\"prompt\" >\n</dynaForm>",
                                dynaForm.DYN_FILENAME));
                    }
                }

                Console.WriteLine("Generate XmlForms : Successful");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing ProcessMakerRoot setting, is printed, and the
                // menu keeps running.
                Console.WriteLine(ex);
            }
        }

        private static IDbConnection CreateConnection()
        {
            var connectionString = ConfigurationManager.AppSettings["ConnectionString"];
            var server = ConfigurationManager.AppSettings["Server"];
            var port = ConfigurationManager.AppSettings["Port"];
            var database = ConfigurationManager.AppSettings["Database"];
            var uid = ConfigurationManager.AppSettings["Uid"];
            var pwd = ConfigurationManager.AppSettings["Pwd"];

            // A full ConnectionString setting takes precedence over the separate parts. With
            // Server=db, no Port and Database=wf, this builds
            // "Server=db;Database=wf;Uid=…;Pwd=…;".
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = string.Format("Server={0};{1}Database={2};Uid={3};Pwd={4};", server,
                    string.IsNullOrEmpty(port) ? string.Empty : string.Format("Port={0};", port), database, uid, pwd);
            }

            return new MySqlConnection(connectionString);
        }

        private static int GetOperation()
        {
            try
            {
                // At end of input ReadLine returns null, which Convert.ToInt32 turns into 0 and so
                // exits. Non-numeric or out-of-range text yields -1.
                return Convert.ToInt32(Console.ReadLine());
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static bool OperationValidation(int operation)
        {
            return Operations.ContainsKey(operation);
        }

        private static void ShowHelp()
        {
            foreach (var item in Operations)
            {
                Console.WriteLine(string.Format("{0} - {1}", item.Key, item.Value));
            }
        }

        private static int GetOperation(IReadOnlyList<string> args)
        {
            try
            {
                return args.Count == 0 ? -1 : Convert.ToInt32(args[0]);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
