using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Small HTTP helpers that never throw to the caller.
    /// </summary>
    public class HttpWebUtils
    {
        /// Function will return the page content for the passed URL (with a GET request)
        public static string GetHttpGetRequest(string url)
        {
            // Declare local variables;
            WebRequest objWebRequest;
            WebResponse objWebResponse;
            Stream objWebStream;
            StreamReader objStreamReader;
            // Stays empty if any step fails, so callers cannot tell an empty page from an error.
            string strResultText = string.Empty;

            try
            {
                // Create HTTP web request
                objWebRequest = WebRequest.Create(url);

                // Get HTTP web response
                objWebResponse = objWebRequest.GetResponse();
                
                // Get a stream of the response content
                objWebStream = objWebResponse.GetResponseStream();
                
                // Create a stream reader object
                objStreamReader = new StreamReader(objWebStream);
                
                // Get the HTTP response stream as a string
                strResultText = objStreamReader.ReadToEnd();
                
                // Close the HTTP web response and stream reader
                objStreamReader.Close();
                // Reached only on success; an exception skips both Close calls.
                objWebResponse.Close();
            }
            catch(Exception ex)
            {
            }

            // Return the response text
            return strResultText;
        }

        /// Function will take a fully qualified URL and return only the file name
        public static string GetFileNameFromUrl(string URL)
        {
            // Returns everything after the last slash, for example "a/b/c.pdf" gives "c.pdf". With
            // no slash, LastIndexOf returns -1 and the whole string is returned. A null URL gives
            // an empty result.
            try
            {
                // Get the file name and extension
                string fileName = URL.Substring(URL.LastIndexOf("/") + 1,
                                              (URL.Length - URL.LastIndexOf("/") - 1));            

                // pass back the file name
                return fileName;
            }
            catch (Exception ex)
            {

                return string.Empty;
            }            
        }

    }
}
