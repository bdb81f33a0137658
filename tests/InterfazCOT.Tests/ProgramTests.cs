/*
 * Tests the program from start to end, together with its helpers: starting the executable, a wrong
 * database password, the SAP connection, the RFC import values and tables, the COT file built from
 * the lines SAP returns, logging, and password encryption. RunExe starts InterfazCOT.exe under
 * mono as a separate process. The other tests call LoadParameters and procesarCOT in this process
 * through RunCot and read the console output of the SAP calls.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace InterfazCOT.Tests
{
    public class ProgramTests : TestRun
    {
        [Fact]
        public void Start_RunsTheDayAndCloses()
        {
            // The file is deleted first, so finding it afterwards proves the day's run finished.
            File.Delete(Bin + "ulitima_ejecucion.txt");

            // Exit code 0 together with the final log line shows that the form closed by itself
            // after the run.
            Assert.Equal(0, RunExe(Bin));

            Assert.True(File.Exists(Bin + "ulitima_ejecucion.txt"));
            Assert.Contains("<-- Fin ejecucion COT", Log());
        }

        [Fact]
        public void Start_WithWrongDbPassword_LogsWhyAndCloses()
        {
            // The executable, its config and the DLLs are copied to a fresh temporary folder, so
            // the config can be changed without touching the one in Bin.
            string folder = Path.Combine(Path.GetTempPath(), "interfazcot-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Bin, "*.dll").Concat(Directory.GetFiles(Bin, "InterfazCOT.exe*")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            string config = Path.Combine(folder, "InterfazCOT.exe.config");
            // The encrypted password in the copied config is replaced by the encryption of a wrong
            // one, so connecting fails inside LoadParameters.
            File.WriteAllText(config, File.ReadAllText(config).Replace(ConfigurationManager.AppSettings["DbPassword"], EncDec.Encrypt("wrong")));

            // The program still exits with 0 and writes the reason to that folder's own log; since
            // ulitima_ejecucion.txt is never written, the day is not run.
            Assert.Equal(0, RunExe(folder));

            Assert.Contains("Error LoadParameters", File.ReadAllText(Path.Combine(folder, "InterfazCOT.log")));
            Assert.False(File.Exists(Path.Combine(folder, "ulitima_ejecucion.txt")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SapConnection_WithoutHost_IsLoggedAndNothingIsAsked()
        {
            // An empty saphostname makes the SAP connection fail, so the RFC is never called and
            // its name never reaches the output.
            Sql("UPDATE params SET saphostname = ''");

            string output = RunCot();

            Assert.Contains("Error al Conectar a SAP", Log());
            Assert.DoesNotContain("SAP IXVIVAN_GIS_TA_COT_RFC", output);
        }

        [Fact]
        public void RfcParameters_ReachTheFunctionAsMapped()
        {
            // Each X turns an import or table on and each blank leaves it off; for example rvlf =
            // 'X' arrives as RNTREGA_V=X, while rplf = ' ' arrives as RNTREGA_P with a blank.
            Sql("UPDATE params_RFC SET fecha = 'X', v_vkorg = 'X', p_vkorg = ' ', w_vkorg = 'X', rplf = ' ', rvlf = 'X', i_vbeln = 'X', e_vbeln = 'X'");
            // With fecha set, the date in this file replaces today as FECHA, and the run then
            // empties the file.
            File.WriteAllText(Bin + "fecproc_yyyymmdd.ini", "20261130\n");

            string output = RunCot();

            foreach (string import in new[] { "FECHA=20261130", "RNTREGA_V=X", "RNTREGA_P= ", "W_VKORG=X", "P_VKORG= ", "V_VKORG=X" })
            {
                Assert.Contains("SAP import " + import + Environment.NewLine, output);
            }
            Assert.Contains("SAP table I_VBELN: 0080000001", output);
            Assert.Contains("SAP table E_VBELN: 0080000099", output);
            Assert.Equal("", File.ReadAllText(Bin + "fecproc_yyyymmdd.ini").Trim());

            // the date is used once: an emptied (or missing) file means today
            Assert.Contains("SAP import FECHA=" + Today, RunCot());
        }

        [Fact]
        public void RfcParameters_WithoutFlags_SendNoTablesAndNoDate()
        {
            // A blank fecha sends FECHA empty, blank table flags send no table, and a blank
            // no_repetir puts R1 in the file although it is already SI today.
            Sql("UPDATE params_RFC SET fecha = ' ', i_vbeln = ' ', e_vbeln = ' ', no_repetir = ' '");
            Sql("INSERT INTO resultados (fecha, remito, procesado) VALUES (now(), '" + R1 + "', 'SI')");

            string output = RunCot();

            Assert.Contains("SAP import FECHA=" + Environment.NewLine, output);
            Assert.DoesNotContain("SAP table", output);
            Assert.Contains(R1, CotFile(1));
        }

        [Fact]
        public void CotFile_IsWrittenWithTheDaysSequenceAndSettledPartidas()
        {
            RunCot();

            string[] lines = File.ReadAllLines(RunPath + "Archivos/TB_00000000000_001001_" + Today + "_000001.txt");
            // The written file has as many lines as SAP_COT_LINES holds, and none of them still
            // contains <FINL>.
            Assert.Equal(File.ReadAllLines(Environment.GetEnvironmentVariable("SAP_COT_LINES")).Length, lines.Length);
            Assert.DoesNotContain(lines, line => line.Contains("<FINL>"));
            Assert.Contains("03|847130|1|10|MAT0001|NOTEBOOK|UNIDAD|10", lines); // found as it is
            Assert.Contains("03|847199|1|5|MAT0002|IMPRESORA|UNIDAD|5", lines); // 847150: first four digits + 99
            Assert.Contains("03|392390|1|100|MAT0003|CAJA PLASTICA|UNIDAD|100", lines); // 392310: + 90
            Assert.Contains("03|123456|1|7|MAT0004|REPUESTO VARIO|UNIDAD|7", lines); // kept as sent
            Assert.Equal(new[] { "1|TB_00000000000_001001_" + Today + "_000001.txt" }, Sql("SELECT secuencia, archivo FROM archivos"));

            // the next file of the day takes the next sequence
            Assert.True(modGlobal.LoadParameters());
            Assert.Equal("TB_00000000000_001001_" + Today + "_000002.txt", modFunctions.GetFileName());
        }

        [Fact]
        public void CotFile_WithThreeLinesOrFewer_IsNotWritten()
        {
            // Only three lines come back, too few for a file, so nothing is written, recorded in
            // archivos or sent.
            string lines = Path.GetTempFileName();
            File.WriteAllLines(lines, new[] { "01|30500000007", "02|20261211|910R000100000001|20261211|0800|E|0|X", "04|1" });
            // This overrides the path set by the constructor; the next test's constructor sets it
            // back.
            Environment.SetEnvironmentVariable("SAP_COT_LINES", lines);

            RunCot();

            Assert.Empty(Directory.GetFiles(RunPath + "Archivos"));
            Assert.Empty(Sql("SELECT * FROM archivos"));
            Assert.DoesNotContain(Log(), line => line.StartsWith("Enviando Archivo"));
            File.Delete(lines);
        }

        [Fact]
        public void Logging_GoesToTheLogTableAndInterfazCotLog()
        {
            Assert.True(modGlobal.LoadParameters());

            // Quotes and backslashes must reach the log table unchanged; WriteLogTxtOnly writes
            // only to InterfazCOT.log, where the text follows a colon.
            modFunctions.WriteLog("a 'quoted' C:\\path\\");
            modFunctions.WriteLogTxtOnly("only in the file");

            Assert.Contains("a 'quoted' C:\\path\\", Log());
            Assert.Contains(": only in the file", LogTxt());
        }

        [Fact]
        public void DbPassword_EncryptedValueDecryptsBack()
        {
            // A value with a non-ASCII letter and a semicolon must survive the round trip, and the
            // encrypted form must differ from the plain text.
            string encrypted = EncDec.Encrypt("clave ñ;1");

            Assert.NotEqual("clave ñ;1", encrypted);
            Assert.Equal("clave ñ;1", EncDec.Decrypt(encrypted));
        }
    }
}
