/*
 * Checks the mails that a COT run leaves in the local maildir: error mails for each group listing
 * its remitos answered NO, OK mails for each group listing those stored as SI, and the system
 * mail. Groups come from grupo_mails_cab and grupo_mails_det. Each test deletes rows there or
 * breaks params to reach a branch, then picks out messages by their To header through Mails.
 */
using System.Linq;
using Xunit;

namespace InterfazCOT.Tests
{
    public class MailTests : TestRun
    {
        [Fact]
        public void ErrorMail_EachGroupGetsItsOwnRemitosWithNO()
        {
            RunCot();

            // R3 goes to planta1's group and R2 to planta2's, so each error mail holds only its
            // own NO remito; R1, answered SI, appears in neither mail.
            string planta1 = Assert.Single(Mails("planta1@localhost"), mail => mail.Contains("Subject: COT Planta 0001 - ERROR"));
            Assert.Contains("<td>" + R3 + "</td><td>81</td><td>Mat. Sap: MAT0005. Producto: 999999", planta1);
            Assert.DoesNotContain(R2, planta1);
            Assert.DoesNotContain(R1, planta1);
            string planta2 = Assert.Single(Mails("planta2@localhost"), mail => mail.Contains("Subject: COT Planta 0002 - ERROR"));
            Assert.Contains("<td>" + R2 + "</td><td>81</td><td>Mat. Sap: MAT0004. Producto: 123456", planta2);
            Assert.DoesNotContain(R3, planta2);
        }

        [Fact]
        public void ErrorMail_GroupWithoutAddressIsLogged_AndNoGroupAtAll()
        {
            // With group 1 left without addresses, the run logs that group and still mails group
            // 2.
            Sql("DELETE FROM grupo_mails_det WHERE grupo_id = '1'");

            RunCot();

            Assert.Contains("no existe mail para GrupoId 1", LogTxt());
            Assert.Contains(Mails("planta2@localhost"), mail => mail.Contains(R2));

            // Both deletions go in one Sql call; with no groups left at all, SendMailError logs
            // that there are none.
            Sql("DELETE FROM grupo_mails_cab; DELETE FROM resultados");
            RunCot();

            Assert.Contains("Error SendMailError: no existen grupos mails", LogTxt());
        }

        [Fact]
        public void OkMail_EachGroupGetsItsRemitosWithSI_ThoseStoredThroughAlertasToo()
        {
            Sql("UPDATE params_RFC SET no_repetir = ' '");
            RunCot();
            Sql("DELETE FROM resultados");
            // Deleting the first run's mails leaves only what the second run sends, so
            // Assert.Single finds exactly one OK mail.
            System.IO.Directory.GetFiles(RunPath + "maildir/new").ToList().ForEach(System.IO.File.Delete);

            RunCot(); // R1 is answered 31, which alertas stores as SI

            Assert.Equal(new[] { "SI|31" }, Sql("SELECT procesado, error_n FROM resultados WHERE remito = '" + R1 + "'"));
            string ok = Assert.Single(Mails("planta1@localhost"), mail => !mail.Contains(" - ERROR"));
            Assert.Contains("<td>" + R1 + "</td>", ok);
            // planta2's only remito, R2, is answered NO, so that group gets no OK mail.
            Assert.DoesNotContain(Mails("planta2@localhost"), mail => !mail.Contains(" - ERROR"));
        }

        [Fact]
        public void SystemMail_ReachesListEmailSYSError()
        {
            Sql("UPDATE params SET rentas_password = 'wrong'");

            RunCot();

            string sys = Assert.Single(Mails("sistemas@localhost"), mail => mail.Contains("Subject: Error en el sistema COT"));
            Assert.Contains("soporte@localhost", sys);
            Assert.Contains("Error TratarResultado", sys);
            Assert.Contains("Error TratarResultado", LogTxt());
        }

        [Fact]
        public void SystemMail_WithTheMailServerDown_IsLoggedAndTheRunGoesOn()
        {
            // Port 9 leaves the mail server unreachable, and the wrong password forces a system
            // mail; the failure is only logged and the run still reaches its final log line.
            Sql("UPDATE params SET mailPort = 9, rentas_password = 'wrong'");

            RunCot();

            Assert.Contains("Error SendMailSYS", LogTxt());
            Assert.Contains("<-- Fin ejecucion COT", Log());
        }
    }
}
