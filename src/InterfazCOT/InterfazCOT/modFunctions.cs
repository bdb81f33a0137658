/*
 * Provides the interface's shared helpers: a numbered daily file name recorded in the archivos
 * table, DBNull handling, logging, and HTML notification mails. SendMailOK and SendMailError load
 * groups with RecuperoMailsREMITO, pick each group's remitos by procesado flag and a
 * four-character code found in CriterioSeleccion, and hand that share to an Envio method. All
 * three mail senders take SMTP settings from the current row of modGlobal.recset, so that
 * recordset must already be open on a row. Failures go to the log table, to InterfazCOT.log and,
 * through WriteLogTxtMail, to the system mail list.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Collections.Generic;

namespace InterfazCOT
{
    public class modFunctions
    {
        /// <summary>
        /// Builds the next output file name for today and records it in archivos, so each call
        /// consumes one sequence number.
        /// </summary>
        public static string GetFileName()
        {
            string fecha;
            string nFileName = "";
            int secuencia = 0;
            string secStr;
            object recordsAffected = 0;

            // Cnn runs the INSERT below, while the SELECT runs on modGlobal.dbconn, so both
            // connections must be usable.
            ADODB.Connection Cnn = new ADODB.Connection();
            ADODB.Recordset recseqNumber = new ADODB.Recordset();

            Cnn.ConnectionString = modGlobal.conectionString;
            Cnn.Open("", "", "", -1);

            // Counts only rows whose fecha falls on today (style 103 compares day/month/year as
            // text), so the sequence restarts at 1 each day; max is null on a new day and isnull
            // turns that into 0+1. Style 112 returns the date as eight digits, year first.
            recseqNumber.Open("SELECT isnull(max(secuencia),0)+1 secuencia, convert(varchar,getdate(),112) Fecha From archivos  WHERE convert(varchar,fecha,103)=convert(varchar,getdate(),103)",
                modGlobal.dbconn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);

            secuencia = Convert.ToInt32(recseqNumber.Fields["secuencia"].Value);
            fecha = Convert.ToString(recseqNumber.Fields["Fecha"].Value);
            recseqNumber.Close();

            // Left-pads to six digits: sequence 7 becomes "000007"; values above 999999 keep all
            // their digits.
            secStr = secuencia.ToString().PadLeft(6, '0');
            // With sequence 7 the name ends in "_" + the eight-digit date + "_000007.txt".
            nFileName = "TB_00000000000_001001_" + fecha + "_" + secStr + ".txt";

            //Grabo la secuencia
            string comando = "INSERT INTO archivos (fecha,secuencia, archivo) VALUES  (getDate()," + secuencia.ToString() + ",'" + nFileName + "')";
            // Inserting the row is what makes the next call on the same day read a higher max; two
            // calls that both read before either inserts would get the same number.
            Cnn.Execute(comando, out recordsAffected, -1);

            return nFileName;
        }

        /// <summary>
        /// Turns a database null into an empty string and returns any other value unchanged, so
        /// Convert.ToString on the result never sees DBNull.
        /// </summary>
        public static object NotNull(object param)
        {
            object salida = null;

            if (Convert.IsDBNull(param))
            {
                salida = "";
            }
            else
            {
                salida = param;
            }

            return salida;
        }

        /// <summary>
        /// Sends each mail group the remitos whose procesado is "NO" and whose code matches that
        /// group; returns false when no group exists or anything throws, true once the loop ends.
        /// </summary>
        public static bool SendMailError(int tipoMensaje, List<modGlobal.ty_res> remitosInfo)
        {
            try
            {
                // An empty list here also covers a failed load, since RecuperoMailsREMITO returns
                // an empty list on error.
                List<GrupoMails> grupoMails = RecuperoMailsREMITO("ERROR");
                if (grupoMails.Count == 0)
                {
                    modFunctions.WriteLogTxtOnly("Error SendMailError: no existen grupos mails");
                    return false;
                }
                foreach (GrupoMails grupoMail in grupoMails)
                {
                    // A fresh list per group means a remito can appear in several groups' mails if
                    // several criteria contain its code.
                    List<modGlobal.ty_res> erroresInfo = new List<modGlobal.ty_res>();

                    foreach (modGlobal.ty_res remitoInfo in remitosInfo)
                    {
                        // Takes the four characters starting at index 4 of the remito number and
                        // searches for them anywhere in the group's criteria string: code "0005"
                        // matches criteria "0003,0005". A remito shorter than eight characters
                        // throws here, which lands in the catch and skips all remaining groups.
                        if (remitoInfo.procesado == "NO" && grupoMail.CriterioSeleccion.IndexOf(remitoInfo.remito.Substring(4, 4)) >= 0)
                        {
                            erroresInfo.Add(remitoInfo);
                        }
                    }
                    // Groups with no matching remito get no mail; the result of each send is not
                    // checked, so one failed group does not stop the rest.
                    if (erroresInfo.Count > 0)
                    {
                        SendMailErrorEnvio(grupoMail, tipoMensaje, erroresInfo);
                    }
                }

                WriteLog("Envio SendMailError con remitos ERROR");
                return true;
            }
            catch (Exception e)
            {
                // Failures are reported three ways: console, text file plus system mail, and the
                // log table.
                System.Console.WriteLine("Error SendMailError: " + e.Message + " - " + e.StackTrace);
                modFunctions.WriteLogTxtMail("Error SendMailError " + e.Message  + " - " + e.StackTrace);
                WriteLog("Error SendMailError: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds and sends one error mail listing remito, error code and error text for the given
        /// group; returns false when the group has no addresses or anything throws.
        /// </summary>
        public static bool SendMailErrorEnvio(GrupoMails grupoMail, int tipoMensaje, List<modGlobal.ty_res> erroresInfo)
        {

            SmtpClient smtpClient = new SmtpClient();
            string strTempBody;
            string strTemp;
            string clienteOrigen = null;

            try
            {
                // Only tipoMensaje 1 builds the table; any other value leaves clienteOrigen null,
                // which concatenates as empty text, so the mail goes out with a blank body.
                if (tipoMensaje == 1)
                {
                    clienteOrigen = "<table border=0 CELLPADDING=4 CELLSPACING=1>";
                    clienteOrigen += "<tr style='font-family : Verdana; font-size :10pt; '>";
                    clienteOrigen += "<td colspan=3>Se han registrado remitos con error en la respuesta del ARBA, verificar y corregir errores.</td>";
                    clienteOrigen += "</tr>";
                    clienteOrigen += "<tr style='font-family : Verdana; font-size :10pt; font-weight : bold; background-color : #ccccff;'>";
                    clienteOrigen += "<td>Remito</td><td>Cod Err</td><td>Error</td></tr>";

                    foreach (modGlobal.ty_res errorInfo in erroresInfo)
                    {
                        clienteOrigen += "<tr style='font-family : Verdana; font-size :8pt; background-color : #eeeeee'>";
                        clienteOrigen += "<td>" + errorInfo.remito + "</td>";
                        clienteOrigen += "<td>" + errorInfo.error_n + "</td>";
                        clienteOrigen += "<td>" + errorInfo.error_d + "</td>";
                        clienteOrigen += "</tr>";
                    }

                    clienteOrigen += "</table>";
                }

                 MailMessage objMessage = new MailMessage();

                //Obtengo los datos del mail origen desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailFrom"].Value);
                // The sender address comes from the current row of modGlobal.recset; a malformed
                // or empty value makes MailAddress throw into the catch.
                objMessage.From = new System.Net.Mail.MailAddress(strTemp);

                // A group without addresses returns before any SMTP work, logging only to the text
                // file.
                if (grupoMail.Mails.Count > 0)
                {
                    foreach (string mail in grupoMail.Mails)
                    {
                        System.Console.WriteLine(mail);
                        objMessage.To.Add(new System.Net.Mail.MailAddress(mail));
                    }
                }
                else
                {
                    WriteLogTxtOnly("Error SendMailErrorEnvio: no existe mail para GrupoId " + grupoMail.GrupoId);
                    return false;
                }

                //Fijar Atributos del mensaje
                objMessage.IsBodyHtml = true;
                objMessage.Priority = MailPriority.Normal;
                // The " - ERROR" suffix tells these mails apart from the OK mails, which use the
                // group subject as is.
                objMessage.Subject = grupoMail.Subject + " - ERROR";

                //Armar el cuerpo del mensaje
                strTempBody = "<html><body><table width='450' border='0'>"
                + "<tr>"
                + "	<td width='30'></td>"
                + "	<td><font size=2 face='Verdana, Arial, Helvetica, sans-serif'>" + clienteOrigen + "<br><br>"
                + "	<td width='10'></td></tr><tr >"
                + "	<td></td>"
                + "	<td>&nbsp;</td></tr></table></body></html>";
                //Añadir el cuerpo al mensaje
                objMessage.Body = strTempBody;

                //Obtener los datos del servidor de mails desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailHost"].Value);
                // Host, port and the flags below are read on every send, so changes in the
                // settings row take effect on the next mail; a non-numeric mailPort throws in
                // Convert.ToInt32.
                smtpClient.Host = strTemp;
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailPort"].Value);
                smtpClient.Port = Convert.ToInt32(strTemp);
                // SSL is always on, whatever the settings row says.
                smtpClient.EnableSsl = true;

                //Obtencion del usuario y el password de la BD para el servidor de mail
                string userMail = Convert.ToString(modGlobal.recset.Fields["mailUser"].Value);
                string passwordMail = Convert.ToString(modGlobal.recset.Fields["mailPassword"].Value);

                //Si el server requiere autenticacion
                if (userMail != string.Empty)
                {
                    // Credentials are set only when a user is stored; a null user field converts
                    // to an empty string and so also sends without authentication.
                    smtpClient.Credentials = new System.Net.NetworkCredential(userMail, passwordMail);
                }

                //Envia el mail
                smtpClient.Send(objMessage);

                WriteLog("Envio SendMailError con errores en remitos");

                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error SendMailErrorEnvio: " + e.Message + " - " + e.StackTrace);
                modFunctions.WriteLogTxtMail("Error SendMailErrorEnvio " + e.Message + " - " + e.StackTrace);
                WriteLog("Error SendMailErrorEnvio: " + e.Message);
                return false;
            }
        }


        /// <summary>
        /// Mirror of SendMailError for successfully processed remitos: picks those with procesado
        /// "SI" whose code matches each group, and mails each group its share.
        /// </summary>
        public static bool SendMailOK(List<modGlobal.ty_res> remitosInfo)
        {
            try
            {
                List<GrupoMails> grupoMails = RecuperoMailsREMITO("OK");
                if (grupoMails.Count == 0)
                {
                    modFunctions.WriteLogTxtOnly("Error SendMailOK: no existen grupos mails ");
                    return false;
                }

                foreach (GrupoMails grupoMail in grupoMails)
                {
                    List<modGlobal.ty_res> erroresInfo = new List<modGlobal.ty_res>();

                    foreach(modGlobal.ty_res remitoInfo in remitosInfo)
                    {
                        // Same four-character match as in SendMailError; remitos shorter than
                        // eight characters throw and end the whole run with false.
                        if (remitoInfo.procesado == "SI" && grupoMail.CriterioSeleccion.IndexOf(remitoInfo.remito.Substring(4, 4)) >= 0) 
                        {
                            erroresInfo.Add(remitoInfo);
                        }
                    }
                    if (erroresInfo.Count > 0)
                    {
                        SendMailOKEnvio(grupoMail, erroresInfo);
                    }
                }

                WriteLog("Envio SendMailOK con remitos OK");
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error SendMailOK: " + e.Message + " - " + e.StackTrace);
                modFunctions.WriteLogTxtMail("Error SendMailOK " + e.Message + " - " + e.StackTrace);
                WriteLog("Error SendMailOK: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends one success mail listing the remito numbers for the group; an empty list counts as
        /// success without sending anything.
        /// </summary>
        public static bool SendMailOKEnvio(GrupoMails grupoMail, List<modGlobal.ty_res> remitosInfo)
        {

            SmtpClient smtpClient = new SmtpClient();
            string strTempBody;
            string strTemp;
            string clienteOrigen = "";
            // Set once any remito is added, so an empty list can be detected after the table is
            // built.
            bool hayRemito = false;

            try
            {
                    
                clienteOrigen = "<table border=0 CELLPADDING=4 CELLSPACING=1>";
                clienteOrigen += "<tr style='font-family : Verdana; font-size :10pt; '>";
                clienteOrigen += "<td colspan=1>Se han registrado con exito remitos en el ARBA.</td>";
                clienteOrigen += "</tr>";
                clienteOrigen += "<tr style='font-family : Verdana; font-size :10pt; font-weight : bold; background-color : #ccccff;'>";
                clienteOrigen += "<td>Remitos</td></tr>";

                foreach (modGlobal.ty_res remitoInfo in remitosInfo)
                {
                    hayRemito = true;
                    clienteOrigen += "<tr style='font-family : Verdana; font-size :8pt; background-color : #eeeeee'>";
                    clienteOrigen += "<td>" + remitoInfo.remito  + "</td>";
                    clienteOrigen += "</tr>";
                }
                clienteOrigen += "</table>";
                // Returning true here keeps an empty share from producing a mail with only
                // headers.
                if (hayRemito == false)
                {
                    return true;
                }

                MailMessage objMessage = new MailMessage();

                //Obtengo los datos del mail origen desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailFrom"].Value);
                objMessage.From = new System.Net.Mail.MailAddress(strTemp);

                if (grupoMail.Mails.Count > 0)
                {
                    foreach (string mail in grupoMail.Mails)
                    {
                        System.Console.WriteLine(mail);
                        objMessage.To.Add(new System.Net.Mail.MailAddress(mail));
                    }
                }
                else
                {
                    WriteLogTxtOnly("Error SendMailOKEnvio: no existe mail para GrupoId " + grupoMail.GrupoId);
                    // A missing address list is a failure, unlike an empty remito list above.
                    return false;
                }

                //Fijar Atributos del mensaje
                objMessage.IsBodyHtml = true;
                objMessage.Priority = MailPriority.Normal;
                // The subject is used as stored, without the suffix the error mail adds.
                objMessage.Subject = grupoMail.Subject;

                //Armar el cuerpo del mensaje
                strTempBody = "<html><body><table width='450' border='0'>"
                + "<tr>"
                + "	<td width='30'></td>"
                + "	<td><font size=2 face='Verdana, Arial, Helvetica, sans-serif'>" + clienteOrigen + "<br><br>"
                + "	<td width='10'></td></tr><tr >"
                + "	<td></td>"
                + "	<td>&nbsp;</td></tr></table></body></html>";
                //Añadir el cuerpo al mensaje
                objMessage.Body = strTempBody;

                //Obtener los datos del servidor de mails desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailHost"].Value);
                smtpClient.Host = strTemp;
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailPort"].Value);
                smtpClient.Port = Convert.ToInt32(strTemp);
                smtpClient.EnableSsl = true;

                //Obtencion del usuario y el password de la BD para el servidor de mail
                string userMail = Convert.ToString(modGlobal.recset.Fields["mailUser"].Value);
                string passwordMail = Convert.ToString(modGlobal.recset.Fields["mailPassword"].Value);

                //Si el server requiere autenticacion
                if (userMail != string.Empty)
                {
                    smtpClient.Credentials = new System.Net.NetworkCredential(userMail, passwordMail);
                }

                //Envia el mail
                smtpClient.Send(objMessage);

                WriteLog("Envio SendMailOKEnvio con remitos OK");

                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error SendMailOKEnvio: " + e.Message + " - " + e.StackTrace);
                modFunctions.WriteLogTxtMail("Error SendMailOKEnvio " + e.Message + " - " + e.StackTrace);
                WriteLog("Error SendMailOKEnvio: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Mails a plain message to the addresses in the listEmailSYSError app setting, using the
        /// same SMTP row as the other senders.
        /// </summary>
        public static bool SendMailSYS(string msg)
        {

            SmtpClient smtpClient = new SmtpClient();
            string strTempBody;
            string strTemp;
            string clienteOrigen = null;

            try
            {
                
                MailMessage objMessage = new MailMessage();

                //Obtengo los datos del mail origen desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailFrom"].Value);
                objMessage.From = new System.Net.Mail.MailAddress(strTemp);

                // When the setting is absent no recipient is added, and Send then throws because
                // the message has no recipients.
                clienteOrigen = System.Configuration.ConfigurationSettings.AppSettings["listEmailSYSError"];
                if (clienteOrigen != null)
                {
                    // Addresses are separated by ';'; a trailing ';' yields an empty entry and
                    // MailAddress throws on it.
                    string[] lmails = clienteOrigen.Split(';');
                    foreach (string mail in lmails)
                    {
                        objMessage.To.Add(new System.Net.Mail.MailAddress(mail));
                    }
                }

                //Fijar Atributos del mensaje
                objMessage.IsBodyHtml = true;
                objMessage.Priority = MailPriority.Normal;
                objMessage.Subject = "Error en el sistema COT";

                //Armar el cuerpo del mensaje
                strTempBody = "<html><body><table width='450' border='0'>"
                + "<tr>"
                + "	<td width='30'></td>"
                + "	<td><font size=2 face='Verdana, Arial, Helvetica, sans-serif'>" + msg + "<br><br>"
                + "	<td width='10'></td></tr><tr >"
                + "	<td></td>"
                + "	<td>&nbsp;</td></tr></table></body></html>";
                //Añadir el cuerpo al mensaje
                objMessage.Body = strTempBody;

                //Obtener los datos del servidor de mails desde la BD
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailHost"].Value);
                smtpClient.Host = strTemp;
                strTemp = Convert.ToString(modGlobal.recset.Fields["mailPort"].Value);
                smtpClient.Port = Convert.ToInt32(strTemp);
                smtpClient.EnableSsl = true;

                //Obtencion del usuario y el password de la BD para el servidor de mail
                string userMail = Convert.ToString(modGlobal.recset.Fields["mailUser"].Value);
                string passwordMail = Convert.ToString(modGlobal.recset.Fields["mailPassword"].Value);

                //Si el server requiere autenticacion
                if (userMail != string.Empty)
                {
                    smtpClient.Credentials = new System.Net.NetworkCredential(userMail, passwordMail);
                }

                //Envia el mail
                smtpClient.Send(objMessage);

                WriteLog("Envio SendMailSYS con exito");
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error SendMailSYS: " + e.Message + " - " + e.StackTrace);
                // Logs only to the text file: using WriteLogTxtMail here would call SendMailSYS
                // again on each mail failure.
                modFunctions.WriteLogTxtOnly("Error SendMailSYS: " + e.Message + " - " + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Writes one row to the log table on its own connection, so it works even when the shared
        /// connection is not open; if that fails, the message goes to the text file.
        /// </summary>
        public static void WriteLog(string msg)
        {
            string comando;
            object recordsAffected = 0;

            try
            {
                ADODB.Connection Cnn = new ADODB.Connection();
                Cnn.ConnectionString = modGlobal.conectionString;
                Cnn.Open("", "", "", -1);

                // Doubling each single quote keeps a message such as "can't" inside the SQL string
                // literal.
                comando = "INSERT INTO log (fecha,log) VALUES  (getDate(), '" + msg.Replace("'","''") + "' )";
                Cnn.Execute(comando, out recordsAffected, -1);
                Cnn.Close();
            }
            catch(Exception e)
            {
                modFunctions.WriteLogTxtOnly("Error WriteLog: " + e.Message + " - " + e.StackTrace);
            }
        }

        /// <summary>
        /// Appends the message to InterfazCOT.log next to the executable and then mails it to the
        /// system list.
        /// </summary>
        public static void WriteLogTxtMail(string msg)
        {
            try
            {
                string path = System.AppDomain.CurrentDomain.BaseDirectory + "\\InterfazCOT.log";
                // hh is the 12-hour clock hour, so 15:05 is written as "03:05".
                string fecha = string.Format("{0:yyyyMMdd hh:mm}", DateTime.Now);
                // If the file cannot be opened this throws before the mail step, so no mail is
                // sent either.
                StreamWriter sw = File.AppendText(path);
                sw.WriteLine(fecha + ": " + msg);
                sw.Close();
                try
                {
                    // SendMailSYS catches its own errors and returns false, so this handler only
                    // sees exceptions thrown outside that try.
                    SendMailSYS(msg);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error WriteLogTxt - SendMailSYS: " + e.Message + " - " + e.StackTrace);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error WriteLogTxt - WriteLogTxt: " + e.Message + " - " + e.StackTrace);
            }
        }

        /// <summary>
        /// Same file append as WriteLogTxtMail without the mail, for callers that must not send
        /// mail or that run when mail is failing.
        /// </summary>
        public static void WriteLogTxtOnly(string msg)
        {
            try
            {
                string path = System.AppDomain.CurrentDomain.BaseDirectory + "\\InterfazCOT.log";
                string fecha = string.Format("{0:yyyyMMdd hh:mm}", DateTime.Now);
                StreamWriter sw = File.AppendText(path);
                sw.WriteLine(fecha + ": " + msg);
                sw.Close();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error WriteLogTxtOnly: " + e.Message + " - " + e.StackTrace);
            }
        }


        
        /// <summary>
        /// Loads every mail group with its recipient list; tipo "OK" takes subject_ok, any other
        /// value takes subject_error. Returns an empty list on error.
        /// </summary>
        public static List<GrupoMails> RecuperoMailsREMITO(string tipo) 
        {
            try
            {

                ADODB.Recordset recset = new ADODB.Recordset();
                ADODB.Connection dbconn = new ADODB.Connection();

                dbconn.ConnectionString = modGlobal.conectionString;
                dbconn.Open("", "", "", -1);

                List<GrupoMails> grupoMailsInfo = new List<GrupoMails>();

                // The header rows are read into a list first, because the same recordset object is
                // reopened for each group's details below and must be closed between uses.
                recset.Open("SELECT * FROM grupo_mails_cab ", modGlobal.dbconn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                while (!recset.EOF)
                {

                    GrupoMails grupoMail = new GrupoMails();
                    grupoMail.GrupoId = Convert.ToString(NotNull(recset.Fields["grupo_id"].Value));
                    grupoMail.Descripcion= Convert.ToString(NotNull(recset.Fields["descripcion"].Value));
                    grupoMail.CriterioSeleccion = Convert.ToString(NotNull(recset.Fields["criterio_seleccion"].Value));

                    // Only the exact string "OK" picks the success subject; "ok" or any other text
                    // gets the error subject.
                    if (tipo == "OK")
                    {
                        grupoMail.Subject = Convert.ToString(NotNull(recset.Fields["subject_ok"].Value));
                    }
                    else
                    {
                        grupoMail.Subject = Convert.ToString(NotNull(recset.Fields["subject_error"].Value));
                    }

                    grupoMailsInfo.Add(grupoMail);
                    recset.MoveNext();
                }
                recset.Close();

                foreach (GrupoMails grupoMail in grupoMailsInfo)
                {
                    // Quotes in the group id are doubled so ids containing an apostrophe still
                    // form a valid literal.
                    recset.Open("SELECT *  FROM grupo_mails_det  WHERE grupo_id = '" + grupoMail.GrupoId.Replace("'", "''") + "'", modGlobal.dbconn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                    // Mails is set here, on the second pass, so a group loaded by the loop above
                    // has a null list until this point.
                    grupoMail.Mails = new List<string>();
                    while (!recset.EOF)
                    {
                        grupoMail.Mails.Add(Convert.ToString(NotNull(recset.Fields["mail"].Value)));
                        recset.MoveNext();
                    }
                    recset.Close();

                }

                dbconn.Close();

                return grupoMailsInfo;

            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error RecuperoMailsREMITO: " + e.Message + " - " + e.StackTrace);
                modFunctions.WriteLogTxtMail("Error RecuperoMailsREMITO " + e.Message + " - " + e.StackTrace);
                WriteLog("Error RecuperoMailsREMITO: " + e.Message);
                // Callers treat this empty list like "no groups" and return false.
                return new List<GrupoMails>();
            }
        }

    }
}
