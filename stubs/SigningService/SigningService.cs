// Stand-in for the remote signing service that ApiHelper calls (its identity server, its CSC API and
// the provider's sign-in page), on 127.0.0.1 only, over HTTPS. It reads what the connector reads:
// the ports of FQDN_ID and FQDN_API, the client credentials and the CSC key come from CPDLL's blob
// file beside CPDLL.dll (CPHelper.GetValue, CPHelper.CscDechiffrer). At start it makes a test CA (kept
// in its folder, ca.crt for Mono's trust store), an HTTPS certificate for 127.0.0.1 and one signing
// certificate with its key; it checks the client token, the sign-in code and its PKCE challenge, the
// session (IdJeton), the PIN sent encrypted, and signs the hashes with the certificate's key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using CPDLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcCert = Org.BouncyCastle.X509.X509Certificate;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509KeyStorageFlags = System.Security.Cryptography.X509Certificates.X509KeyStorageFlags;

namespace SigningService
{
    public class StandInSigningService : IDisposable
    {
        /// <summary>The redirect URI registered for the connector: FormWebView2 waits for this host.</summary>
        public const string RedirectUri = "https://extensions.torreto.example/csc";

        private static readonly SecureRandom Random = new SecureRandom();
        private readonly string pin;
        private readonly AsymmetricCipherKeyPair caKey, userKey;
        private readonly BcCert ca;
        private readonly X509Certificate2 tlsCertificate;
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly object sync = new object();
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, string> codes = new Dictionary<string, string>();      // code -> PKCE challenge ("" if none)
        private readonly HashSet<string> sessions = new HashSet<string>();                         // IdJeton
        private readonly Dictionary<string, string> sads = new Dictionary<string, string>();       // SAD -> IdJeton
        private List<string[]> infras;                                                              // FQDN_ID, FQDN_API, FQDN_CLIENTID, FQDN_CS of each infra

        /// <summary>The signing certificate of the user, base64 DER as ApiHelper lists it.</summary>
        public string UserCertificate { get; }

        /// <summary>The test CA (PEM file) that Mono must trust for the connector to reach the service.</summary>
        public string CaFile { get; }

        public List<int> Ports { get; } = new List<int>();

