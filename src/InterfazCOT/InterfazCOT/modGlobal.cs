/*
 * Holds the settings and database handles that the rest of the interface shares, and loads them
 * from the database. LoadParameters builds the connection string and opens the shared connection.
 * It leaves the shared recordset on the active row of the params table, and other modules later
 * read the SAP logon, file path and web credentials from that row, so it must succeed before them.
 * GetParamRfc and GetParamWeb instead open a private connection with the stored connection string.
 * They copy one row into a caller-supplied struct and report failure through a flag or a log entry
 * instead of throwing.
 */
using System;
using ADODB;

using System.Configuration;


namespace InterfazCOT
{
    public class modGlobal
    {
        /// <summary>
        /// LoadParameters opens this connection and leaves it open. procesarCOT and AnalizarPartida
        /// run their queries on it, and procesarCOT closes it at the end of a successful run.
        /// </summary>
        public static ADODB.Connection dbconn = new ADODB.Connection();
        /// <summary>
        /// Built once by LoadParameters. GetParamRfc, GetParamWeb and ModSapResult.SetResults open
        /// their own connections with it, so they return errors if they are called before it is
        /// set.
        /// </summary>
        public static string conectionString = string.Empty;

        /// <summary>
        /// Set by procesarCOT to the name of the file it generated for the current run.
        /// </summary>
        public static string g_archivo = string.Empty;

        public static int f_clr_pro = 0;
        public static string f_proces = string.Empty;
        public static bool flag_error = false;

        /// <summary>
        /// After LoadParameters this stays positioned on the first row of params with estado 'A'.
        /// Fields such as path, saphostname, sapuser and rentas_user are read from it directly
        /// throughout the program.
        /// </summary>
        public static ADODB.Recordset recset = new ADODB.Recordset();

        /// <summary>
        /// Web endpoint and proxy settings that LoadParameters fills in; procesarCOT passes them to
        /// modSendFilePost.SendFilePost.
        /// </summary>
        public static ty_parm_web param_web = new ty_parm_web(null);

        /// <summary>
        /// Result of one remito as reported by the web service, and the set of columns inserted
        /// into the resultados table. The constructor ignores its argument; calling it with null
        /// gives every field an empty string instead of null.
        /// </summary>
        public struct ty_res
        {
            public string ncomprobante;
            public string archivo;
            public string cintegridad;
            public string remito;
            public string procesado;
            public string error_n;
            public string error_d;

            // default initializer
            public ty_res(object _object_)
            {
                ncomprobante = string.Empty;
                archivo = string.Empty;
                cintegridad = string.Empty;
                remito = string.Empty;                
                procesado = string.Empty;
                error_n = string.Empty;
                error_d = string.Empty;
            }
        };

        /// <summary>
        /// Switches read from the params_RFC table. procesarCOT treats each field as on only when
        /// it equals "X".
        /// </summary>
        public struct ty_parm_rfc
        {
            public string fecha;
            public string v_vkorg;
            public string p_vkorg;
            public string w_vkorg;
            public string i_vbeln;
            public string e_vbeln;
            public string rplf;
            public string rvlf;
            public string no_repetir;

            // default initializer
            public ty_parm_rfc(object _object_)
            {
                fecha = string.Empty;
                v_vkorg = string.Empty;
                p_vkorg = string.Empty;
                w_vkorg = string.Empty;
                i_vbeln = string.Empty;
                e_vbeln = string.Empty;             
                rplf = string.Empty;
                rvlf = string.Empty;
                no_repetir = string.Empty;
            }
        };

        /// <summary>
        /// Proxy and target URL for posting the generated file, taken from the proxyname,
        /// proxyuser, proxypass and link columns.
        /// </summary>
        public struct ty_parm_web
        {
            public string proxyUrl;
            public string proxyUser;
            public string proxyPass;
            public string Url;

