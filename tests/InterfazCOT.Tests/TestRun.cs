/*
 * Base class for the test classes. Its constructor reloads the cot database from schema.sql and
 * sample.sql, points the SAP lines at the repository's file, and empties the run folders and the
 * log and ini files in Bin. Helpers run the program in this process or as mono InterfazCOT.exe,
 * query the database directly, and read back the log table, InterfazCOT.log, the COT files and the
 * delivered mails. All tests share one database, one set of folders, the console and an
 * environment variable, so parallel runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using InterfazCOT;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterfazCOT.Tests
{
    /// <summary>
    /// The database loaded with the schema and the sample, the run folders emptied, and a run of
    /// the program as cmdStart joins it. The sample's params row points at /var/tmp/interfazcot.
    /// </summary>
    public abstract class TestRun
    {
        public const string RunPath = "/var/tmp/interfazcot/";
        /// <summary>
        /// In the sample, R1 and R3 go to planta1's mail group and R2 to planta2's.
        /// </summary>
        public const string R1 = "910R000100000001", R2 = "910R000200000002", R3 = "910R000100000003";
        protected static readonly string Repo = FindRepo();
        /// <summary>
        /// The trailing slash is trimmed and added again, so Bin always ends in exactly one '/'
        /// before the names joined onto it.
        /// </summary>
        protected static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        /// <summary>
        /// The day's date in the yyyyMMdd form that COT file names and the FECHA import use.
        /// </summary>
        protected static readonly string Today = DateTime.Today.ToString("yyyyMMdd");

        protected TestRun()
        {
            // Replaces the program's shared dbconn with a new, unopened connection before each
            // test.
            modGlobal.dbconn = new ADODB.Connection();
            Environment.SetEnvironmentVariable("SAP_COT_LINES", Path.Combine(Repo, "stubs/SAP.Connector/cot_lines.txt"));
            // Schema and sample run as one multi-statement batch, so every test starts from the
            // same rows.
            Sql(File.ReadAllText(Path.Combine(Repo, "db/schema.sql")) + File.ReadAllText(Path.Combine(Repo, "stubs/sample.sql")));
            // Deletes files at any depth under Archivos, including Resultados, along with the
            // delivered mails and the log and ini files in Bin.
            foreach (string file in Directory.GetFiles(RunPath + "Archivos", "*", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(RunPath + "maildir/new"))
                .Concat(Directory.GetFiles(Bin, "*.log")).Concat(Directory.GetFiles(Bin, "*.ini")))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Walks up from the test binaries to the first folder that holds db/schema.sql; if no
        /// folder up to the root has one, the loop ends in an exception.
        /// </summary>
        static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "db/schema.sql")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public static List<string> Sql(string sql)
        {
            // Connects to cot on localhost with the same user as the program's config and the
            // decrypted password.
            string cs = "Server=localhost;Database=cot;User Id=" + ConfigurationManager.AppSettings["DbUserName"] +
                        ";Password=" + EncDec.Decrypt(ConfigurationManager.AppSettings["DbPassword"]);
            List<string> rows = new List<string>();
            using (MySqlConnection db = new MySqlConnection(cs))
            using (MySqlCommand cmd = new MySqlCommand(sql, db))
            {
                db.Open();
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each row becomes its column values joined by '|', and DBNull turns into
                        // an empty string, so SI and 31 give "SI|31"; statements that return no
                        // rows give an empty list.
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    }
                }
            }
            return rows;
        }

        /// <summary>LoadParameters and procesarCOT, as cmdStart runs them; returns what was written to the console.</summary>
        protected static string RunCot()
        {
            // Console output is captured, and the original writer is restored in finally even when
            // an assertion or the run throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.True(modGlobal.LoadParameters());
                modSAP.procesarCOT();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Runs InterfazCOT.exe from a folder, as the start command does; returns its exit code.</summary>
        protected static int RunExe(string folder)
        {
            // The working directory is the folder whose config and InterfazCOT.log the tests read.
            ProcessStartInfo start = new ProcessStartInfo("mono", "InterfazCOT.exe") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process program = Process.Start(start))
            {
                // Waits up to two minutes, so a form that never closes fails the test instead of
                // hanging it.
                Assert.True(program.WaitForExit(120000), "the form did not close");
                return program.ExitCode;
            }
        }

        protected static List<string> Log()
        {
            return Sql("SELECT log FROM log");
        }

        protected static string LogTxt()
        {
            string path = Bin + "InterfazCOT.log";
            // A missing log file reads as empty instead of throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        protected static string CotFile(int secuencia)
        {
            // The sequence is padded to six digits, so 2 gives _000002.txt.
            return File.ReadAllText(RunPath + "Archivos/TB_00000000000_001001_" + Today + "_" + secuencia.ToString("000000") + ".txt");
        }

        /// <summary>The messages the mail stand-in kept, each with its headers.</summary>
        protected static List<string> Mails(string to)
        {
            // Only maildir/new is read, and a mail matches when one of its lines starts with "To:
            // " and contains the address.
            return Directory.GetFiles(RunPath + "maildir/new").Select(File.ReadAllText)
                .Where(mail => mail.Split('\n').Any(line => line.StartsWith("To: ") && line.Contains(to))).ToList();
        }
    }
}
