/*
 * Sends a text file and form fields to a web endpoint as one multipart/form-data POST. Postear
 * builds the whole body and its matching Content-Type header as strings. SendFilePost then sends
 * that body over TLS 1.2 with a client certificate loaded from arba.cer beside the executable,
 * using a proxy if one is configured. It returns true with the response text, or logs the error
 * and returns false.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace InterfazCOT
{
    class modSendFilePost
    {
        /// <summary>
        /// Each postVar row is one field: column 0 is the name and column 1 is the value. On
        /// success, result gets the response body. After a WebException, result is left unchanged.
        /// After any other exception, it is set to "".
        /// </summary>
        public static bool SendFilePost(modGlobal.ty_parm_web param_web, string[,] postVar, string pathFile, ref string result)
        {
            byte[] bytes = null;

            //variables locales
            string p_postdata = string.Empty;
            string p_header = string.Empty;

            try
            {

                Postear(ref p_postdata, ref p_header, pathFile, postVar);

                // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                // applies to any later request the process makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                WebRequest postRequest = WebRequest.Create(param_web.Url);
                postRequest.Method = "POST";

                // A proxy is used only when proxyUrl is non-empty. Explicit credentials replace
                // the default credentials only when proxyUser is non-empty.
                if (param_web.proxyUrl != string.Empty)
                {
                    WebProxy proxy = new WebProxy(param_web.proxyUrl);
                    proxy.UseDefaultCredentials = true;
                    if (param_web.proxyUser != string.Empty)
                    {
                        proxy.Credentials = new NetworkCredential(param_web.proxyUser, param_web.proxyPass);
                    }
                    postRequest.Proxy = proxy;
                }

                // If the certificate file is missing or unreadable, the constructor throws, and
                // the general catch returns false.
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "\\arba.cer");
                ((HttpWebRequest)postRequest).ClientCertificates.Add(cert);

                postRequest.Headers.Add("Pragma", "no-cache");
                postRequest.ContentType = p_header;
                ((HttpWebRequest)postRequest).KeepAlive = true;

                // ContentLength must be the UTF-8 byte count rather than the string length, so
                // non-ASCII text in the file is counted correctly.
                bytes = new System.Text.UTF8Encoding().GetBytes(p_postdata);

                postRequest.ContentLength = bytes.Length;
                Stream requestStream = postRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();


                // For HTTP error statuses GetResponse throws a WebException, which the first catch
                // handles.
                WebResponse webResponse = postRequest.GetResponse();

                Stream postresponseStream = webResponse.GetResponseStream();

                //Read the response
                Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader readStream = new StreamReader(postresponseStream, encoding);
                result = readStream.ReadToEnd();


                webResponse.Close();
                postRequest = null;

            
                return true;

            }
            catch (WebException webEx)
            {
                Console.WriteLine(webEx.Status.ToString() + webEx.Message);

                modFunctions.WriteLog("Error SendFilePost " + pathFile + ". " + webEx.Status.ToString() + " " + webEx.Message);
                modFunctions.WriteLogTxtMail("Error SendFilePost " + pathFile + ". " + webEx.Status.ToString() + " " + webEx.Message + " - " + webEx.StackTrace);
            
                // The error body is logged only when the server sent a response. A ContentLength
                // of -1 (unknown) is still read, and only 0 is skipped.
                if (webEx.Response != null)
                {
                    if (webEx.Response.ContentLength != 0)
                    {
                        using (Stream postresponseStream = webEx.Response.GetResponseStream())
                        {
                            using (StreamReader Reader = new StreamReader(postresponseStream))
                            {
                                string responseText = Reader.ReadToEnd();
                                Console.WriteLine(responseText);
                                modFunctions.WriteLog("Error SendFilePost " + pathFile + ". " + responseText);
                            }
                        }
                    }
                }

                return false;


            }
            catch (Exception ex)
            {
                result = "";
                Console.WriteLine(ex.Message);

                modFunctions.WriteLog("Error SendFilePost " + pathFile + ". " + ex.Message);
                modFunctions.WriteLogTxtMail("Error SendFilePost " + pathFile + ". " + ex.Message + " - " + ex.StackTrace);

                return false;
            }
        }


        /// <summary>
        /// Builds the parts in this order: each postVar row, then the file part, then a "submit"
        /// field with value "Enviar", then the closing delimiter.
        /// </summary>
        public static void Postear(ref string p_postdata, ref string p_header, string pathFile, string[,] postVar)
        {
            //Post with file.

            string ln;
            string fields;
            string boundary;

            // The boundary is a dash prefix followed by the current tick count in hex, so a tick
            // count of 255 would give the prefix followed by "ff".
            boundary = "----------------------------" + System.DateTime.Now.Ticks.ToString("x");


            fields = "";
            
            // GetUpperBound(0) is the last row index, so every row is written. An array with no
            // rows gives -1, and no fields are written.
            for(int i = 0; i <= postVar.GetUpperBound(0);i++)
            {
                //Write post fields.
                fields += "--" + boundary + "\r\n";
                fields += "Content-Disposition: form-data; name=\"" + postVar[i, 0] + "\"\r\n";
                fields += "\r\n" + postVar[i, 1];
                fields += "\r\n";
            }
            

            //file
            fields += "--" + boundary + "\r\n";
            // The filename sent is the full pathFile exactly as passed, not only the file name.
            fields += "Content-Disposition: form-data; name=\"file\"; filename=\"" + pathFile + "\"\r\n";

            fields += "Content-Type: text/plain\r\n";

            // The whole file is loaded into memory. If the file is missing, this throws, and
            // SendFilePost catches it and returns false.
            ln = File.ReadAllText(pathFile);
            fields += "\r\n" + ln + "\r\n";
           
            fields += "--" + boundary + "\r\n";
            fields += "Content-Disposition: form-data; name=\"submit\"\r\n";
            fields += "\r\nEnviar";


            fields += "\r\n--" + boundary + "--\r\n";

            // The header carries the same boundary the body uses, so the server can split the
            // parts.
            p_header = "multipart/form-data; boundary=" + boundary;
            p_postdata = fields;

        }

    }
}
