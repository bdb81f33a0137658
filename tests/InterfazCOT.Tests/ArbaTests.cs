/*
 * Runs the COT process on the sample data and checks what it records from each answer to a sent
 * file: the result file, the resultados rows for each remito, and the log. Each test first changes
 * params or params_RFC rows, or the certificate file. It then calls RunCot once or more and
 * asserts on the database, the log table and the files under RunPath. The TestRun constructor
 * reloads the sample for every test, so a change such as a wrong password lasts only for that
 * test.
 */
using System.IO;
using Xunit;

namespace InterfazCOT.Tests
{
    public class ArbaTests : TestRun
    {
        [Fact]
        public void Send_RecordsEachRemitosAnswer()
        {
            RunCot();

            // In a freshly loaded database the first file of the day gets sequence 000001, and the
            // result file takes the same name with RES_ in front.
            string archivo = "TB_00000000000_001001_" + Today + "_000001.txt";
            Assert.Contains("<nombreArchivo>" + archivo + "</nombreArchivo>", File.ReadAllText(RunPath + "Archivos/Resultados/RES_" + archivo));
            // The two comparisons come back as 1 when ncomprobante and cintegridad are not empty,
            // so every joined row ends in |archivo|1|1.
            var rows = Sql("SELECT remito, procesado, error_n, error_d, archivo, ncomprobante <> '', cintegridad <> '' FROM resultados ORDER BY remito");
            Assert.Equal(3, rows.Count);
            Assert.All(rows, row => Assert.EndsWith("|" + archivo + "|1|1", row));
            Assert.StartsWith(R1 + "|SI|", rows[0]); // SI, or SI through alertas when the stand-in has it already
            // Sorting by remito puts R3 (...100000003) before R2 (...200000002), so rows[1] is R3
            // and rows[2] is R2.
            Assert.StartsWith(R3 + "|NO|81|Mat. Sap: MAT0005. Producto: 999999", rows[1]);
            Assert.StartsWith(R2 + "|NO|81|Mat. Sap: MAT0004. Producto: 123456", rows[2]);
            Assert.Contains("<-- Fin, Proceso OK", Log());
        }

        [Fact]
        public void Send_WithWrongPassword_LogsArbasError()
        {
            // With a wrong rentas_password the answer is an error, so nothing is stored in
            // resultados and the run never logs its OK end.
            Sql("UPDATE params SET rentas_password = 'wrong'");

            RunCot();

            Assert.Contains(Log(), line => line.Contains("Usuario o clave incorrectos"));
            Assert.Contains("Error TratarResultado", LogTxt());
            Assert.DoesNotContain("<-- Fin, Proceso OK", Log());
            Assert.Empty(Sql("SELECT * FROM resultados"));
        }

        [Fact]
        public void Send_WithTheServiceDown_LogsTheWebException()
        {
            // Nothing should be listening on port 9 of the loopback address, so the POST cannot
            // connect and SendFilePost logs a ConnectFailure.
            Sql("UPDATE params SET link = 'http://127.0.0.1:9/presentarRemitos.do'");

            RunCot();

            Assert.Contains(Log(), line => line.StartsWith("Error SendFilePost") && line.Contains("ConnectFailure"));
            Assert.Empty(Sql("SELECT * FROM resultados"));
        }

        [Fact]
        public void Send_WithoutCertificate_FailsBeforeSending()
        {
            // Renaming the certificate makes it missing for this run only; the finally block
            // renames it back even if RunCot throws, so later tests still find it.
            File.Move(Bin + "arba.cer", Bin + "arba.cer.off");
            try
            {
                RunCot();
            }
            finally
            {
                File.Move(Bin + "arba.cer.off", Bin + "arba.cer");
            }

            Assert.Contains(Log(), line => line.StartsWith("Error SendFilePost"));
            Assert.Empty(Directory.GetFiles(RunPath + "Archivos/Resultados"));
        }

        [Fact]
        public void Result_RemitoAlreadySI_IsNotInsertedAgain_AndAnAlertaCodeIsStoredAsSI()
        {
            // A blank no_repetir lets the second run send R1 again, although it is already SI
            // today.
            Sql("UPDATE params_RFC SET no_repetir = ' '");
            RunCot();
            RunCot(); // the stand-in now answers 31 (ya informado) for R1

            // After two runs R1 still has a single SI row, while R2, answered NO both times, gets
            // one row per run.
            Assert.Equal(new[] { "SI" }, Sql("SELECT procesado FROM resultados WHERE remito = '" + R1 + "'"));
            Assert.Equal(2, Sql("SELECT * FROM resultados WHERE remito = '" + R2 + "'").Count);

            // Once resultados is emptied, the third run stores its answer for R1 as SI and keeps
            // the error number with it.
            Sql("DELETE FROM resultados");
            RunCot();

            Assert.Equal(new[] { "SI|31" }, Sql("SELECT procesado, error_n FROM resultados WHERE remito = '" + R1 + "'"));
        }

        [Fact]
        public void SecondRun_WithNoRepetir_SendsNoneOfTodaysSI()
        {
            // This R2 row is dated yesterday, so it does not count as today's SI and R2 is still
            // sent in the second file.
            Sql("INSERT INTO resultados (fecha, remito, procesado) VALUES (now() - interval 1 day, '" + R2 + "', 'SI')");
            RunCot();

            // The first run records R1 as SI today, so with the sample's no_repetir setting the
            // second run leaves R1 out of file 000002.
            RunCot();

            Assert.Contains(R1, CotFile(1));
            Assert.DoesNotContain(R1, CotFile(2));
            Assert.Contains(R2, CotFile(2)); // recorded SI on another day
            Assert.DoesNotContain(R1, File.ReadAllText(RunPath + "Archivos/Resultados/RES_TB_00000000000_001001_" + Today + "_000002.txt"));
        }
    }
}