            // default initializer
            public ty_parm_web(object _object_)
            {
                proxyUrl = string.Empty;
                proxyUser = string.Empty;
                proxyPass = string.Empty;
                Url = string.Empty;
            }
        };
        /// <summary>
        /// Copies the first params_RFC row into parametros over a private connection. p_flag is set
        /// to false only when an exception occurs.
        /// </summary>
        public static void GetParamRfc(ref modGlobal.ty_parm_rfc parametros, ref bool p_flag)
        {
            ADODB.Recordset recset = new ADODB.Recordset();
            ADODB.Connection dbconn = new ADODB.Connection();

            try
            {
                // Set before any work so that a caller that starts with false still sees true on
                // success.
                p_flag = true;
                dbconn.ConnectionString = conectionString;
                dbconn.Open();

                recset.Open("SELECT * FROM params_RFC", dbconn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // An empty table is not an error: parametros keeps whatever values it had, and
                // p_flag stays true.
                if (!recset.EOF)
                {
                    parametros.fecha = System.Convert.ToString(modFunctions.NotNull(recset.Fields["fecha"].Value));
                    parametros.v_vkorg = System.Convert.ToString(modFunctions.NotNull(recset.Fields["v_vkorg"].Value));
                    parametros.p_vkorg = System.Convert.ToString(modFunctions.NotNull(recset.Fields["p_vkorg"].Value));
                    parametros.w_vkorg = System.Convert.ToString(modFunctions.NotNull(recset.Fields["w_vkorg"].Value));
                    parametros.i_vbeln = System.Convert.ToString(modFunctions.NotNull(recset.Fields["i_vbeln"].Value));
                    parametros.e_vbeln = System.Convert.ToString(modFunctions.NotNull(recset.Fields["e_vbeln"].Value));
                    parametros.rplf = System.Convert.ToString(modFunctions.NotNull(recset.Fields["rplf"].Value));
                    parametros.rvlf = System.Convert.ToString(modFunctions.NotNull(recset.Fields["rvlf"].Value));
                    parametros.no_repetir = System.Convert.ToString(modFunctions.NotNull(recset.Fields["no_repetir"].Value));
                }

                dbconn.Close();

            }
            catch (Exception ex)
            {
                // The caller checks this flag and stops the run, so the exception goes no further
                // than the logs.
                p_flag = false;
                modFunctions.WriteLogTxtMail("Error GetParamRfc " + ex.Message + " - " + ex.StackTrace);
                modFunctions.WriteLog("Error GetParamRfc: " + ex.Message);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the connection string from appSettings and opens the shared connection and
        /// recordset. It returns false, after logging, on any exception.
        /// </summary>
        public static bool LoadParameters()
        {
            try
            {                
                // The stored DbPassword setting is passed through EncDec.Decrypt before it is put
                // into the string.
                conectionString = "Data Source=" + ConfigurationSettings.AppSettings["DbServer"] +
                                  ";Provider=MSOLEDBSQL" +
                                  ";Initial Catalog=" + ConfigurationSettings.AppSettings["DbName"] +
                                  ";User Id=" + ConfigurationSettings.AppSettings["DbUserName"] +
                                  ";Password=" + EncDec.Decrypt(ConfigurationSettings.AppSettings["DbPassword"]) + ";";

                // This connection and the shared recordset are left open on purpose, so later code
                // can keep reading the params row from them.
                dbconn.ConnectionString = conectionString;
                dbconn.Open();

                recset.Open("SELECT * FROM params WHERE estado='A' ", dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);

                // Ends with the cursor on the first matching row. If no row has estado 'A', these
                // moves raise an error and the method returns false.
                recset.MoveLast();
                recset.MoveFirst();
    
                param_web.proxyUrl = Convert.ToString(recset.Fields["proxyname"].Value);
                param_web.proxyUser = Convert.ToString(recset.Fields["proxyuser"].Value);
                param_web.proxyPass = Convert.ToString(recset.Fields["proxypass"].Value);
                param_web.Url = Convert.ToString(recset.Fields["link"].Value);

                return true;
            }
            catch(Exception ex) 
            {
                Console.WriteLine(ex.Message);
                modFunctions.WriteLogTxtMail("Error LoadParameters " + ex.Message + " - " + ex.StackTrace);
                return false;
            }                     
        }

        /// <summary>
        /// Fills the caller's ty_parm_web from the active params row using a connection of its own.
        /// Errors are only logged, and the caller cannot tell that one happened.
        /// </summary>
        public static void GetParamWeb(ref modGlobal.ty_parm_web param_web)
        {
            ADODB.Recordset recset = new ADODB.Recordset();
            ADODB.Connection dbconn = new ADODB.Connection();

            try
            {
                dbconn.ConnectionString = conectionString;
                dbconn.Open();

                recset.Open("SELECT * FROM params WHERE estado='A' ", dbconn, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic, -1);

                recset.MoveLast();
                recset.MoveFirst();

                param_web.proxyUrl = Convert.ToString(modGlobal.recset.Fields["proxyname"].Value);
                param_web.proxyUser = Convert.ToString(modGlobal.recset.Fields["proxyuser"].Value);
                param_web.proxyPass = Convert.ToString(modGlobal.recset.Fields["proxypass"].Value);
                param_web.Url = Convert.ToString(modGlobal.recset.Fields["link"].Value);
                recset.Close();
                dbconn.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                modFunctions.WriteLogTxtMail("Error GetParamWeb " + ex.Message + " - " + ex.StackTrace);
                modFunctions.WriteLog("Error GetParamWeb " + ex.Message);
            }
        }
    }
}