        /// <param name="folder">Keeps the CA (ca.p12, ca.crt) across starts.</param>
        /// <param name="pin">The user's PIN; empty when the provider asks none.</param>
        public StandInSigningService(string folder, string pin)
        {
            this.pin = pin;
            Directory.CreateDirectory(folder);
            string caStore = Path.Combine(folder, "ca.p12");
            CaFile = Path.Combine(folder, "ca.crt");
            if (File.Exists(caStore))
            {
                var store = new Pkcs12StoreBuilder().Build();
                using (var s = File.OpenRead(caStore)) store.Load(s, new char[0]);
                string alias = store.Aliases.First(store.IsKeyEntry);
                ca = store.GetCertificate(alias).Certificate;
                caKey = new AsymmetricCipherKeyPair(ca.GetPublicKey(), store.GetKey(alias).Key);
            }
            else
            {
                caKey = NewKey();
                ca = Issue("CN=Stand-in CSC CA", caKey.Public, null, new BasicConstraints(0), KeyUsage.KeyCertSign | KeyUsage.CrlSign, null);
                File.WriteAllBytes(caStore, Pkcs12(caKey.Private, ca, ""));
                File.WriteAllText(CaFile, "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(ca.GetEncoded(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            }

            var keys = Enumerable.Range(0, 2).AsParallel().Select(i => NewKey()).ToArray();
            var tlsKey = keys[0];
            var tls = Issue("CN=127.0.0.1", tlsKey.Public, new GeneralNames(new GeneralName(GeneralName.IPAddress, "127.0.0.1")),
                new BasicConstraints(false), KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment, KeyPurposeID.id_kp_serverAuth);
            tlsCertificate = new X509Certificate2(Pkcs12(tlsKey.Private, tls, "tls"), "tls", X509KeyStorageFlags.Exportable);

            userKey = keys[1];
            UserCertificate = Convert.ToBase64String(Issue("CN=Signataire CSC, O=Stand-in CSC", userKey.Public, null,
                new BasicConstraints(false), KeyUsage.DigitalSignature | KeyUsage.NonRepudiation, null).GetEncoded());
        }

        /// <summary>Listens on 127.0.0.1 at every port that FQDN_ID and FQDN_API name in the blob file.</summary>
        public void Start()
        {
            infras = Enum.GetValues(typeof(CPHelper.EnumInfra)).Cast<CPHelper.EnumInfra>().Distinct().AsParallel().AsOrdered()
                .Select(i => new[] { CPHelper.EnumTypeValue.FQDN_ID, CPHelper.EnumTypeValue.FQDN_API, CPHelper.EnumTypeValue.FQDN_CLIENTID, CPHelper.EnumTypeValue.FQDN_CS }
                .Select(k => CPHelper.GetValue(k, i)).ToArray()).ToList();
            foreach (int port in infras.SelectMany(v => v.Take(2)).Select(h => new Uri("https://" + h).Port).Distinct())
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listeners.Add(listener);
                Ports.Add(port);
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            foreach (var l in listeners) l.Stop();
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // One request a connection: read it, answer, close.
        private void Serve(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    ssl.AuthenticateAsServer(tlsCertificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    var head = new List<byte>();
                    while (head.Count < 4 || !(head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
                    {
                        int b = ssl.ReadByte();
                        if (b < 0) return;
                        head.Add((byte)b);
                    }
                    string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p.Length > 1 ? p[1].Trim() : "");
                    string length;
                    // Only a Content-Length body is read. A body sent with chunked transfer
                    // encoding, which HTTP/1.1 servers must accept, is taken here as empty, and
                    // its bytes are left unread when the connection closes.
                    var body = new byte[headers.TryGetValue("content-length", out length) ? int.Parse(length) : 0];
                    for (int read = 0; read < body.Length;)
                    {
                        int n = ssl.Read(body, read, body.Length - read);
                        if (n <= 0) return;
                        read += n;
                    }
                    string[] request = lines[0].Split(' ');
                    var url = new Uri("https://" + headers["host"] + request[1]);
                    Reply reply;
                    try { reply = Handle(request[0], url, headers, Encoding.UTF8.GetString(body)); }
                    catch (Exception ex) { reply = new Reply(400, "ERR_00_REQUETE_INVALIDE " + ex.Message); }
                    byte[] content = Encoding.UTF8.GetBytes(reply.Body ?? "");
                    string answer = "HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\nContent-Type: " + reply.ContentType
                        + "\r\nContent-Length: " + content.Length + (reply.Location != null ? "\r\nLocation: " + reply.Location : "") + "\r\nConnection: close\r\n\r\n";
                    byte[] h = Encoding.ASCII.GetBytes(answer);
                    ssl.Write(h, 0, h.Length);
                    ssl.Write(content, 0, content.Length);
                    ssl.Flush();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("SigningService: " + ex.Message);
                }
            }
        }

        private class Reply
        {
            public Reply(int status, string body, string contentType = "text/plain") { Status = status; Body = body; ContentType = contentType; }
            public int Status;
            public string Body, ContentType, Location;
        }

        private static Reply Json(object o) => new Reply(200, JsonConvert.SerializeObject(o), "application/json");

        private Reply Handle(string method, Uri url, Dictionary<string, string> headers, string body)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            string path = url.AbsolutePath;

            if (method == "POST" && path == "/connect/token")
                return Token(HttpUtility.ParseQueryString(body));

            if (method == "GET" && path == "/login")
            {
                // The provider's sign-in page: no form to fill, it sends the user back at once with a code.
                string code = NewSecret();
                lock (sync) codes[code] = query["code_challenge"] ?? "";
                // Any state parameter of the request is dropped, so the redirect carries only the
                // code. RFC 6749 requires the authorization server to send state back unchanged.
                return new Reply(302, "", "text/html") { Location = query["redirect_uri"] + "?code=" + code };
            }

            string auth;
            lock (sync)
            {
                DateTime expiry;
                // A missing or expired bearer token gets a bare 401 with no WWW-Authenticate
                // header, which RFC 6750 asks a resource server to send.
                if (!headers.TryGetValue("authorization", out auth) || !auth.StartsWith("Bearer ")
                    || !tokens.TryGetValue(auth.Substring(7), out expiry) || expiry < DateTime.Now)
                    return new Reply(401, "ERR_401_JETON_CLIENT_INVALIDE");
            }

            switch (method + " " + path)
            {
                case "GET /CSC/GetUrlLoginCSC":
                    if (query["Constructeur"] != "CertEurope" && query["Constructeur"] != "Certinomis")
                        return new Reply(400, "ERR_CONSTRUCTEUR_INCONNU " + query["Constructeur"]);
                    return Json(new
                    {
                        urlOAuth = "https://" + url.Authority + "/login?Constructeur=" + query["Constructeur"] + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri),
                        IsCodePinrequis = pin.Length > 0
                    });
                case "GET /CSC/GetCertificatsFromAuthCode":
                    lock (sync)
                    {
                        string challenge;
                        if (!codes.TryGetValue(query["AuthCode"] ?? "", out challenge))
                            return new Reply(400, "ERR_CODE_AUTHENTIFICATION_INVALIDE");
                        codes.Remove(query["AuthCode"]);
                        // The challenge is always checked as S256 (the base64url of the verifier's
                        // SHA-256), whatever code_challenge_method the sign-in request named. RFC
                        // 7636 also defines plain, where the challenge equals the verifier.
                        if (challenge.Length > 0 && challenge != Base64Url(Sha256(query["CodeVerifier"] ?? "")))
                            return new Reply(400, "ERR_CODE_VERIFIER_INVALIDE");
                        return Certs(NewSecret());
                    }
                case "GET /CSC/GetCertificatsFromIdJeton":
                    lock (sync)
                        return sessions.Contains(query["IdJeton"] ?? "") ? Certs(query["IdJeton"]) : new Reply(400, "ERR_JETON_SESSION_INVALIDE");
                case "POST /CSC/GetSignatureActivationData":
                    return ActivationData(JObject.Parse(body));
                case "POST /CSC/ProcessSignature":
                    return Sign(JObject.Parse(body));
            }
            return new Reply(404, "ERR_404_" + path);
        }

        private Reply Token(System.Collections.Specialized.NameValueCollection form)
        {
            // Client credentials are read from the form body only. RFC 6749 servers must also take
            // them from an HTTP Basic Authorization header, which is ignored here.
            bool known = infras.Any(v => form["client_id"] == v[2] && form["client_secret"] == v[3]);
            // A wrong grant_type gets invalid_client here, where RFC 6749 answers
            // unsupported_grant_type.
            if (form["grant_type"] != "client_credentials" || !known)
                return new Reply(400, "{\"error\":\"invalid_client\"}", "application/json");
            string token = NewSecret();
            lock (sync) tokens[token] = DateTime.Now.AddHours(1);
            return Json(new { access_token = token, expires_in = 3600, token_type = "Bearer", scope = "csc" });
        }

        // Caller holds sync.
        private Reply Certs(string idJeton)
        {
            sessions.Add(idJeton);
            return Json(new { IdJeton = idJeton, Certs = new[] { UserCertificate } });
        }

        private Reply ActivationData(JObject input)
        {
            string idJeton = (string)input["IdJeton"];
            lock (sync)
                if (!sessions.Contains(idJeton ?? "") || (string)input["X509Cert"] != UserCertificate)
                    return new Reply(400, "ERR_JETON_SESSION_OU_CERTIFICAT_INVALIDE");
            string codePinChiffre = (string)JObject.Parse((string)input["fromTurboSign"])["CodePinChiffre"];
            if (CPHelper.CscDechiffrer(codePinChiffre) != pin)
                return Json(new { IsCodePinOK = false, SAD = "" });
            string sad = NewSecret();
            lock (sync) sads[sad] = idJeton;
            return Json(new { IsCodePinOK = true, SAD = sad });
        }

        private Reply Sign(JObject input)
        {
            string idJeton = (string)input["IdJeton"], sad = (string)input["SAD"] ?? "", owner;
            lock (sync)
            {
                if (!sessions.Contains(idJeton ?? "") || (string)input["X509Cert"] != UserCertificate)
                    return Json(new { ErreurFonctionnelle = "ERR_JETON_SESSION_OU_CERTIFICAT_INVALIDE" });
                if (pin.Length > 0 && (!sads.TryGetValue(sad, out owner) || owner != idJeton))
                    return Json(new { ErreurFonctionnelle = "ERR_SAD_INVALIDE" });
            }
            var list = input["HashesToSign"].Select(h => (string)h).Select(h => new { Hash = h, Signature = Convert.ToBase64String(SignHash(Convert.FromBase64String(h))) });
            return Json(new { HashAndSignatures = list.ToList() });
        }

        /// <summary>PKCS#1 v1.5 signature of a hash; the algorithm is told by the hash's length.</summary>
        private byte[] SignHash(byte[] hash)
        {
            DerObjectIdentifier oid = hash.Length == 20 ? OiwObjectIdentifiers.IdSha1 : hash.Length == 32 ? NistObjectIdentifiers.IdSha256
                : hash.Length == 48 ? NistObjectIdentifiers.IdSha384 : hash.Length == 64 ? NistObjectIdentifiers.IdSha512 : throw new ArgumentException("hash length " + hash.Length);
            byte[] digestInfo = new DigestInfo(new AlgorithmIdentifier(oid, DerNull.Instance), hash).GetDerEncoded();
            var rsa = new Pkcs1Encoding(new RsaBlindedEngine());
            rsa.Init(true, userKey.Private);
            return rsa.ProcessBlock(digestInfo, 0, digestInfo.Length);
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(Random, 2048));
            return g.GenerateKeyPair();
        }

        private BcCert Issue(string subject, AsymmetricKeyParameter publicKey, GeneralNames altNames, BasicConstraints constraints, int keyUsage, KeyPurposeID purpose)
        {
            var g = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            g.SetSerialNumber(new BigInteger(64, Random).Add(BigInteger.One));
            g.SetIssuerDN(ca == null ? new X509Name(subject) : ca.SubjectDN);
            g.SetSubjectDN(new X509Name(subject));
            g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.AddYears(ca == null ? 10 : 1));
            g.SetPublicKey(publicKey);
            g.AddExtension(X509Extensions.BasicConstraints, true, constraints);
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            if (altNames != null) g.AddExtension(X509Extensions.SubjectAlternativeName, false, altNames);
            if (purpose != null) g.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(purpose));
            return g.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKey.Private));
        }

        private static byte[] Pkcs12(AsymmetricKeyParameter key, BcCert cert, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(cert) });
            using (var ms = new MemoryStream())
            {
                store.Save(ms, password.ToCharArray(), Random);
                return ms.ToArray();
            }
        }

        private static string NewSecret() => Base64Url(SecureRandom.GetNextBytes(Random, 24));

        private static byte[] Sha256(string s) { using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.UTF8.GetBytes(s)); }

        private static string Base64Url(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
