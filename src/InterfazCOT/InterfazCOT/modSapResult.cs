/*
 * Handles the web service's XML response to a posted file. TratarResultado saves the raw response,
 * reads the sent file back and walks every TBCOMPROBANTE and its remitos. For each remito it hands
 * the values to SetResults, which inserts a row into resultados unless that remito is already
 * stored as processed, and tells the caller which mail list it belongs in. The method stops with
 * false as soon as SetResults fails; otherwise, after the loop, the error and OK mails are sent
 * through modFunctions. The result is false when anything throws, when a SetResults call fails or
 * when the response has a TBError element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace InterfazCOT
{
    public class ModSapResult
    {
        /// <summary>
        /// Metodo para procesar resultado de la invocacion al Web service.
        /// </summary>
        /// <param name="l_resultado"></param>
        /// <param name="archivo"></param>
        /// <returns></returns>
        public static bool TratarResultado(string l_resultado, string archivo)
        {
            XmlDocument resultado_XML = new XmlDocument();
            // With no resolver set, loading the response does not fetch external DTDs or entities.
            resultado_XML.XmlResolver = null;
            string[] currLinea;

            string aux_ncomp_orig = "";
            string aux_ncomp;
            string tip_mat;

            modGlobal.ty_res valores = new modGlobal.ty_res(null);

            bool flag = true;
            bool enviarMail = false;
            bool enviarMailOk = false;
            bool enviarM;
            bool enviarMOk;

            List<modGlobal.ty_res> enviarError = new List<modGlobal.ty_res>();
            List<modGlobal.ty_res> enviarOk = new List<modGlobal.ty_res>();

            try
            {
                // The raw response is kept under Archivos\\Resultados with the name RES_ followed
                // by the sent file's name.
                string ruta_resultado = modGlobal.recset.Fields["path"].Value?.ToString() + "Archivos\\Resultados\\RES_" + archivo;


                // The sent file's lines are used further down to attach SAP material numbers to
                // error 81 descriptions.
                string[] lines = System.IO.File.ReadAllLines(modGlobal.recset.Fields["path"].Value?.ToString() + "Archivos\\" + archivo);
                System.IO.File.WriteAllText(ruta_resultado, l_resultado);
                Console.Write(l_resultado);

                // Leading whitespace is trimmed because LoadXml rejects text before the XML
                // declaration.
                resultado_XML.LoadXml(l_resultado.TrimStart());


                // The three comprobante values come from the first matching child of each element.
                // If one is missing, indexing returns null, InnerText throws, and the method
                // returns false.
                foreach (XmlElement respuesta in resultado_XML.GetElementsByTagName("TBCOMPROBANTE"))
                {
                    XmlNodeList ncomprobante = respuesta.GetElementsByTagName("numeroComprobante");
                    valores.ncomprobante = ncomprobante[0].InnerText;
                    XmlNodeList nombre_archivo = respuesta.GetElementsByTagName("nombreArchivo");
                    valores.archivo = nombre_archivo[0].InnerText;
                    XmlNodeList cod_integrid = respuesta.GetElementsByTagName("codigoIntegridad");
                    valores.cintegridad = cod_integrid[0].InnerText;
                    XmlNodeList val_remitos = respuesta.GetElementsByTagName("validacionesRemitos");

                    // Only the first validacionesRemitos element is read. The comprobante values
                    // stay in valores and are shared by each of its remitos.
                    if (val_remitos.Count > 0)
                    {
                        foreach (XmlElement remito in ((XmlElement)val_remitos[0]).GetElementsByTagName("remito"))
                        {
                            // valores is reused, so the per-remito fields are cleared; otherwise
                            // an error from a previous remito would carry over.
                            valores.remito = "";
                            valores.procesado = "";
                            valores.error_n = "";
                            valores.error_d = "";

                            XmlNodeList numero_unico = remito.GetElementsByTagName("numeroUnico");
                            valores.remito = numero_unico[0].InnerText;
                            XmlNodeList procesado = remito.GetElementsByTagName("procesado");
                            valores.procesado = procesado[0].InnerText;
                            XmlNodeList errores = remito.GetElementsByTagName("errores");

                            // When there are several error elements, each one overwrites the
                            // previous, so only the last code and description are kept.
                            if (errores.Count > 0)
                            {
                                //recorre el/los errores

                                foreach (XmlElement error in ((XmlElement)errores[0]).GetElementsByTagName("error"))
                                {
                                    XmlNodeList codigo = error.GetElementsByTagName("codigo");
                                    valores.error_n = codigo[0].InnerText;
                                    XmlNodeList descripcion = error.GetElementsByTagName("descripcion");
                                    valores.error_d = descripcion[0].InnerText;
                                }
                            }

                            // For code 81, the description is expected to hold a six-character
                            // code starting at index 10, compared with field 1 of "03" lines. A
                            // "-" at index 10 turns it into a single space. A description shorter
                            // than 11 characters throws, and the method returns false.
                            if (valores.error_n == "81")
                            {

                                aux_ncomp = valores.error_d.Substring(10, 1);
                                if (aux_ncomp != "-")
                                {
                                    aux_ncomp = valores.error_d.Substring(10, 6);
                                }
                                else
                                {
                                    aux_ncomp = " ";
                                }

                                aux_ncomp_orig = "";
                                tip_mat = "";

                                // "02" lines set the current comprobante number from field 2. Each
                                // "03" line in the group whose number equals this remito, and
                                // whose field 1 matches, adds "Mat. Sap: " plus its field 4 to the
                                // description.
                                for (int i = 0; i <= lines.GetUpperBound(0); i++)
                                {
                                    currLinea = lines[i].Split('|');
                                    if (currLinea.Length > 6)
                                    {
                                        if (currLinea[0] == "02")
                                        {
                                            aux_ncomp_orig = currLinea[2];
                                        }

                                        if (currLinea[0] == "03" && currLinea[1] == aux_ncomp && aux_ncomp_orig == valores.remito)
                                        {
                                            tip_mat = tip_mat + "Mat. Sap: " + currLinea[4] + ". ";
                                        }
                                    }
                                }

                                valores.error_d = tip_mat + valores.error_d;

                            }

                            enviarM = false;
                            enviarMOk = false;

                            // SetResults may change valores.procesado to "SI" and sets the two
                            // mail flags to say which list this remito goes to.
                            SetResults(ref valores, ref flag, ref enviarM, ref enviarMOk);

                            if (enviarM == true)
                            {
                                enviarMail = enviarM;
                                // ty_res is a struct, so Add stores a copy, and the later resets
                                // of valores do not change entries already in the lists.
                                enviarError.Add(valores);
                            }
                            if (enviarMOk == true)
                            {
                                enviarMailOk = enviarMOk;
                                enviarOk.Add(valores);
                            }

                            // A failed SetResults ends processing at once, and no mail is sent for
                            // this response.
                            if (!flag)
                            {
                                return false;
                            }

                        }
                    }
                }

                // A TBError element makes the result false, but the mails collected so far are
                // still sent below.
                XmlNodeList tbdes_error = resultado_XML.GetElementsByTagName("TBError");
                if (tbdes_error.Count > 0)
                {
                    flag = false;
                    modFunctions.WriteLog(tbdes_error[0].InnerText);
                    Console.WriteLine(tbdes_error[0].InnerText);
                    modFunctions.WriteLogTxtMail("Error TratarResultado " + tbdes_error[0].InnerText);
                }

                resultado_XML = null;

                if (enviarMail)
                {
                    modFunctions.SendMailError(1, enviarError);
                }

                if (enviarMailOk)
                {
                    modFunctions.SendMailOK(enviarOk);
                }

                return flag;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                modFunctions.WriteLogTxtMail("Error TratarResultado " + ex.Message + " - " + ex.StackTrace);
                modFunctions.WriteLog("Error TratarResultado: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records one remito in resultados over a private connection. p_flag is false only if an
        /// exception occurs. The mail flags are set from the final procesado value.
        /// </summary>
        public static void SetResults(ref modGlobal.ty_res valores, ref bool p_flag, ref bool enviarMail, ref bool enviarMailOk)
        {
            ADODB.Recordset recset = new ADODB.Recordset();
            ADODB.Connection dbconn = new ADODB.Connection();

            try
            {
                // All three outputs are reset first, so the early return below reports success and
                // asks for no mail.
                p_flag = true;
                enviarMail = false;
                enviarMailOk = false;

                dbconn.ConnectionString = modGlobal.conectionString;
                dbconn.Open();
                recset.Open("SELECT * FROM resultados " +
                            " WHERE remito = '" + valores.remito.Replace("'", "''") + "'" +
                            "   AND procesado = 'SI'", dbconn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // A remito already stored with procesado 'SI' is neither inserted again nor
                // reported again.
                if (!recset.EOF)
                {
                    recset.Close();
                    return;
                }
                recset.Close();

                recset.Open("SELECT * FROM alertas " +
                            " WHERE error_n = '" + valores.error_n.Replace("'", "''") + "'", dbconn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // An error code listed in alertas counts as processed, so that remito goes to the
                // OK mail list rather than the error list.
                if (!recset.EOF)
                {
                    valores.procesado = "SI";
                }
                recset.Close();

                // The row is stamped with the server time through getdate(), and each value has
                // its quotes doubled for the SQL literal.
                string lcmd = "INSERT INTO resultados   " +
                              " (fecha, ncomprobante, archivo, cintegridad, remito, procesado, error_n, error_d)" +
                              " VALUES (getdate(), '" + valores.ncomprobante.Replace("'", "''") +
                              "','" + valores.archivo.Replace("'", "''") +
                              "','" + valores.cintegridad.Replace("'", "''") +
                              "','" + valores.remito.Replace("'", "''") +
                              "','" + valores.procesado.Replace("'", "''") +
                              "','" + valores.error_n.Replace("'", "''") +
                              "','" + valores.error_d.Replace("'", "''") + "')";
                object RecordsAffected;
                dbconn.Execute(lcmd, out RecordsAffected, -1);
                dbconn.Close();

                // Only "NO" and "SI" set a mail flag; any other procesado value is stored but
                // appears in neither mail.
                if (valores.procesado == "NO")
                {
                    enviarMail = true;
                }

                if (valores.procesado == "SI")
                {
                    enviarMailOk = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error SetResults: " + ex.Message);
                p_flag = false;
                modFunctions.WriteLogTxtMail("Error SetResults " + ex.Message + " - " + ex.StackTrace);
                modFunctions.WriteLog("Error SetResults: " + ex.Message);
            }
        }
    }
}
