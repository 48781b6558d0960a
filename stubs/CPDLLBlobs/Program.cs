// Stand-in for the maker's blob data of CPDLL (002): writes a CPDLL.blobs file from values of our
// own, encrypted with the scheme StringDecryptor reads (PBKDF2 over our own password and salt, then
// AES-256-CBC). It encodes our own stand-in values; it decodes nothing. Which blob holds what is
// taken from how CPHelper uses each one.
//
//   mono CPDLLBlobs.exe <file> [--id-port N] [--api-port N] [--public-key <file>] [NAME=VALUE ...]
//
// NAME is a blob (Blob63Of64) or an infra and a value kind (PROD_TURBO.FQDN_API, Default.FQDN_CS).
// FQDN_ID and FQDN_API default to 127.0.0.1:<id-port> and 127.0.0.1:<api-port>, where the local
// stand-in sign-in and signing servers listen. --public-key writes the public half of the signing
// key (GetCP) as XML, for checking the signatures that CPHelper.Signer makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CPDLLBlobs
{
    public class StandInBlobs
    {
        // The infras in the order of their four blobs (FQDN_ID, FQDN_API, FQDN_CLIENTID, FQDN_CS)
        // from Blob07Of48 on; Default, GetValue's default case, comes last.
        public static readonly string[] Infras = { "PROD_BP", "INTE_BP", "PROD_BRED", "INTE_BRED", "PROD_CE", "INTE_CE", "PROD_BS", "INTE_BS", "PROD_CC", "INTE_CC", "PROD_IXBETRO", "INTE_IXBETRO", "PROD_PALATINE", "INTE_PALATINE", "PROD_TURBO", "INTE_TURBO", "PROD_MELVOMEX", "INTE_MELVOMEX", "DMZ_TURBO", "DMZ_CE", "Default" };
        public static readonly string[] Kinds = { "FQDN_ID", "FQDN_API", "FQDN_CLIENTID", "FQDN_CS" };

        /// <summary>Every blob name Module holds, by number.</summary>
        public static readonly string[] Names = typeof(CPDLL.CPHelper).Assembly.GetType("Module")
            .GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
            .Select(p => p.Name).Where(n => n.StartsWith("Blob")).OrderBy(n => int.Parse(n.Substring(4, 2))).ToArray();

        public byte[] Password { get; } = RandomBytes(8);   // Blob01Of8
        public byte[] Salt { get; } = RandomBytes(8);       // Blob02Of8
        public string SigningKeyXml { get; }                // Blob04Of928, private key XML (GetCP)
        public string CscKeyXml { get; }                    // Blob06Of1232 holds base64 of it (GetCscSecurityKey)

        /// <summary>The plain text of every blob from Blob03 on, by blob name.</summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public StandInBlobs(int idPort, int apiPort)
        {
            using (var rsa = new RSACryptoServiceProvider(1024)) SigningKeyXml = rsa.ToXmlString(true);
            using (var rsa = new RSACryptoServiceProvider(1024)) CscKeyXml = rsa.ToXmlString(true);
            Values[Names[2]] = "SHA256";       // the hash name Signer passes to SignData
            Values[Names[3]] = SigningKeyXml;
            Values[Names[4]] = " | ";          // the separator CscChiffrer puts between message and stack trace
            Values[Names[5]] = Convert.ToBase64String(Encoding.UTF8.GetBytes(CscKeyXml));
            foreach (string infra in Infras)
            {
                Set(infra + ".FQDN_ID", "127.0.0.1:" + idPort);
                Set(infra + ".FQDN_API", "127.0.0.1:" + apiPort);
                Set(infra + ".FQDN_CLIENTID", "standin-client-" + infra.ToLowerInvariant());
                Set(infra + ".FQDN_CS", Convert.ToBase64String(RandomBytes(18)));
            }
            Values[Names[90]] = "secureString";    // the parameter names ToUnsecureString and ToSecureString
            Values[Names[91]] = "unsecureString";  // throw ArgumentNullException with
        }

        public string PublicKeyXml
        {
            get { using (var rsa = new RSACryptoServiceProvider()) { rsa.FromXmlString(SigningKeyXml); return rsa.ToXmlString(false); } }
        }

        /// <summary>Sets one blob, named as a blob (Blob63Of64) or as an infra and a kind (PROD_TURBO.FQDN_API).</summary>
        public void Set(string name, string value)
        {
            Values[BlobName(name)] = value;
        }

        /// <summary>The blob name of PROD_TURBO.FQDN_API and the like; a blob name stays as it is.</summary>
        public static string BlobName(string name)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                int infra = Array.IndexOf(Infras, name.Substring(0, dot)), kind = Array.IndexOf(Kinds, name.Substring(dot + 1));
                if (infra < 0 || kind < 0) throw new ArgumentException("Unknown infra or kind: " + name);
                return Names[6 + infra * 4 + kind];
            }
            if (Array.IndexOf(Names, name) < 2)
                throw new ArgumentException("Unknown or unencrypted blob: " + name);
            return name;
        }

        /// <summary>Writes the blob file: one line a blob, its name, a space and its bytes in base64.</summary>
        public void Write(string path)
        {
            var lines = new List<string> { Names[0] + " " + Convert.ToBase64String(Password), Names[1] + " " + Convert.ToBase64String(Salt) };
            // The reverse of StringDecryptor.DecryptString, with the same key and IV derivation;
            // one password and salt give every blob the same key and IV.
            using (var pbd = new Rfc2898DeriveBytes(Password, Salt, 1000))
            using (var aes = new RijndaelManaged { KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC })
            {
                aes.Key = pbd.GetBytes(aes.KeySize / 8);
                aes.IV = pbd.GetBytes(aes.BlockSize / 8);
                foreach (string name in Names.Skip(2))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(Values[name]);
                    using (var enc = aes.CreateEncryptor())
                        lines.Add(name + " " + Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length)));
                }
            }
            File.WriteAllLines(path, lines);
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return bytes;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CPDLLBlobs <file> [--id-port N] [--api-port N] [--public-key <file>] [NAME=VALUE ...]");
                return 2;
            }
            int idPort = 44301, apiPort = 44302;
            string publicKey = null;
            var sets = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--id-port") idPort = int.Parse(args[++i]);
                else if (args[i] == "--api-port") apiPort = int.Parse(args[++i]);
                else if (args[i] == "--public-key") publicKey = args[++i];
                else sets.Add(args[i]);
            }
            var blobs = new StandInBlobs(idPort, apiPort);
            foreach (string set in sets)
            {
                int eq = set.IndexOf('=');
                if (eq < 1) throw new ArgumentException("Expected NAME=VALUE: " + set);
                blobs.Set(set.Substring(0, eq), set.Substring(eq + 1));
            }
            blobs.Write(args[0]);
            if (publicKey != null) File.WriteAllText(publicKey, blobs.PublicKeyXml);
            Console.WriteLine("Wrote " + args[0]);
            return 0;
        }
    }
}
