// Stand-in for Amazon S3: a small S3-compatible server on 127.0.0.1 for the calls EvdaRex's
// AmazonUtils makes through AWSSDK.S3 with path-style addresses (ListObjectsV2, GetObject,
// PutObject, DeleteObject). Objects are stored for real as files: bucket "b" is the folder
// <root>/b, and key "IN/a.pdf" the file <root>/b/IN/a.pdf (a key ending in "/" is a folder).
// Request signatures are not checked.
//   mono S3Server.exe <root folder> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace S3Server
{
    public class S3Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;

        public string Url { get; private set; }

        public S3Server(string root, int port)
        {
            this.root = Path.GetFullPath(root);
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public static void Main(string[] args)
        {
            using (S3Server server = new S3Server(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("S3 stand-in at " + server.Url + " storing in " + server.root);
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
            try
            {
                Handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Error(context.Response, 500, "InternalError", ex.Message);
            }
            context.Response.Close();
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            int slash = path.IndexOf('/');
            string bucket = slash < 0 ? path : path.Substring(0, slash);
            string key = slash < 0 ? string.Empty : path.Substring(slash + 1);
            string bucketFolder = Path.Combine(root, bucket);
            if (bucket.Length == 0 || bucket.Contains("..") || !Directory.Exists(bucketFolder))
            {
                Error(response, 404, "NoSuchBucket", "The specified bucket does not exist.");
                return;
            }
            if (key.Length == 0)
            {
                // Any other method on a bare bucket gets 405 here, unlike S3, where PUT creates
                // the bucket, HEAD checks it and DELETE removes it.
                if (request.HttpMethod == "GET")
                    List(request, response, bucket, bucketFolder);
                else
                    Error(response, 405, "MethodNotAllowed", request.HttpMethod);
                return;
            }
            // GetFullPath folds dot segments, so the key a/../b names the same file as b, where S3
            // keeps every key as a literal name.
            string file = Path.GetFullPath(Path.Combine(bucketFolder, key.Replace('/', Path.DirectorySeparatorChar)));
            if (!file.StartsWith(bucketFolder + Path.DirectorySeparatorChar))
            {
                Error(response, 400, "InvalidArgument", key);
                return;
            }
            // A key ending in "/" becomes a folder and its PUT body is not stored, unlike S3,
            // which stores those bytes under that key.
            bool isFolder = key.EndsWith("/");
            switch (request.HttpMethod)
            {
                case "PUT":
                    byte[] body = ReadBody(request);
                    if (isFolder)
                        Directory.CreateDirectory(file);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllBytes(file + ".part", body);
                        if (File.Exists(file))
                            File.Delete(file);
                        File.Move(file + ".part", file);
                    }
                    response.AddHeader("ETag", ETag(body));
                    break;
                case "GET":
                case "HEAD":
                    if (isFolder ? !Directory.Exists(file) : !File.Exists(file))
                    {
                        Error(response, 404, "NoSuchKey", "The specified key does not exist.");
                        return;
                    }
                    byte[] content = isFolder ? new byte[0] : File.ReadAllBytes(file);
                    response.AddHeader("ETag", ETag(content));
                    response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(file).ToString("R"));
                    // No content type or metadata is kept from the PUT, and Range headers are not
                    // honoured, so a GET always returns the whole file as
                    // application/octet-stream, unlike S3.
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = content.Length;
                    if (request.HttpMethod == "GET")
                        response.OutputStream.Write(content, 0, content.Length);
                    break;
                case "DELETE":
                    // A folder key whose folder still holds entries stays in place, yet 204 is
                    // still returned, while S3 deletes that key on its own.
                    if (isFolder && Directory.Exists(file) && !Directory.EnumerateFileSystemEntries(file).Any())
                        Directory.Delete(file);
                    else if (!isFolder && File.Exists(file))
                        File.Delete(file);
                    response.StatusCode = 204;
                    break;
                default:
                    Error(response, 405, "MethodNotAllowed", request.HttpMethod);
                    break;
            }
        }

        /// <summary>
        /// ListObjectsV2: the keys under prefix in key order, those past the delimiter folded into
        /// common prefixes, max-keys at a time, continuing after the continuation token.
        /// </summary>
        private void List(HttpListenerRequest request, HttpListenerResponse response, string bucket, string bucketFolder)
        {
            string prefix = request.QueryString["prefix"] ?? string.Empty;
            string delimiter = request.QueryString["delimiter"] ?? string.Empty;
            string after = request.QueryString["continuation-token"] ?? request.QueryString["start-after"] ?? string.Empty;
            int maxKeys = int.Parse(request.QueryString["max-keys"] ?? "1000");
            bool urlEncoded = request.QueryString["encoding-type"] == "url";

            SortedDictionary<string, string> entries = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string entry in Directory.EnumerateFileSystemEntries(bucketFolder, "*", SearchOption.AllDirectories))
            {
                string key = entry.Substring(bucketFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                if (Directory.Exists(entry))
                    key += "/";
                else if (key.EndsWith(".part"))
                    continue;
                if (!key.StartsWith(prefix, StringComparison.Ordinal))
                    continue;
                int cut = delimiter.Length > 0 ? key.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal) : -1;
                // A key whose first delimiter after the prefix is its last character is kept whole
                // rather than folded: with an empty prefix and "/", folder IN/ sets entry IN/ to
                // its path, and files under it set that slot to null, so the last one enumerated
                // decides; S3 would give the common prefix IN/.
                if (cut >= 0 && cut + delimiter.Length < key.Length)
                    entries[key.Substring(0, cut + delimiter.Length)] = null;
                else
                    entries[key] = entry;
            }

            List<KeyValuePair<string, string>> page = entries.Where(e => string.CompareOrdinal(e.Key, after) > 0).ToList();
            bool truncated = page.Count > maxKeys;
            page = page.Take(maxKeys).ToList();

            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">");
            xml.AppendFormat("<Name>{0}</Name><Prefix>{1}</Prefix><KeyCount>{2}</KeyCount><MaxKeys>{3}</MaxKeys><IsTruncated>{4}</IsTruncated>",
                Text(bucket, false), Text(prefix, urlEncoded), page.Count, maxKeys, truncated ? "true" : "false");
            if (delimiter.Length > 0)
                xml.AppendFormat("<Delimiter>{0}</Delimiter>", Text(delimiter, urlEncoded));
            if (urlEncoded)
                xml.Append("<EncodingType>url</EncodingType>");
            if (truncated)
                xml.AppendFormat("<NextContinuationToken>{0}</NextContinuationToken>", Text(page[page.Count - 1].Key, false));
            foreach (KeyValuePair<string, string> e in page)
            {
                if (e.Value == null)
                {
                    xml.AppendFormat("<CommonPrefixes><Prefix>{0}</Prefix></CommonPrefixes>", Text(e.Key, urlEncoded));
                    continue;
                }
                bool isFolder = e.Key.EndsWith("/");
                byte[] content = isFolder ? new byte[0] : File.ReadAllBytes(e.Value);
                xml.AppendFormat("<Contents><Key>{0}</Key><LastModified>{1}</LastModified><ETag>{2}</ETag><Size>{3}</Size><StorageClass>STANDARD</StorageClass></Contents>",
                    Text(e.Key, urlEncoded), File.GetLastWriteTimeUtc(e.Value).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), SecurityElement.Escape(ETag(content)), content.Length);
            }
            xml.Append("</ListBucketResult>");
            Write(response, 200, xml.ToString());
        }

        /// <summary>
        /// The object's bytes. AWSSDK sends uploads in the aws-chunked encoding
        /// ("size;chunk-signature=...\r\ndata\r\n" ... "0...", then any trailer lines).
        /// </summary>
        private static byte[] ReadBody(HttpListenerRequest request)
        {
            MemoryStream raw = new MemoryStream();
            request.InputStream.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            string sha = request.Headers["x-amz-content-sha256"] ?? string.Empty;
            string encoding = request.Headers["Content-Encoding"] ?? string.Empty;
            if (!sha.StartsWith("STREAMING-") && !encoding.Contains("aws-chunked"))
                return bytes;
            MemoryStream decoded = new MemoryStream();
            int position = 0;
            while (true)
            {
                int lineEnd = IndexOfCrLf(bytes, position);
                string header = Encoding.ASCII.GetString(bytes, position, lineEnd - position);
                int size = Convert.ToInt32(header.Split(';')[0].Trim(), 16);
                position = lineEnd + 2;
                if (size == 0)
                    return decoded.ToArray();
                decoded.Write(bytes, position, size);
                position += size + 2;
            }
        }

        private static int IndexOfCrLf(byte[] bytes, int start)
        {
            for (int i = start; i < bytes.Length - 1; i++)
                if (bytes[i] == '\r' && bytes[i + 1] == '\n')
                    return i;
            throw new InvalidDataException("Broken aws-chunked body");
        }

        private static string ETag(byte[] content)
        {
            using (MD5 md5 = MD5.Create())
                return "\"" + BitConverter.ToString(md5.ComputeHash(content)).Replace("-", string.Empty).ToLowerInvariant() + "\"";
        }

        private static string Text(string value, bool urlEncoded)
        {
            return SecurityElement.Escape(urlEncoded ? Uri.EscapeDataString(value).Replace("%2F", "/") : value);
        }

        private static void Error(HttpListenerResponse response, int status, string code, string message)
        {
            // The error carries only Code and Message, without the RequestId and Resource elements
            // S3 also sends.
            Write(response, status, string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>{0}</Code><Message>{1}</Message></Error>", code, SecurityElement.Escape(message)));
        }

        private static void Write(HttpListenerResponse response, int status, string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            response.StatusCode = status;
            response.ContentType = "application/xml";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
