/*
 * Runs one cycle of the interface between SAP and a web service. procesarCOT logs on to SAP with
 * ConnectSAP and reads the RFC switches through modGlobal.GetParamRfc. From those switches and
 * several database tables it builds the date, the flag values and three tables for the RFC. Each
 * returned line is adjusted by AnalizarPartida and written to a file, the file is posted through
 * modSendFilePost, and the response goes to ModSapResult.TratarResultado. Everything here reads
 * settings from modGlobal.recset and queries modGlobal.dbconn, so modGlobal.LoadParameters has to
 * run first. The SAP connection and proxy are static and shared between calls.
 */
using System;
using SAP.Connector;

using System.Data;
using ADODB;


using ProxyCOT;

namespace InterfazCOT
{
    public class modSAP
    {
        /// <summary>
        /// Created by ConnectSAP and reused while it stays open; procesarCOT closes it right after
        /// the RFC call.
        /// </summary>
        public static SAPConnection SapConection;
        /// <summary>
        /// Proxy for the RFC; ConnectSAP attaches SapConection to it before opening.
        /// </summary>
        public static ProxyCOT.SAPProxy SapProxy = new ProxyCOT.SAPProxy();

        /// <summary>
        /// Metodo para procesar la interface COT
        /// </summary>
        public static void procesarCOT()
        {
            string fecha = null;
            string rntrega_p = null;
            string rntrega_v = null;
            string v_vkorg = null;
            string p_vkorg = null;
            string w_vkorg = null;
            LIKPUKTable i_vbeln = new LIKPUKTable();
            LIKPTable xblnr= new LIKPTable();
            LIKPUKTable e_vbeln = new LIKPUKTable();
            IXVIVAN_GIS_TA_COT_INTERFACE_LINETable result = new IXVIVAN_GIS_TA_COT_INTERFACE_LINETable();
            string l_archivo = null;
            string l_descr = string.Empty;
            string archivo = string.Empty;
            // Starts with empty strings; GetParamRfc overwrites them when params_RFC has a row.
            modGlobal.ty_parm_rfc dParams = new modGlobal.ty_parm_rfc(null);
            string rutaArchivo = string.Empty;

         try
         {

                bool flag = true;

                modFunctions.WriteLog("Start COT -->");
                if (ConnectSAP())
                {
                    
                    // On failure GetParamRfc has already logged the error, so the run returns
                    // without calling the RFC.
                    modGlobal.GetParamRfc(ref dParams, ref flag);
                    if (!flag)
                    {
                        return;
                    }

                    // With the fecha switch off, fecha stays null and is passed to the RFC as
                    // null.
                    if (dParams.fecha == "X")
                    {
                        // A one-shot date override. If the file is missing, it is created empty
                        // and today's date in yyyyMMdd form is used. If its first line has text,
                        // that text is used as the date and the file is emptied, so the override
                        // applies to one run only.
                        rutaArchivo = AppDomain.CurrentDomain.BaseDirectory + "\\fecproc_yyyymmdd.ini";
                        if (!System.IO.File.Exists(rutaArchivo))
                        {
                            fecha = string.Format("{0:yyyyMMdd}", System.DateTime.Today);
                            System.IO.StreamWriter ficheroWriter = System.IO.File.CreateText(rutaArchivo);
                            ficheroWriter.WriteLine("");
                            ficheroWriter.Close();
                        }
                        else
                        {
                            System.IO.StreamReader ficheroReader = System.IO.File.OpenText(rutaArchivo);
                            if ((l_archivo = ficheroReader.ReadLine()) == null)
                            {
                                l_archivo = "";
                            }
                            ficheroReader.Close();
                            // A missing or blank first line falls back to today's date and leaves
                            // the file as it is.
                            if (l_archivo.Trim() == "")
                            {
                                fecha = string.Format("{0:yyyyMMdd}", System.DateTime.Today);
                            }
                            else
                            {
                                fecha = l_archivo;
                                System.IO.StreamWriter ficheroWriter = System.IO.File.CreateText(rutaArchivo);
                                ficheroWriter.WriteLine("");
                                ficheroWriter.Close();
                            }
                        }
                    }
                    // Each switch becomes "X" or a single space. The names do not line up: v_vkorg
                    // feeds rntrega_v, p_vkorg feeds rntrega_p, rplf feeds p_vkorg and rvlf feeds
                    // v_vkorg.
                    if (dParams.v_vkorg == "X")
                    {
                        rntrega_v = "X";
                    }
                    else
                    {
                        rntrega_v = " ";
                    }
                    if (dParams.p_vkorg == "X")
                    {
                        rntrega_p = "X";
                    }
                    else
                    {
                        rntrega_p = " ";
                    }
                    if (dParams.w_vkorg == "X")
                    {
                        w_vkorg = "X";
                    }
                    else
                    {
                        w_vkorg = " ";
                    }
                    if (dParams.rplf == "X")
                    {
                        p_vkorg = "X";
                    }
                    else
                    {
                        p_vkorg = " ";
                    }
                    if (dParams.rvlf == "X")
                    {
                        v_vkorg = "X";
                    }
                    else
                    {
                        v_vkorg = " ";
                    }

                    // Fills i_vbeln from the vbeln column of T_I_VBELN. When the switch is off, an
                    // empty table is passed.
                    if (dParams.i_vbeln == "X")
                    {
                        Recordset recset = new ADODB.Recordset();
                        LIKPUK resultVbeln = null;
                        recset.Open("SELECT * FROM T_I_VBELN", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                        if (!recset.EOF)
                        {
                            while (!recset.EOF)
                            {
                                resultVbeln = new LIKPUK();
                                resultVbeln.Vbeln = System.Convert.ToString(recset.Fields["vbeln"].Value);
                                i_vbeln.Add(resultVbeln);
                                recset.MoveNext();
                            }
                        }
                        recset.Close();
                    }

                    // Same as above for e_vbeln, but the value is taken from the id column of
                    // T_E_VBELN.
                    if (dParams.e_vbeln == "X")
                    {
                        Recordset recset = new ADODB.Recordset();
                        LIKPUK resultVbeln = null;
                        recset.Open("SELECT * FROM T_E_VBELN", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                        if (!recset.EOF)
                        {
                            while (!recset.EOF)
                            {
                                resultVbeln = new LIKPUK();
                                resultVbeln.Vbeln = System.Convert.ToString(recset.Fields["id"].Value);
                                e_vbeln.Add(resultVbeln);
                                recset.MoveNext();
                            }
                        }
                        recset.Close();
                    }
                    // Collects the remitos already stored today with procesado 'SI' and passes
                    // them as xblnr. Style 112 turns the fecha column into yyyymmdd text, so it
                    // can be compared with today's date formatted the same way.
                    if (dParams.no_repetir == "X")
                    {
                        Recordset recset = new ADODB.Recordset();
                        recset.Open("SELECT remito FROM resultados " +
                                    " WHERE convert(varchar,fecha,112) = '" + string.Format("{0:yyyyMMdd}", System.DateTime.Today) + "'   AND procesado = 'SI' ", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                        LIKP resultaux = null;
                        if (!recset.EOF)
                        {
                            while (!recset.EOF)
                            {
                                resultaux = new LIKP();
                                resultaux.Xblnr = System.Convert.ToString(recset.Fields["remito"].Value);
                                xblnr.Add(resultaux);
                                recset.MoveNext();
                            }
                        }
                        recset.Close();
                    }

                    // The three tables and the result table are passed by ref; result holds the
                    // lines returned by SAP.
                    SapProxy.Ixvivan_Gis_Ta_Cot_Rfc(fecha, p_vkorg, rntrega_p, rntrega_v, v_vkorg, w_vkorg, ref e_vbeln, ref xblnr, ref i_vbeln, ref result);

                    // Once this connection is closed, the IsOpen check in ConnectSAP fails on the
                    // next run, and that run logs on again.
                    SapConection.Close();
                    if (result != null)
                    {
                        // Para guardar como un datatable convencional
                        DataTable tableResult = result.ToADODataTable();
                       
                        // A file is written only when SAP returns more than three lines. With
                        // three or fewer, l_descr stays empty and nothing is sent.
                        if (tableResult.Rows.Count > 3)
                        {
                            modFunctions.WriteLog("Start COT --> ");
                            archivo = modFunctions.GetFileName();

							modGlobal.g_archivo = archivo;

							String linea;

                            // The path column is joined directly to "Archivos\\", so it must end
                            // with a backslash. A value such as "dir\\" gives
                            // "dir\\Archivos\\<name>". ModSapResult.TratarResultado later reads
                            // the file back from this same location.
                            System.IO.StreamWriter fichero = System.IO.File.CreateText(modGlobal.recset.Fields["path"].Value?.ToString()+"Archivos\\"+ archivo);

                            for (int i = 0; i < tableResult.Rows.Count; i++)
                            {
                                linea = tableResult.Rows[i]["LINEA"].ToString();
                                // The "<FINL>" marker is removed before the line is checked and
                                // written.
                                linea = linea.Replace("<FINL>", "");

                                // Only lines of type "03" can change here; every other line is
                                // written exactly as SAP returned it.
                                linea = AnalizarPartida(linea);

                                Console.WriteLine(linea);
                                fichero.WriteLine(linea);
                                l_descr = "X";
                            }
                            fichero.Close();
                        }
                    }

                    // l_descr is "X" only if the loop above wrote at least one line, so an empty
                    // or short result skips sending.
                    if (l_descr == "X")
                    {
                        string resultado = null;

                        // Name/value pairs for the post: row 0 holds the user and row 1 the
                        // password, both taken from the active params row.
                        string[,] datos = new string[2, 2];
                        datos[0, 0] = "user";
                        datos[0, 1] = Convert.ToString(modGlobal.recset.Fields["rentas_user"].Value);
                        datos[1, 0] = "password";
                        datos[1, 1] = Convert.ToString(modGlobal.recset.Fields["rentas_password"].Value);

                        modFunctions.WriteLog("Enviando Archivo --> " + archivo);

                        // SendFilePost fills resultado by ref. The response is processed only when
                        // the call returns true.
                        if (modSendFilePost.SendFilePost(modGlobal.param_web, datos, modGlobal.recset.Fields["path"].Value?.ToString() + "Archivos\\" + archivo, ref resultado))
                        {

                            // TratarResultado stores the response and records each remito. The
                            // completion line is logged only when it returns true.
                            if (ModSapResult.TratarResultado(resultado, archivo))
                            {
                                modFunctions.WriteLog("<-- Fin, Proceso OK");
                            }
                                
                        }
                    }

                }
                else
                {
                    modFunctions.WriteLog("Error al Conectar a SAP");
                }

                modFunctions.WriteLog("<-- Fin ejecucion COT");
                // Closes the shared connection that LoadParameters opened, so another run needs
                // LoadParameters called again first.
                modGlobal.dbconn.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                modFunctions.WriteLog("Error InterfazCOT " + ex.Message);
                modFunctions.WriteLogTxtMail("Error InterfazCOT " + ex.Message + " - " + ex.StackTrace);
            }
        }

        public static bool ConnectSAP()
        {

            // Returns true when SAP is reachable, reusing an open connection. Every failure is
            // logged and returned as false instead of being thrown.
            try
            {


                // if connection is already established do not logon again
                if (SapConection != null && SapConection.IsOpen)
                {
                    Console.WriteLine("Skipping logon... Already connected!");                    
                    return true;
                }

                // Logon data comes from the active params row. A sapclient or sapsystemnumber
                // value that does not fit in a 16-bit integer throws, and the method returns
                // false.
                var dest = new SAP.Connector.Destination
                    {
                        AppServerHost = Convert.ToString(modGlobal.recset.Fields["saphostname"].Value),
                        Client = Convert.ToInt16(modGlobal.recset.Fields["sapclient"].Value),
                        SystemNumber = Convert.ToInt16(modGlobal.recset.Fields["sapsystemnumber"].Value),
                        Username = Convert.ToString(modGlobal.recset.Fields["sapuser"].Value),
                        Language = Convert.ToString(modGlobal.recset.Fields["saplanguage"].Value),
                        Password = Convert.ToString(modGlobal.recset.Fields["sappass"].Value)
                    };

                SapConection = new SAPConnection(dest);

                // The proxy is given the new connection before it is opened, so the check below
                // and the later RFC call both use this connection.
                SapProxy.Connection = SapConection;

                // open SAP connection
                SapConection.Open();

                // check if connection opened or not
                if (SapProxy.Connection.IsOpen)
                {
                    return true;
                }
                else
                {
                    modFunctions.WriteLog("Failed to connected to SAP!");
                    Console.WriteLine("Failed to connected to SAP!");
                    modFunctions.WriteLogTxtMail("Failed to connected to SAP!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                modFunctions.WriteLog("Failed to connected to SAP!: " + ex.ToString());
                Console.WriteLine(ex.ToString());
                modFunctions.WriteLogTxtMail("Failed to connected to SAP!: " + ex.ToString() + " - " + ex.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Rewrites the tariff code in field 1 of a pipe-separated "03" line to a code that exists
        /// in partidas_arancelarias, when it can find one. Empty lines, lines with six or fewer
        /// fields and lines of other types are returned unchanged. If an exception occurs, the
        /// original line is returned.
        /// </summary>
        public static string AnalizarPartida(string p_linea)
        {
            Recordset recPartida = new ADODB.Recordset();
            string resultado = "";

            try
            {
                resultado = p_linea;

                if (resultado == "")
                {
                    return resultado;
                }

                string[] currLinea = resultado.Split('|');

                if (currLinea.Length > 6)
                {
                    if (currLinea[0] == "03")
                    {
                        string partida = currLinea[1].Trim();
                        // Codes shorter than four characters after trimming skip the lookup and
                        // keep their original, untrimmed text.
                        if (partida.Length < 4)
                        {
                            partida = currLinea[1];
                        }
                        else
                        {
                            // The lookup is tried at most three times. First the trimmed code
                            // itself, then its first four characters plus "99", then its first
                            // four plus "90". For example, if "84713012" is missing and "847199"
                            // exists, the field becomes "847199". Quotes are doubled so the value
                            // can sit inside a SQL literal.
                            recPartida.Open("SELECT partida_arancelaria FROM partidas_arancelarias " +
                                            " WHERE rtrim(ltrim(partida_arancelaria)) = '" + partida.Replace("'", "''") + "'", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                            bool flagPartida = true;
                            if (recPartida.EOF)
                            {
                                flagPartida = false;
                                // Substring(0, 4) is within range here because codes shorter than
                                // four characters took the other branch.
                                partida = partida.Substring(0, 4) + "99";
                            }

                            recPartida.Close();

                            if (!flagPartida)
                            {
                                recPartida.Open("SELECT partida_arancelaria FROM partidas_arancelarias " +
                                                " WHERE rtrim(ltrim(partida_arancelaria)) = '" + partida.Replace("'", "''") + "'", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                                flagPartida = true;
                                if (recPartida.EOF)
                                {
                                    flagPartida = false;
                                    partida = partida.Substring(0, 4) + "90";
                                }
                                recPartida.Close();
                            }
                            if (!flagPartida)
                            {
                                recPartida.Open("SELECT partida_arancelaria FROM partidas_arancelarias " +
                                                " WHERE rtrim(ltrim(partida_arancelaria)) = '" + partida.Replace("'", "''") + "'", modGlobal.dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);
                                if (recPartida.EOF)
                                {
                                    // If none of the three candidates exists, the original field
                                    // text is put back unchanged. A match on the first try keeps
                                    // the trimmed form instead.
                                    partida = currLinea[1];
                                }
                                recPartida.Close();
                            }
                        }

                        // Joins the fields again with "|" and puts partida in place of field 1.
                        // Empty fields are kept, so the field count does not change.
                        resultado = "";
                        for (int i = 0; i < currLinea.Length; i++)
                        {
                            if (i == 0)
                            {
                                resultado = currLinea[i];
                            }
                            else
                            {
                                if (i == 1)
                                {
                                    resultado = resultado + "|" + partida;
                                }
                                else
                                {
                                    resultado = resultado + "|" + currLinea[i];
                                }
                            }
                        }
                    }
                }
                return resultado;
            }
            catch (Exception ex)
            {
                modFunctions.WriteLog("Failed to AnalizarPartida: " + ex.ToString());
                Console.WriteLine(ex.ToString());
                modFunctions.WriteLogTxtMail("Failed to AnalizarPartida: " + ex.ToString() + " - " + ex.StackTrace);

                return p_linea;
            }
        }

        /// <summary>
        /// Builds a table with a single LINEA column, one row per line of Archivos\\TB1.txt. This
        /// is the same shape procesarCOT reads from the RFC result.
        /// </summary>
        private static DataTable GetTableTest()
        {
            DataTable t = new DataTable();
            t.Columns.Add("LINEA", typeof(string));


            string[] lines = System.IO.File.ReadAllLines(modGlobal.recset.Fields["path"].Value?.ToString() + "Archivos\\TB1.txt");

            for (int i = 0; i <= lines.GetUpperBound(0); i++)
            {
                t.Rows.Add(new object[] { lines[i] });
            }
            return t;
        }
    }
}
