// Stand-in for the invoice web service that EvdaRex's Shimara class calls, on 127.0.0.1:
//   GET /list/<name>      answers with the invoice list <folder>/<name>.json, as it was given
//                         ({"invoiceArrayCount":..,"invoiceArray":[{"invoiceId","imageLink",
//                         "returnPdfToLink","status"}]}, the links pointing at the S3 stand-in);
//   GET /update?<query>   records the update (Shimara adds &invoiceId=..&status=..&error=..) as
//                         one line, the query as received, in <folder>/updates.log.
// So AmazonFileListWebServiceUrl is http://127.0.0.1:<port>/list/<name> and
// AmazonUpdateWebServiceUrl http://127.0.0.1:<port>/update?list=<name>.
//   mono InvoiceService.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Text;

namespace InvoiceService
{
    public class InvoiceService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly object updateLock = new object();

        public string Url { get; private set; }

        public InvoiceService(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            using (InvoiceService service = new InvoiceService(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Invoice service stand-in at " + service.Url + " serving " + service.folder);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (ObjectDisposedException) { return; }
            catch (HttpListenerException) { return; }
            HttpListenerResponse response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            string answer = "OK";
            if (path.StartsWith("/list/"))
            {
                string list = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(6))) + ".json");
                if (File.Exists(list))
                {
                    answer = File.ReadAllText(list);
                    response.ContentType = "application/json";
                }
                else
                {
                    response.StatusCode = 404;
                    answer = "No such list";
                }
            }
            else if (path == "/update")
            {
                lock (updateLock)
                    File.AppendAllText(Path.Combine(folder, "updates.log"), context.Request.Url.Query.TrimStart('?') + "\n");
            }
            else
            {
                response.StatusCode = 404;
                answer = "Not found";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
