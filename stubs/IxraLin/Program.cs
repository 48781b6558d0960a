// Stand-in for the IxraLin signing program: a host program that is not rebuilt. EvdaRex runs it as
// `IxraLinAction.exe -s "<file>"`; this signs that PDF in place with a stand-in certificate, a
// self-signed RSA key kept in IxraLin.pfx beside this program (made on first use), and exits 0, or
// prints the error and exits 1. install.sh lays it out where EvdaRex looks for it under Mono.
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace IxraLin
{
    public static class Program
    {
        private const string PfxPassword = "ixralin";

        public static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "-s")
            {
                Console.Error.WriteLine("usage: IxraLinAction.exe -s <file.pdf>");
                return 2;
            }
            try
            {
                Sign(args[1].Trim());
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static void Sign(string file)
        {
            AsymmetricKeyParameter key;
            X509Certificate certificate = LoadOrCreateSigner(out key);
            PdfReader reader = new PdfReader(File.ReadAllBytes(file));
            using (MemoryStream signed = new MemoryStream())
            {
                PdfStamper stamper = PdfStamper.CreateSignature(reader, signed, '\0', null, true);
                stamper.SignatureAppearance.Reason = "IxraLin";
                MakeSignature.SignDetached(stamper.SignatureAppearance, new KeySignature(key), new List<X509Certificate> { certificate }, null, null, null, 0, CryptoStandard.Cms);
                File.WriteAllBytes(file, signed.ToArray());
            }
            reader.Close();
        }

        private static X509Certificate LoadOrCreateSigner(out AsymmetricKeyParameter key)
        {
            string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxraLin.pfx");
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            if (File.Exists(pfx))
            {
                using (FileStream stream = File.OpenRead(pfx))
                    store.Load(stream, PfxPassword.ToCharArray());
                foreach (string alias in store.Aliases)
                    if (store.IsKeyEntry(alias))
                    {
                        key = store.GetKey(alias).Key;
                        return store.GetCertificate(alias).Certificate;
                    }
            }

            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            X509Name name = new X509Name("CN=IxraLin stand-in signer");
            X509V3CertificateGenerator builder = new X509V3CertificateGenerator();
            builder.SetSerialNumber(BigInteger.ProbablePrime(64, random));
            builder.SetIssuerDN(name);
            builder.SetSubjectDN(name);
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(10));
            builder.SetPublicKey(pair.Public);
            X509Certificate certificate = builder.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private, random));

            store.SetKeyEntry("signer", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
            using (FileStream stream = File.Create(pfx))
                store.Save(stream, PfxPassword.ToCharArray(), random);
            key = pair.Private;
            return certificate;
        }

        private class KeySignature : IExternalSignature
        {
            private readonly AsymmetricKeyParameter key;

            public KeySignature(AsymmetricKeyParameter key)
            {
                this.key = key;
            }

            public string GetHashAlgorithm()
            {
                return "SHA-256";
            }

            public string GetEncryptionAlgorithm()
            {
                return "RSA";
            }

            public byte[] Sign(byte[] message)
            {
                ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
                signer.Init(true, key);
                signer.BlockUpdate(message, 0, message.Length);
                return signer.GenerateSignature();
            }
        }
    }
}
