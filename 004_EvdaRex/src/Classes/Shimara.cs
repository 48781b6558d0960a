/*
 * Exchanges invoice data with an HTTP web service. LoadInvoices picks one of two list URLs from
 * Settings, sends a GET request and maps the JSON reply onto the nested Invoices and Invoice
 * types. On any failure it shows the error and returns null, so callers must check for null before
 * using the result. UpdateInvoice reports an invoice's status and error text as query parameters
 * on a GET request. It discards the response and silently ignores any exception.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;
using EvdaRex.Forms;
using System.Windows.Forms;
using EvdaRex.Classes;
using System.Diagnostics;

namespace EvdaRex.Classes
{
    public class Shimara
    {
        /// <summary>
        /// isSecondSignature selects the second-signature list URL; otherwise the ordinary list URL
        /// is used.
        /// </summary>
        public Shimara.Invoices LoadInvoices(bool isSecondSignature)
        {
            Invoices invoices = new Invoices();

            try
            {
                Settings settings = Settings.LoadSettings();

                string fileListJson = string.Empty;

                if (isSecondSignature)
                    fileListJson = HttpWebUtils.GetHttpGetRequest(settings.AmazonFileListWebServiceUrl2ndSignature);
                else
                    fileListJson = HttpWebUtils.GetHttpGetRequest(settings.AmazonFileListWebServiceUrl);


                JObject fileList = JObject.Parse(fileListJson);

                // Json.NET fills properties whose names match the JSON keys. Keys that are missing
                // leave their defaults, such as a null invoiceArray and a zero count.
                invoices = (Invoices)fileList.ToObject(typeof(Invoices));
            }
            catch (Exception ex)
            {
                // The error is shown as an information box, and the method returns null rather
                // than an empty Invoices object.
                FormUtils.ShowMessageBox(ex.Message, "", MessageBoxIcon.Information, true);
                return null;
            }

            return invoices;
        }

        /// <summary>
        /// Parameters are appended with '&amp;', so web_service must already carry a query string.
        /// A null invoiceId or err makes EscapeDataString throw, and the empty catch then drops the
        /// request without notice.
        /// </summary>
        public void UpdateInvoice(string web_service, string invoiceId, int status, string err)
        {
            try
            {
                Settings settings = Settings.LoadSettings();

                // The values are escaped, so an error text holding '&', '#' or a space stays one
                // parameter.
                string url = string.Format(web_service + "&invoiceId={0}&status={1}&error={2}", Uri.EscapeDataString(invoiceId), status, Uri.EscapeDataString(err));

                // Debug.Print is conditional on DEBUG, so release builds print nothing here.
                Debug.Print(url);

                // Only the request is sent; the returned body is ignored.
                HttpWebUtils.GetHttpGetRequest(url);
            }
            catch
            {

            }
        }

        // Shimara class
        public class Invoice
        {
            private string _invoiceId;

            public string invoiceId
            {
                get { return _invoiceId; }
                set { _invoiceId = value; }
            }

            private string _imageLink;

            public string imageLink
            {
                get { return _imageLink; }
                set { _imageLink = value; }
            }

            private string _returnPdfToLink;

            public string returnPdfToLink
            {
                get { return _returnPdfToLink; }
                set { _returnPdfToLink = value; }
            }

            private string _status;

            public string status
            {
                get { return _status; }
                set { _status = value; }
            }
        }

        // Shimara class
        public class Invoices
        {
            /// <summary>
            /// Stored as the service sends it; nothing here compares it with invoiceArray.Count.
            /// </summary>
            private int _invoiceArrayCount;

            public int invoiceArrayCount
            {
                get { return _invoiceArrayCount; }
                set { _invoiceArrayCount = value; }
            }

            private List<Invoice> _invoiceArray;

            public List<Invoice> invoiceArray
            {
                get { return _invoiceArray; }
                set { _invoiceArray = value; }
            }

            private string _result;

            public string result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }
}
