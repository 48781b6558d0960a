// Stand-in for the SMTP server EvdaRex sends signed files through (System.Net.Mail with
// EnableSsl, so STARTTLS is required before AUTH and MAIL). It listens on 127.0.0.1 and stores
// each message it receives as <mail folder>/<n>.eml, with Return-Path and one Delivered-To line
// per envelope recipient in front, as a mail server delivers it. The TLS certificate comes from a
// .pfx file (make-cert.sh makes one, with a test CA that Mono is told to trust). When a user and
// password are given, AUTH must match them.
//   mono SmtpServer.exe <mail folder> <port> <server.pfx> [<user> <password>]
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SmtpServer
{
    public class SmtpServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string mailFolder;
        private readonly X509Certificate2 certificate;
        private readonly string user;
        private readonly string password;
        private int count;

        public int Port { get; private set; }

        public SmtpServer(string mailFolder, int port, string pfxPath, string user, string password)
        {
            this.mailFolder = mailFolder;
            this.user = user;
            this.password = password;
            Directory.CreateDirectory(mailFolder);
            count = Directory.GetFiles(mailFolder, "*.eml").Length;
            certificate = new X509Certificate2(pfxPath, string.Empty, X509KeyStorageFlags.Exportable);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (SmtpServer server = new SmtpServer(args[0], int.Parse(args[1]), args[2], args.Length > 4 ? args[3] : null, args.Length > 4 ? args[4] : null))
            {
                Console.WriteLine("SMTP stand-in at 127.0.0.1:" + server.Port + " storing in " + Path.GetFullPath(args[0]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Session(client.GetStream());
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("SMTP session ended: " + ex.Message);
                }
            }
        }

        private void Session(Stream stream)
        {
            bool secure = false, authenticated = user == null;
            string from = null;
            StringBuilder recipients = new StringBuilder();
            Send(stream, "220 127.0.0.1 ESMTP stand-in");
            while (true)
            {
                string line = ReadLine(stream);
                if (line == null)
                    return;
                // Unknown verbs such as VRFY or HELP fall through to the final 503. RFC 5321
                // answers unrecognized commands with 500 and unimplemented ones with 502.
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string argument = line.Length > verb.Length ? line.Substring(verb.Length + 1).Trim() : string.Empty;
                if (verb == "EHLO")
                    Send(stream, secure ? "250-127.0.0.1\r\n250-AUTH LOGIN PLAIN\r\n250 8BITMIME" : "250-127.0.0.1\r\n250-STARTTLS\r\n250 8BITMIME");
                else if (verb == "HELO" || verb == "NOOP")
                    Send(stream, "250 OK");
                else if (verb == "QUIT")
                {
                    Send(stream, "221 Bye");
                    return;
                }
                else if (verb == "STARTTLS" && !secure)
                {
                    Send(stream, "220 Ready to start TLS");
                    SslStream ssl = new SslStream(stream);
                    // Mono's SmtpClient offers TLS 1.0 only (SslProtocols.Default).
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                    stream = ssl;
                    // The session goes on without a new EHLO, so AUTH and MAIL are taken straight
                    // after the handshake. RFC 3207 has the client send EHLO again once TLS is up.
                    secure = true;
                }
                else if (!secure)
                    Send(stream, "530 Must issue a STARTTLS command first");
                else if (verb == "AUTH")
                    authenticated = Authenticate(stream, argument);
                else if (!authenticated)
                    Send(stream, "530 Authentication required");
                else if (verb == "MAIL")
                {
                    from = Address(argument);
                    recipients.Clear();
                    Send(stream, "250 OK");
                }
                else if (verb == "RCPT" && from != null)
                {
                    recipients.Append("Delivered-To: " + Address(argument) + "\r\n");
                    Send(stream, "250 OK");
                }
                else if (verb == "DATA" && recipients.Length > 0)
                {
                    Send(stream, "354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder message = new StringBuilder("Return-Path: <" + from + ">\r\n").Append(recipients);
                    for (line = ReadLine(stream); line != "."; line = ReadLine(stream))
                        message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    string file = Path.Combine(mailFolder, Interlocked.Increment(ref count) + ".eml");
                    File.WriteAllText(file + ".part", message.ToString(), Encoding.GetEncoding("ISO-8859-1"));
                    File.Move(file + ".part", file);
                    from = null;
                    Send(stream, "250 OK queued as " + Path.GetFileName(file));
                }
                else if (verb == "RSET")
                {
                    from = null;
                    Send(stream, "250 OK");
                }
                else
                    Send(stream, "503 Bad sequence of commands");
            }
        }

        /// <summary>
        /// AUTH PLAIN (with or without the initial response) and AUTH LOGIN.
        /// </summary>
        private bool Authenticate(Stream stream, string argument)
        {
            // AUTH after a successful one runs again here, where RFC 4954 answers it with 503.
            string[] parts = argument.Split(' ');
            string name, secret;
            if (parts[0].ToUpperInvariant() == "PLAIN")
            {
                string response = parts.Length > 1 ? parts[1] : Ask(stream, string.Empty);
                string[] fields = Encoding.UTF8.GetString(Convert.FromBase64String(response)).Split('\0');
                name = fields[1];
                secret = fields[2];
            }
            else if (parts[0].ToUpperInvariant() == "LOGIN")
            {
                name = Encoding.UTF8.GetString(Convert.FromBase64String(parts.Length > 1 ? parts[1] : Ask(stream, "Username:")));
                secret = Encoding.UTF8.GetString(Convert.FromBase64String(Ask(stream, "Password:")));
            }
            else
            {
                Send(stream, "504 Unrecognized authentication type");
                return false;
            }
            // When no user was given, any name and password pass, where a real server checks them
            // against its accounts.
            if (user != null && (name != user || secret != password))
            {
                Send(stream, "535 Authentication credentials invalid");
                return false;
            }
            Send(stream, "235 Authentication successful");
            return true;
        }

        private static string Ask(Stream stream, string prompt)
        {
            Send(stream, "334 " + Convert.ToBase64String(Encoding.UTF8.GetBytes(prompt)));
            return ReadLine(stream);
        }

        private static string Address(string argument)
        {
            int start = argument.IndexOf('<'), end = argument.IndexOf('>');
            return start >= 0 && end > start ? argument.Substring(start + 1, end - start - 1) : argument.Substring(argument.IndexOf(':') + 1).Trim();
        }

        private static void Send(Stream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>
        /// One line without its CRLF, read byte by byte so nothing past it is taken from the
        /// stream before STARTTLS; null when the client has gone.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                {
                    byte[] bytes = line.ToArray();
                    return Encoding.GetEncoding("ISO-8859-1").GetString(bytes, 0, bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length);
                }
                line.WriteByte((byte)b);
            }
            return null;
        }
    }
}
