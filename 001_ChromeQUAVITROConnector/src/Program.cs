// EnumMode (the mode of a Cert, in the forms) is 003's DaldeRexResponse.EnumMode under its short name.
global using EnumMode = ChromeQUAVITROConnector.DaldeRexResponse.EnumMode;
using ChromeQUAVITROConnector.Forms;
using ChromeQUAVITROConnector.Resources;
using ChromeQUAVITROConnector_DLL;
using CPDLL;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using ToolsNS;
using static CPDLL.CPHelper;
using ApiHelper = ChromeQUAVITROConnector_DLL.Api.ApiHelper;
namespace ChromeQUAVITROConnector
{ 
    /// <summary>
    /// Runs as a browser native messaging host. It reads one length-prefixed JSON request from
    /// standard input and copies its fields into QUAVITROHelper's static state. It then runs the
    /// requested action, often through a modal form, and answers with a signed, length-prefixed
    /// reply. Started without arguments, it instead registers itself with Chrome and Firefox and
    /// exits. Most reply paths end the process, so a run normally serves a single request.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shared timeout timer. Main arms it on Windows for 30 minutes, and a dureeTimeout request
        /// field can re-arm or stop it. OnTimedEvent answers with a timeout error when it fires,
        /// which ends the process. As a System.Timers.Timer it raises Elapsed on a thread-pool
        /// thread, so it can fire while the main thread is still waiting in a form.
        /// </summary>
        private static System.Timers.Timer timer = null;
        /// <summary>
        /// Sent by GetVersionExecutable and GetVersion and compared as text with the request's
        /// versionInExtension. It is written to version.txt at install only when that file does not
        /// exist yet, so an existing version.txt keeps whatever version it already holds.
        /// </summary>
        public static string VersionExecutable = "1.0.0.70";

        /// <summary>
        /// Single-threaded apartment is required by the Windows Forms dialogs that the actions open
        /// on this thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Logging is configured before anything else so that every later step, config
                // reading included, can log; log4net.config is taken from the executable's folder.
                LogQuavitro.MyLog.Configure(Path.Combine(Application.StartupPath, "log4net.config"));

                LogHelper.Info("----------------------------------------------------");

                QUAVITROHelper.TypeExecutable = QUAVITROHelper.EnumTypeExecutable.SIGNATURE_AVEC_CONTRAINTE_SERVICE;

                var runningPlatform = PlatformHelper.RunningPlatform();
                string versionOS = Environment.OSVersion.VersionString;
                LogHelper.Info("Version OS = " + versionOS);
                timer = new System.Timers.Timer();
                // 30 × 60 × 1000 = 1,800,000 ms. The interval is set on every platform, but only
                // the Windows branch below attaches OnTimedEvent and starts the timer.
                timer.Interval = 30 * 60 * 1000; // 30 minutes ;

                switch (runningPlatform)
                {
                    case Platform.Windows:
                        {
                            LogHelper.Debug("Plateforme de type Windows");
                            // Default semicolon-separated list of candidate PKCS#11 library paths.
                            // ReadConfigIni runs after this switch, so a CHEMIN_DLL line in
                            // config.ini replaces the list, and a cheminDll request field can
                            // replace it again later.
                            QUAVITROHelper.ListeDLL = @"C:\Windows\System32\eToken.dll;C:\Program Files\Gemalto\Classic Client\BIN\GCLIB.DLL;C:\Program Files (x86)\Gemalto\Classic Client\BIN\GCLIB.DLL;C:\WINDOWS\system32\CnfPkcs11v220.dll;C:\WINDOWS\system32\CnfPkcs11v220.x64.dll;C:\Program Files\3SkeyInstall\PDITokenInstall\lib\eToken.dll;C:\Program Files\3skey\Safenet\pdi\eToken.dll;C:\Program Files\Swift\Swift Token Client 2.0\PDITokenInstall\lib\eToken.dll;C:\Program Files (x86)\Sagem Securite\MorphoSmart Drivers\UsbSagMso_x64.sys;C:\Program Files (x86)\Gemalto\IDGo 800 PKCS#11\IDPrimePKCS11.dll;C:\Program Files\Gemalto\IDGo 800 PKCS#11\IDPrimePKCS11.dll ";

                            // Enabling, subscribing and starting arm the 30-minute limit for the
                            // whole run; when it elapses OnTimedEvent sends ERR_13 and the process
                            // ends even if a dialog is still open.
                            timer.Enabled = true;
                            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                            timer.Start();
                        }
                        break;
                    case Platform.Mac:
                    case Platform.Linux:
                        {
                            LogHelper.Debug("Plateforme de type " + runningPlatform);
                            // Same role as the Windows list, with the Mac and Linux library
                            // locations listed before the Windows ones. No timeout is armed on
                            // these platforms unless a request supplies dureeTimeout.
                            QUAVITROHelper.ListeDLL = @"/Volumes/NO NAME/Common/Lib/PortableCCP11/MacOSX/libgclib.dylib;/usr/local/lib/libeTPkcs11.dylib;/usr/local/lib/libidprimepkcs11.0.dylib;/usr/lib/ClassicClient/libgclib.dylib;/usr/local/lib/libCnfPkcs11.dylib;/usr/local/lib/ClassicClient/libgclib.dylib;/Library/Frameworks/GemaltoIDGo800PKCS11.framework/GemaltoIDGo800PKCS11;C:\Program Files\Gemalto\Classic Client\BIN\GCLIB.DLL;C:\Program Files (x86)\Gemalto\Classic Client\BIN\GCLIB.DLL;C:\WINDOWS\system32\CnfPkcs11v220.dll;C:\WINDOWS\system32\CnfPkcs11v220.x64.dll;C:\Program Files\3SkeyInstall\PDITokenInstall\lib\eToken.dll;C:\Program Files\3skey\Safenet\pdi\eToken.dll;C:\Program Files\Swift\Swift Token Client 2.0\PDITokenInstall\lib\eToken.dll;C:\Program Files (x86)\Sagem Securite\MorphoSmart Drivers\UsbSagMso_x64.sys";
                        }
                        break;
                    default:
                        // Any other platform is answered with ERR_14 at once;
                        // OpenStandardStreamOut ends the process, so neither config reading nor
                        // request handling follows.
                        OpenStandardStreamOut(MessagesRetour.ERR_14_OS_NOT_SUPPORTED);
                        break;
                }
                // Read after the platform defaults so config.ini values take precedence over them;
                // request fields parsed later can still override the library list.
                ReadConfigIni();
                // Browsers start a native messaging host with arguments (the caller's origin, or
                // the manifest path and extension id), so arguments mean a browser session: they
                // are only logged before the request loop. No arguments mean a manual start, which
                // registers the host and exits.
                if (args != null && args.Length > 0)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        LogHelper.Debug("Main > args[i] = " + args[i]);
                    }
                }
                else if (PlatformHelper.RunningPlatform().Equals(Platform.Windows))
                {
                    // Both branches do the same: InitialiserConnecteur chooses the platform
                    // itself, then QuitterApplication kills the process, so the request loop is
                    // never reached after a registration run.
                    InitialiserConnecteur();
                    QuitterApplication();
                }
                else
                {
                    InitialiserConnecteur();
                    QuitterApplication();
                }

                // Each OpenStandardStreamIn call reads and handles one request. Most handling
                // paths answer through OpenStandardStreamOut, which terminates the process, so a
                // run normally ends inside the first call made by this condition.
                while (OpenStandardStreamIn() != null || OpenStandardStreamIn() != "")
                {
                    string input = OpenStandardStreamIn();
                    string reponse = "L'executable a reçu : " + input;
                    OpenStandardStreamOut(reponse);

                }

            }
            catch (Exception ex)
            {
                // A start-up failure is shown with its stack in a dialog, the shared status
                // becomes KO, and ERR_01 is sent, whose OpenStandardStreamOut call ends the
                // process.
                MessageBox.Show("Erreur lors du main : " + ex.Message + ex.StackTrace);
                QUAVITROHelper.Statut = "KO";
                LogHelper.Error("Erreur bloquante dans le main > " + ex.Message + ex.StackTrace);
                OpenStandardStreamOut(MessagesRetour.ERR_01_INTERNE);
            }
        }


        /// <summary>
        /// Parses config.ini line by line as KEY=value. Keys are matched by prefix and may repeat,
        /// with the last occurrence winning. A missing file is only logged, and any read error is
        /// logged and swallowed, leaving the values already set in place.
        /// </summary>
        static void ReadConfigIni()
        {
            try
            {
                // Looked up in the current working directory, unlike log4net.config, which comes
                // from the executable's folder; the two differ when the host is started from
                // another directory.
                string fileConfig = Path.Combine(Directory.GetCurrentDirectory(), "config.ini");
                if (File.Exists(fileConfig))
                {
                    LogHelper.Info("Lecture du fichier " + fileConfig);
                    using (StreamReader sr = new StreamReader(fileConfig))
                    {
                        string line = string.Empty;
                        while (true)
                        {
                            line = sr.ReadLine();
                            if (line == null)
                            {
                                break;
                            }
                            if (line.StartsWith("CHEMIN_DLL="))
                            {
                                // Replace removes every occurrence of the key text, not only the
                                // leading one, and the value is not trimmed, so its spacing is
                                // kept.
                                QUAVITROHelper.ListeDLL = line.Replace("CHEMIN_DLL=", "");
                                LogHelper.Info("La liste des DLL est désormais " + QUAVITROHelper.ListeDLL);
                            }
                            if (line.StartsWith("FORCE_PKCS11="))
                            {
                                QUAVITROHelper.ForcePKCS11 = line.Replace("FORCE_PKCS11=", "");
                                LogHelper.Info("FORCE_PKCS11 =  " + QUAVITROHelper.ForcePKCS11);
                            }
                            if (line.StartsWith("PROXY_PORT="))
                            {
                                QUAVITROHelper.ProxyPort = ToolsNS.Tools.TransformeCInt(line.Replace("PROXY_PORT=", ""), 0);
                                LogHelper.Info("PROXY_PORT =  " + QUAVITROHelper.ProxyPort);
                            }
                            if (line.StartsWith("PROXY_URL="))
                            {
                                QUAVITROHelper.ProxyUrl = line.Replace("PROXY_URL=", "");
                                LogHelper.Info("PROXY_URL =  " + QUAVITROHelper.ProxyUrl);
                            }
                            if (line.StartsWith("CERTINOMIS_TEMPO_MS="))
                            {
                                QUAVITROHelper.CERTINOMIS_TEMPO_MS = ToolsNS.Tools.TransformeCInt(line.Replace("CERTINOMIS_TEMPO_MS=", ""), 0);
                                // The delay is clamped to 0..10000 ms: -5 becomes 0, 25000 becomes
                                // 10000, and 2500 is kept.
                                if (QUAVITROHelper.CERTINOMIS_TEMPO_MS < 0)
                                    QUAVITROHelper.CERTINOMIS_TEMPO_MS = 0;

                                else if (QUAVITROHelper.CERTINOMIS_TEMPO_MS > 10000)
                                    QUAVITROHelper.CERTINOMIS_TEMPO_MS = 10000;

                                LogHelper.Info("CERTINOMIS_TEMPO_MS =  " + QUAVITROHelper.CERTINOMIS_TEMPO_MS);
                            }
                            if (line.StartsWith("INFRA="))
                            {
                                // The value is trimmed and upper-cased before the case-sensitive
                                // Enum.TryParse, so " bqsav_pp " parses as BQSAV_PP. An unknown
                                // name leaves InfraAPI unchanged, and TryParse also accepts a
                                // numeric string, storing its value as is. A non-NONE value set
                                // here wins over the host-name guess in OpenStandardStreamIn,
                                // which only fills InfraAPI while it is NONE.
                                var infra = line.Replace("INFRA=", "").Trim().ToUpper();
                                EnumInfra apiInfra = EnumInfra.NONE;
                                if (Enum.TryParse(infra, out apiInfra))
                                {
                                    QUAVITROHelper.InfraAPI = apiInfra;
                                    LogHelper.Info("INFRA = " + infra);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogHelper.Info("Le fichier " + fileConfig + " n'était pas présent");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors de la lecture du fichier config.ini : " + ex.Message + ex.StackTrace);
            }
        }


        static void TestsSignatureCAPIPKCS11()
        {
        }

        /// <summary>
        /// Ends the run at once. Forcing a collection and waiting for pending finalizers lets them
        /// run before Process.Kill, which terminates the process without further cleanup such as
        /// finally blocks or exit handlers.
        /// </summary>
        static void QuitterApplication()
        {
            LogHelper.Info("Fermeture de l'exécutable");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Fills QUAVITROHelper with fixed data to sign, a fixed certificate and the HTML resource,
        /// then shows FormSignature on that shared state; any exception is only shown in a message
        /// box.
        /// </summary>
        static void TestsSignature()
        {

            try
            {
                QUAVITROHelper.DataToSign = "1";
                QUAVITROHelper.X509Cert = "MIIF0jCCBLqgAwIBAgIDGvqtMA0GCSqGSIb3DQEBCwUAMF8xCzAJBgNVBAYTAkZSMRMwEQYDVQQKEwpDZXJ0ZXVyb3BlMRcwFQYDVQQLEw4wMDAyIDQzNDIwMjE4MDEiMCAGA1UEAxMZQ0VSVEVVUk9QRSBBRFZBTkNFRCBDQSBWNDAeFw0xNjA2MjgxMzEyNDRaFw0xOTA2MjgxMzEyNDRaMIGEMQswCQYDVQQGEwJGUjEQMA4GA1UECgwHVFVSQk9TQTEXMBUGA1UECwwOMDAwMiA0MDMwMTc5MTYxFzAVBgNVBAMMDlRFU1QgVFVSQk8gUkVWMTEwLwYDVQQFEyg4MzUyYjlhYzJkN2JlOGRhNzhlY2M3MjBjY2NjMWY1YmFhYjcxY2VhMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAujguM9o/hCo49+jxr64He2dvO4jeqRYfsCWH2OTi6l2UNx2hYwLLcUjwEYgecTq5hiN3z1hajhLxtEJ+kTkVOiFXKngcJeYO/7MSxDpSI5qpXq0gEp3Kna09zxnDvJ+ldzMDUykQ54t6vYJRsUf/G8MfBE2CpOaLbRzLXxHEVirmTZnwrLidXMv58Cbma/pDUFiu5F2J2wEN168QKtvvZUZPW24hYdylhFy2Wuo9jssaZ3Oh1gjGzFDp59F5SBdqCJ8+uhArepfm3+8oXR3PHpE4oKIZNj9efdPcUvABgTs/vss79vZmOxPQNIDiGlIvga6RbtAwcIlGjFl1DQhJVwIDAQABo4ICbzCCAmswHQYDVR0lBBYwFAYIKwYBBQUHAwIGCCsGAQUFBwMEMBMGA1UdIwQMMAqACEBWX1nzHK0FMGUGA1UdIAReMFwwWgYJKoF6AWkKAQEDME0wSwYIKwYBBQUHAgEWP2h0dHA6Ly93d3cuY2VydGV1cm9wZS5mci9yZWZlcmVuY2UvcGNfY2VydGV1cm9wZV92NF8yRV92MS4zLnBkZjCCAVUGA1UdHwSCAUwwggFIMDqgOKA2hjRodHRwOi8vd3d3LmNlcnRldXJvcGUuZnIvcmVmZXJlbmNlL2NlcnRldXJvcGVfdjQuY3JsMIGDoIGAoH6GfGxkYXA6Ly9sY3IxLmNlcnRldXJvcGUuZnIvY249Q0VSVEVVUk9QRSUyMEFEVkFOQ0VEJTIwQ0ElMjBWNCxvdT0wMDAyJTIwNDM0MjAyMTgwLG89Q2VydGV1cm9wZSxjPUZSP2NlcnRpZmljYXRlUmV2b2NhdGlvbkxpc3QwgYOggYCgfoZ8bGRhcDovL2xjcjIuY2VydGV1cm9wZS5mci9jbj1DRVJURVVST1BFJTIwQURWQU5DRUQlMjBDQSUyMFY0LG91PTAwMDIlMjA0MzQyMDIxODAsbz1DZXJ0ZXVyb3BlLGM9RlI/Y2VydGlmaWNhdGVSZXZvY2F0aW9uTGlzdDARBgNVHQ4ECgQISNxr/DduEkowDgYDVR0PAQH/BAQDAgbAMCkGA1UdEQQiMCCBHmFjaEB0dXJib3NhLmJhbnF1ZXBvcHVsYWlyZS5mcjAcBgYqhXAiAgEEEhMQRTJBNDI4MkZDQjczQUVBNzAJBgNVHRMEAjAAMA0GCSqGSIb3DQEBCwUAA4IBAQBCbEnFVVSYs89CxVmVDrgyjXCWodHaglzturiSONAIxY2PdvAyU12+lXGgH6qSN8u/9VsFQedwaYpaSKd3fTzn2OaRMoofckl9T4ksL2CtPZmGGzY3co3cB5T3YIgKJINbCcYdBAD3fLENnpcx+qCS9bhS3J4Dwk7X0pfXLJtMdXx0zL5GFK5eAU/7GAFrvDrWIY/2JR2NC8eIt7xoB6MENswVk+gdgBF0KcVWWC79In7698JOWyv2Mjqu59VkqLcOoV/3g+vTubK12jBDVZxj2aWNkn3toTeusC8MWw4hEhF8EKi/hQms9FqQ6HUQH+WZTCQydpvyZlw783kxRYts";
                QUAVITROHelper.DataHtmlB64 = StringResources.DataHtmlB64;
                byte[] dataHtmlByte = Convert.FromBase64String(QUAVITROHelper.DataHtmlB64);
                string dataHtmlStr = Encoding.UTF8.GetString(dataHtmlByte);
                using (FormSignature form = new FormSignature())
                {
                    // Visible is set once the form has loaded; every dialog in this class is shown
                    // with this same Load-handler pattern.
                    form.Load += delegate (object sender, EventArgs e) { (sender as FormSignature).Visible = true; };
                    form.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Registers the host on Windows. It writes the Chrome and Firefox manifests and
        /// version.txt into the current directory, then points per-user registry keys at the
        /// manifests. Each step has its own try, so a failure is logged, clears
        /// installationReussie, and lets the remaining steps still run. The final flag decides how
        /// FormExeAJour is shown.
        /// </summary>
        static void InitialiserConnecteur_Windows()
        {
            try
            {
                string repertoireCourant = Directory.GetCurrentDirectory();
                bool installationReussie = true;
                string repertoireLog = Path.Combine(repertoireCourant, "log");
                // The log folder sits under the current directory. A creation failure is shown in
                // a dialog, but it neither stops registration nor changes installationReussie.
                if (!Directory.Exists(repertoireLog))
                {
                    try
                    {
                        Directory.CreateDirectory(repertoireLog);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Erreur lors de la création du dossier Log : " + ex.Message);
                    }
                }
                LogHelper.Info("Initialisation du connecteur Chrome ...");
                LogHelper.Info("Création du fichier de manifeste Chrome ...");
                // In Chrome's manifest, allowed_origins lists the extension origins allowed to
                // connect, and name must equal the registry key name. The relative path works
                // because Chrome on Windows resolves it against the manifest's own folder, which
                // is also where the executable is.
                string fichierManifesteChrome = Path.Combine(repertoireCourant, "manifest.json");
                StringBuilder manifeste = new StringBuilder();
                manifeste.AppendLine("{");
                manifeste.AppendLine("   \"allowed_origins\" : ");
                manifeste.AppendLine("\t[ ");
                manifeste.AppendLine("\t\t\"chrome-extension://<CHROME_EXTENSION_ID_1>/\",");
                manifeste.AppendLine("\t\t\"chrome-extension://<CHROME_EXTENSION_ID_2>/\",");
                manifeste.AppendLine("\t\t\"chrome-extension://<CHROME_EXTENSION_ID_3>/\",");
                manifeste.AppendLine("\t\t\"chrome-extension://<CHROME_EXTENSION_ID_4>/\"");
                manifeste.AppendLine("\t],");
                manifeste.AppendLine("   \"description\" : \"fr.jalmera.quavitro.host\",");
                manifeste.AppendLine("   \"name\" : \"fr.jalmera.quavitro.host\",");
                manifeste.AppendLine("   \"path\" : \"ChromeQUAVITROConnector.exe\",");
                manifeste.AppendLine("   \"type\" : \"stdio\"");
                manifeste.AppendLine("}");
                try
                {
                    File.WriteAllText(fichierManifesteChrome, manifeste.ToString());
                    LogHelper.Info("Création du fichier de manifeste terminée avec succès");
                }
                catch (Exception ex)
                {
                    LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture du fichier de manifeste : " + ex.Message + ex.StackTrace);
                    Console.WriteLine("InitialiserConnecteur > Erreur lors de l'écriture du fichier de manifeste : " + ex.Message + ex.StackTrace);
                    installationReussie = false;
                }

                // Firefox's manifest names the permitted extensions by id in allowed_extensions
                // instead of origins. It is written to its own file so each browser's registry key
                // can point to a separate manifest.
                LogHelper.Info("Création du fichier de manifeste Firefox ...");
                string fichierManifesteFirefox = Path.Combine(repertoireCourant, "manifest_firefox.json");
                manifeste = new StringBuilder();
                manifeste.AppendLine("{");
                manifeste.AppendLine("   \"description\" : \"fr.jalmera.quavitro.host\",");
                manifeste.AppendLine("   \"name\" : \"fr.jalmera.quavitro.host\",");
                manifeste.AppendLine("   \"path\" : \"ChromeQUAVITROConnector.exe\",");
                manifeste.AppendLine("   \"type\" : \"stdio\",");
                manifeste.AppendLine("   \"allowed_extensions\": [ \"<FIREFOX_EXTENSION_ID_1>\",\"<FIREFOX_EXTENSION_ID_2>\" ]");
                manifeste.AppendLine("}");
                try
                {
                    File.WriteAllText(fichierManifesteFirefox, manifeste.ToString());
                    LogHelper.Info("Création du fichier de manifeste Firefox terminée avec succès");
                }
                catch (Exception ex)
                {
                    LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture du fichier de manifeste : " + ex.Message + ex.StackTrace);
                    Console.WriteLine("InitialiserConnecteur > Erreur lors de l'écriture du fichier de manifeste : " + ex.Message + ex.StackTrace);
                    installationReussie = false;
                }

                string fichierVersion = Path.Combine(repertoireCourant, "version.txt");
                try
                {
                    string version = VersionExecutable;
                    // Written only when absent, so a version.txt from an earlier install keeps its
                    // old content.
                    if (!File.Exists(fichierVersion))
                    {
                        File.WriteAllText(fichierVersion, version);
                        LogHelper.Info("Création du fichier de version terminée avec succès (Version = " + version + ")");
                    }
                    else
                    {
                        LogHelper.Info("Fichier de version déjà présent, écriture du fichier non requise");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture du fichier de version : " + ex.Message + ex.StackTrace);
                    Console.WriteLine("InitialiserConnecteur > Erreur lors de l'écriture du fichier de version : " + ex.Message + ex.StackTrace);
                    installationReussie = false;
                }

                LogHelper.Info("Création de la clé registre ...");
                try
                {
                    // Missing sub-keys are created one level at a time under HKCU, so only the
                    // current user is registered and no elevation is needed. The host key's
                    // default value is then set to the manifest's full path, which is where the
                    // browser looks it up.
                    if (!ToolsNS.Tools.RegistryKeyExists("HKCU", @"Software\Google\Chrome", "NativeMessagingHosts"))
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\Google\Chrome\NativeMessagingHosts");
                    }
                    if (!ToolsNS.Tools.RegistryKeyExists("HKCU", @"Software\Google\Chrome\NativeMessagingHosts", "fr.jalmera.quavitro.host"))
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\Google\Chrome\NativeMessagingHosts\fr.jalmera.quavitro.host");
                    }
                    // Opened with true to get a writable key, because the value is set on it next.
                    RegistryKey cleChrome = Registry.CurrentUser.OpenSubKey(@"Software\Google\Chrome\NativeMessagingHosts\fr.jalmera.quavitro.host", true);
                    // An empty value name sets the key's default (unnamed) value.
                    cleChrome.SetValue("", fichierManifesteChrome, RegistryValueKind.String);
                    cleChrome.Close();
                    LogHelper.Info("Création de la clé registre Chrome terminée avec succès");

                    // Firefox reads Software\Mozilla\NativeMessagingHosts\<host name>, so the
                    // Mozilla key itself may need creating before its children.
                    if (!ToolsNS.Tools.RegistryKeyExists("HKCU", "Software", "Mozilla"))
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\Mozilla");
                    }
                    if (!ToolsNS.Tools.RegistryKeyExists("HKCU", @"Software\Mozilla", "NativeMessagingHosts"))
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\Mozilla\NativeMessagingHosts");
                    }
                    if (!ToolsNS.Tools.RegistryKeyExists("HKCU", @"Software\Mozilla\NativeMessagingHosts", "fr.jalmera.quavitro.host"))
                    {
                        Registry.CurrentUser.CreateSubKey(@"Software\Mozilla\NativeMessagingHosts\fr.jalmera.quavitro.host");
                    }
                    RegistryKey cleFirefox = Registry.CurrentUser.OpenSubKey(@"Software\Mozilla\NativeMessagingHosts\fr.jalmera.quavitro.host", true);
                    cleFirefox.SetValue("", fichierManifesteFirefox, RegistryValueKind.String);
                    cleFirefox.Close();
                    LogHelper.Info("Création de la clé registre Firefox terminée avec succès");
                }
                catch (Exception ex)
                {
                    LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture de la clé de registre : " + ex.Message + ex.StackTrace);
                    Console.WriteLine("InitialiserConnecteur > Erreur lors de l'écriture de la clé de registre : " + ex.Message + ex.StackTrace);
                    installationReussie = false;
                }

                try
                {
                    // On failure, FormExeAJour is shown with false on every run. On success it is
                    // shown with true only once: alreadyinstalled.txt is written just before the
                    // first success dialog, and later runs find it and skip the dialog.
                    if (!installationReussie)
                    {
                        using (FormExeAJour formExeAJour = new FormExeAJour(installationReussie))
                        {
                            try
                            {
                                formExeAJour.Load += delegate (object sender, EventArgs e) { (sender as FormExeAJour).Visible = true; };
                                formExeAJour.ShowDialog();
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Error("Erreur lors de l'affichage de la form : " + ex.Message + ex.StackTrace);
                            }
                        }
                    }
                    else
                    {
                        bool dejaInstalle = false;
                        string fichierInstallation = Path.Combine(repertoireCourant, "alreadyinstalled.txt");
                        if (File.Exists(fichierInstallation))
                        {
                            dejaInstalle = true;
                        }
                        if (!dejaInstalle)
                        {
                            // The marker holds the install time as day/month/year and 24-hour
                            // time; later runs only check that the file exists.
                            File.WriteAllText(fichierInstallation, "Installé le " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                            using (FormExeAJour formExeAJour = new FormExeAJour(installationReussie))
                            {
                                formExeAJour.Load += delegate (object sender, EventArgs e) { (sender as FormExeAJour).Visible = true; };
                                formExeAJour.ShowDialog();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Erreur lors de la création de la form : " + ex.Message + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("InitialiserConnecteur > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// On a Mac both browsers read per-user manifests under Library/Application Support, Chrome
        /// in Google/Chrome/NativeMessagingHosts and Firefox in Mozilla/NativeMessagingHosts, taken
        /// here from the SpecialFolder.Personal folder.
        /// </summary>
        static void InitialiserConnecteur_OSX()
        {
            string support = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Application Support");
            InitialiserConnecteur_Unix(Path.Combine(support, "Google", "Chrome", "NativeMessagingHosts"), Path.Combine(support, "Mozilla", "NativeMessagingHosts"));
        }
        /// <summary>
        /// On Linux Chrome reads manifests from .config/google-chrome/NativeMessagingHosts and
        /// Firefox from .mozilla/native-messaging-hosts, both under the SpecialFolder.Personal
        /// folder.
        /// </summary>
        static void InitialiserConnecteur_Linux()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            InitialiserConnecteur_Unix(Path.Combine(home, ".config", "google-chrome", "NativeMessagingHosts"), Path.Combine(home, ".mozilla", "native-messaging-hosts"));
        }

        /// <summary>
        /// As InitialiserConnecteur_Windows, but Chrome and Firefox read the manifests from per-user folders
        /// (no registry) and want the host's absolute path.
        /// </summary>
        static void InitialiserConnecteur_Unix(string dossierChrome, string dossierFirefox)
        {
            // Each manifest file is named after the host with .json, because these browsers locate
            // a host by that file name. The path inside is absolute, built from the current
            // directory.
            string repertoireCourant = Directory.GetCurrentDirectory();
            bool installationReussie = true;
            string chemin = Path.Combine(repertoireCourant, "ChromeQUAVITROConnector.exe");
            // Json.NET writes each anonymous object's property names as they are spelled, so
            // allowed_origins, allowed_extensions and the other fields become the manifest keys
            // exactly.
            var manifestes = new Dictionary<string, object>
            {
                { Path.Combine(dossierChrome, "fr.jalmera.quavitro.host.json"), new { allowed_origins = new[] { "chrome-extension://<CHROME_EXTENSION_ID_1>/", "chrome-extension://<CHROME_EXTENSION_ID_2>/", "chrome-extension://<CHROME_EXTENSION_ID_3>/", "chrome-extension://<CHROME_EXTENSION_ID_4>/" },
                    description = "fr.jalmera.quavitro.host", name = "fr.jalmera.quavitro.host", path = chemin, type = "stdio" } },
                { Path.Combine(dossierFirefox, "fr.jalmera.quavitro.host.json"), new { description = "fr.jalmera.quavitro.host", name = "fr.jalmera.quavitro.host", path = chemin, type = "stdio",
                    allowed_extensions = new[] { "<FIREFOX_EXTENSION_ID_1>", "<FIREFOX_EXTENSION_ID_2>" } } }
            };
            try
            {
                // CreateDirectory does nothing when the folder already exists, so no existence
                // check is needed here or for the browser folders.
                Directory.CreateDirectory(Path.Combine(repertoireCourant, "log"));
                LogHelper.Info("Initialisation du connecteur ...");
                foreach (var manifeste in manifestes)
                {
                    try
                    {
                        // The browser's host folder may be missing, so it is created before the
                        // write. Each manifest succeeds or fails on its own, and one failure does
                        // not skip the other.
                        Directory.CreateDirectory(Path.GetDirectoryName(manifeste.Key));
                        File.WriteAllText(manifeste.Key, JsonConvert.SerializeObject(manifeste.Value, Formatting.Indented));
                        LogHelper.Info("Création du fichier de manifeste " + manifeste.Key + " terminée avec succès");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture du fichier de manifeste : " + ex.Message + ex.StackTrace);
                        installationReussie = false;
                    }
                }
                try
                {
                    string fichierVersion = Path.Combine(repertoireCourant, "version.txt");
                    if (!File.Exists(fichierVersion))
                    {
                        File.WriteAllText(fichierVersion, VersionExecutable);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("InitialiserConnecteur > Erreur lors de l'écriture du fichier de version : " + ex.Message + ex.StackTrace);
                    installationReussie = false;
                }

                string fichierInstallation = Path.Combine(repertoireCourant, "alreadyinstalled.txt");
                // An already-installed, successful run returns without any dialog. Otherwise the
                // marker is written only on success, and FormExeAJour shows the outcome, so a
                // failing registration shows it on every run.
                if (installationReussie && File.Exists(fichierInstallation))
                {
                    return;
                }
                if (installationReussie)
                {
                    File.WriteAllText(fichierInstallation, "Installé le " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                }
                using (FormExeAJour formExeAJour = new FormExeAJour(installationReussie))
                {
                    formExeAJour.Load += delegate (object sender, EventArgs e) { (sender as FormExeAJour).Visible = true; };
                    formExeAJour.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("InitialiserConnecteur > Erreur > " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches to the per-platform registration; on any other platform nothing is registered
        /// and only the two log lines are written.
        /// </summary>
        static void InitialiserConnecteur()
        {
            LogHelper.Info("Initialisation du connecteur");
            switch (PlatformHelper.RunningPlatform())
            {
                case Platform.Windows:
                    InitialiserConnecteur_Windows();
                    break;
                case Platform.Mac:
                    InitialiserConnecteur_OSX();
                    break;
                case Platform.Linux:
                    InitialiserConnecteur_Linux();
                    break;
            }
            LogHelper.Info("Fin initialisation du connecteur");
        }

        /// <summary>
        /// Chooses which fixed request Tester builds.
        /// </summary>
        public enum EnumTypeTest
        {
            None,
            TestAuthentification,
            TestSignature,
            TestGetJsonListeCertificats,
            APropos,

        }
        /// <summary>
        /// Builds a fixed JSON request for the chosen test and hands it to LancerTests, which feeds
        /// it to OpenStandardStreamIn in place of standard input. Anonymous-object property names
        /// become the JSON keys, and EnumActions values are sent by name so Enum.Parse maps them
        /// back. None or an unlisted value does nothing.
        /// </summary>
        static void Tester(EnumTypeTest enumTypeTest)
        {
            switch (enumTypeTest)
            {
                case EnumTypeTest.APropos:
                    LancerTests(JsonConvert.SerializeObject(
                        new
                        {
                            action = EnumActions.ShowAPropos.ToString(),
                        }));
                    break;
                case EnumTypeTest.TestGetJsonListeCertificats:
                    LancerTests(JsonConvert.SerializeObject(
                        new
                        {
                            infraApi =
                            "Certinomis",
                            action = EnumActions.GetJsonListeCertificats.ToString()
                        }));
                    break;
                case EnumTypeTest.TestAuthentification:
                    LancerTests(JsonConvert.SerializeObject(
                        new
                        {
                            infraApi = "Certinomis",
                            action = EnumActions.AuthentifierUtilisateur.ToString(),
                            dataToSign = "OXfDLMfTvTj6NbLzxylzFCLkBcEfTQsGrHN6b4VGcdKDnHg_DBVelF_NJLVFNJbn5xGktQwoI80SbvHd7O3kGrrW40UIp9bDhBl6LR1lcVA1",
                            x509Cert = "",
                            dataHtmlB64 = "PCFET0NUWVBFIGh0bWw+PGh0bWw+PGhlYWQ+PG1ldGEgY2hhcnNldD0nVVRGLTgnPjx0aXRsZT5Eb2N1bWVudCDDoCBzaWduZXI8L3RpdGxlPjxzdHlsZSB0eXBlPSd0ZXh0L2Nzcyc+IGh0bWwsIGJvZHl7Zm9udC1mYW1pbHk6IFNlZ29lIFVJIExpZ2h0LFNlZ29lIFVJOyBmb250LXdlaWdodDogNTAwOyBmb250LXNpemU6MTRweDsgaGVpZ2h0OjEwMCU7IHdpZHRoOjEwMCU7IG1hcmdpbjogMCBhdXRvO30gLmNhcmQtZmlsZXtwb3NpdGlvbjpyZWxhdGl2ZTt3aWR0aDoyNzVweDttYXJnaW46MjBweDtwYWRkaW5nOjA7Ym94LXNoYWRvdzowIDAgNXB4IGdyYXk7ZmxvYXQ6bGVmdDt6LWluZGV4OjE7Ym9yZGVyOjJweCBzb2xpZCB3aGl0ZTt9IC5jb250ZW50LWNhcmQtZmlsZXtib3JkZXItbGVmdDo4cHggc29saWQgIzAwNzJjNjtwYWRkaW5nOjVweCA3cHg7YmFja2dyb3VuZDojZjBmMGYwO3Bvc2l0aW9uOnJlbGF0aXZlO3otaW5kZXg6Mjt9IC5jb250ZW50LWNhcmQtZmlsZTpob3ZlcntiYWNrZ3JvdW5kOiNjMWMxYzE7fSAubnVtZXJvY29tcHRle2ZvbnQtc2l6ZToxMnB4O2ZvbnQtd2VpZ2h0OjgwMDt9IC5kZXRhaWxzLWNhcmR7cG9zaXRpb246IGFic29sdXRlO29wYWNpdHk6MDsvKiBJRSA4ICovLW1zLWZpbHRlcjogInByb2dpZDpEWEltYWdlVHJhbnNmb3JtLk1pY3Jvc29mdC5BbHBoYShPcGFjaXR5PTApIjsvKiBJRSA1LTcgKi9maWx0ZXI6IGFscGhhKG9wYWNpdHk9MCk7dG9wOiAwO2JhY2tncm91bmQ6ICMwMDcyYzY7d2lkdGg6IDEwMCU7aGVpZ2h0OiAxMDAlO3BhZGRpbmc6IDBweDtjb2xvcjogd2hpdGU7ei1pbmRleDoxO21hcmdpbi10b3A6LTQwcHg7dHJhbnNpdGlvbjphbGwgLjNzO292ZXJmbG93OmF1dG87fSAuY2FyZC1maWxlOmhvdmVyIC5kZXRhaWxzLWNhcmR7ei1pbmRleDozO29wYWNpdHk6MTsvKiBJRSA4ICovLW1zLWZpbHRlcjogInByb2dpZDpEWEltYWdlVHJhbnNmb3JtLk1pY3Jvc29mdC5BbHBoYShPcGFjaXR5PTEwMCkiOy8qIElFIDUtNyAqL2ZpbHRlcjogYWxwaGEob3BhY2l0eT0xMDApO21hcmdpbi10b3A6MHB4O30gI2ltZy1zaWdue3Bvc2l0aW9uOmFic29sdXRlO2JvdHRvbTowO3JpZ2h0OjA7ei1pbmRleDowO308L3N0eWxlPjwvaGVhZD48Ym9keT48ZGl2IHN0eWxlPSd0ZXh0LWFsaWduOmNlbnRlcjttYXJnaW46MTBweCAwcHg7Jz48c21hbGw+PGI+TkIgOiBBZmluIGRlIGZpbmFsaXNlciBsJ2FjdGl2YXRpb24sIGxlIGNvZGUgUElOIGRlIHZvdHJlIGNsw6kgdm91cyBzZXJhIGRlbWFuZMOpLjwvYj48L3NtYWxsPjwvZGl2PjxoMiBzdHlsZT0nZm9udC1zaXplOjI0cHg7Zm9udC13ZWlnaHQ6MzAwO21hcmdpbjowcHg7cGFkZGluZzo0cHggMTJweDtiYWNrZ3JvdW5kOiMwMDcyYzY7Y29sb3I6d2hpdGU7Jz5VbiBiw6luw6lmaWNpYWlyZSDDoCBhY3RpdmVyPC9oMj48ZGl2IGNsYXNzPSdjYXJkLWZpbGUnPjxkaXYgY2xhc3M9J2NvbnRlbnQtY2FyZC1maWxlJz48aDMgc3R5bGU9J3RleHQtYWxpZ246Y2VudGVyOyBtYXJnaW46MCAwIDVweCAwOycgdGl0bGU9J0FsZXhpcyc+PGI+QUxFWElTPC9iPjwvaDM+PGRpdiBzdHlsZT0nY29sb3I6IzQ0NCc+PGRpdj48c21hbGwgdGl0bGU9J0ZJRE8gUkVDRVRURSc+U29jacOpdMOpIDogRklETyBSRUNFVFRFPC9zbWFsbD48L2Rpdj48ZGl2PjxzbWFsbCB0aXRsZT0nQkFOUVVFIFBPUFVMQUlSRSBSSVZFUyBERSBQQVJJUyc+Q29tcHRlIDogQkFOUVVFIFBPUFVMQUlSRSBSSVZFUyBERS4uLjwvc21hbGw+PC9kaXY+PC9kaXY+PHRhYmxlPjx0cj48dGQ+PGltZyBzcmM9J2h0dHBzOi8vc3VpdGVlbnRyZXByaXNlLmJhbnF1ZXBvcHVsYWlyZS5mci9Db250ZW50L0ltYWdlcy9GbGFnLTMyL2ZyLnBuZycgc3R5bGU9J21hcmdpbjowIDVweDtoZWlnaHQ6MjBweDtkaXNwbGF5OmJsb2NrOycgYWx0PSdGUicgLz48L3RkPjx0ZD48c3BhbiBjbGFzcz0nbnVtZXJvY29tcHRlJz5GUjc2IDEwMjAgNzAwMCAwMTI4IDQ4MzMgNjMzNyAzNTM8L3NwYW4+PC90ZD48L3RyPjwvdGFibGU+PC9kaXY+PC9kaXY+PGRpdiBzdHlsZT0nY2xlYXI6Ym90aDsnPjwvZGl2PjwvYm9keT48L2h0bWw+",
                            labelBoutons = "Activer;Annuler",
                            couleurBoutons = "",
                            modeAuth = "CYBER",
                            couleurTexteBoutons = "#C50C1F"
                        }));
                    break;
                case EnumTypeTest.TestSignature:
                    LancerTests(JsonConvert.SerializeObject(
                        new
                        {
                            infraApi = "CERTINOMIS",
                            action = EnumActions.Signer.ToString(),
                            dataToSign = "OXfDLMfTvTj6NbLzxylzFCLkBcEfTQsGrHN6b4VGcdKDnHg_DBVelF_NJLVFNJbn5xGktQwoI80SbvHd7O3kGrrW40UIp9bDhBl6LR1lcVA1",
                            x509Cert = "MIIGxzCCBK+gAwIBAgIQBUU1k/NBpTwZeXK4VKedRjANBgkqhkiG9w0BAQsFADBfMQswCQYDVQQGEwJGUjETMBEGA1UEChMKQ2VydGlub21pczEYMBYGA1UEYRMPTlRSRlItNDMzOTk4OTAzMSEwHwYDVQQDExhDZXJ0aW5vbWlzIC0gUHJpbWUgQ0EgRzIwHhcNMjIwNTExMTIwMzIyWhcNMjUwNTEwMTIwMzIyWjBxMQswCQYDVQQGEwJGUjEOMAwGA1UEBAwFUkFPVUwxDTALBgNVBCoMBFlBTk4xLjAsBgNVBAUTJXg5ODVlNGRlOS02Yjk5LTQxODQtODM2Ny0wNWI3Zjc2ZWJlMjQxEzARBgNVBAMMCllBTk4gUkFPVUwwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDvUp9zKBNK7hN0cQ6XREDg5R+RbX1c52PnUmv5noy941oB9aMp9fyIg57QjcGcUWFNqjelZMy40MYZiKA5IDocO04nWB7cBTN+NG22DUXJ9l+NrwYOPN8+fark7e+CTQPEAtSFQVZrsxX6swrOhLaWNreDPdpj6lSp/bRHELpfrp5ZpMB7FwuInOzfn57HnVln46OeXhoeFMi9WgxOxyxkUosuossLzEoD83MJzZX+aey1qIY2N724tp36xqOTJ2DhUydIeQzEKuvSPK7WrVvcvaODnMJO3zLlAfizee3hKQNyCjmAZAnBPAr5jpkLKiFhRNTOTDclQCCxceWDbYgpAgMBAAGjggJrMIICZzAMBgNVHRMBAf8EAjAAMB8GA1UdIwQYMBaAFJ9AS26DP35z3ursUWlGF5EAtGm5MH4GCCsGAQUFBwEBBHIwcDBBBggrBgEFBQcwAoY1aHR0cHM6Ly93d3cuY2VydGlub21pcy5jb20vcHVibGkvY2VyL2FjLWVqYi1wcmltZS5jZXIwKwYIKwYBBQUHMAGGH2h0dHA6Ly9vY3NwLXBraS5jZXJ0aW5vbWlzLmNvbS8wHwYDVR0RBBgwFoEUcmFvdWwueWFubkBnbWFpbC5jb20wbQYDVR0gBGYwZDAJBgcEAIvsQAECMFcGCiqBegFWAgYGKAEwSTBHBggrBgEFBQcCARY7aHR0cHM6Ly93d3cuY2VydGlub21pcy5mci9kb2N1bWVudHMtZXQtbGllbnMvbm9zLXBvbGl0aXF1ZXMwEwYDVR0lBAwwCgYIKwYBBQUHAwQwgZ8GCCsGAQUFBwEDBIGSMIGPMAgGBgQAjkYBATAIBgYEAI5GAQQwEwYGBACORgEGMAkGBwQAjkYBBgEwZAYGBACORgEFMFowWBZSaHR0cHM6Ly93d3cuY2VydGlub21pcy5mci9kb2N1bWVudHMtZXQtbGllbnMvbm9zLWNvbmRpdGlvbnMtZ2VuZXJhbGVzLWR1dGlsaXNhdGlvbhMCZW4wQAYDVR0fBDkwNzA1oDOgMYYvaHR0cHM6Ly93d3cuY2VydGlub21pcy5jb20vY3JsL2FjLWVqYi1wcmltZS5jcmwwHQYDVR0OBBYEFDG5u0JvHxco+08zgHl/tXwgBAaXMA4GA1UdDwEB/wQEAwIGQDANBgkqhkiG9w0BAQsFAAOCAgEAsLPRFz2ru/olfIL0O6sTQI0vRmKACb12PRHwsCgiOTlaLPfifwzsnSBJ2ApqybSWYKVKlo6Ebwgo9jtFWTq1QiVB1ancK4jQqLUTQV3+mPhw9cLt1x+xcTANyr5c+0yPUBnCVRbGGgiSCX+n5yNInR2mYScuWsyPMu1iyLi0HOeVCD8yHvUc5Javv/5bqhKESC+qdL28J+hB7PAG2tmzDvTv/pDr3q1eSP9v7QhNtujsyk8O7CV6BagdQiw3AtTWoXuQtGFZ/TY02or0GVs/ybNz8Xucyp6tloPzRmOjUCn3+4M7GPFt+8/yfT0eFFes1Fg79UrXchwOtrg0THIiYVWnutbmcRNgd+uFTN3liUrE8SsHT9Pm1jrd11/WabO2uJgWh66YWPiNSA6fyVKpoi1fscVe9VbEPfmjitQbf8gzTCwrlnsQldFsgIxufx0f9YyGGkDyyUAegMXDJAvRfjUtResct+c5dCjQzKVMrWQajnvb5F6ug2V5p+aJpGcXKSPRzEjcqf3Xx97sv+EBk1ihy3yQPAruVKj4/c+pNHscnZ8H3YxcAQsefoFVo517WFWfT1klufIQUH51chEEyg0yQgsBSBX6MKQY6NCQdW/HZ3dKLSUExg/JROm8FfV9nkJYYcDOQnaCj5qUumDeQqEbWooj+iLLwm2dCMPj22Q=",
                            dataHtmlB64 = "PCFET0NUWVBFIGh0bWw+PGh0bWw+PGhlYWQ+PG1ldGEgY2hhcnNldD0nVVRGLTgnPjx0aXRsZT5Eb2N1bWVudCDDoCBzaWduZXI8L3RpdGxlPjxzdHlsZSB0eXBlPSd0ZXh0L2Nzcyc+IGh0bWwsIGJvZHl7Zm9udC1mYW1pbHk6IE9wZW4gU2FucywgVWJ1bnR1OyBmb250LXdlaWdodDogNTAwOyBmb250LXNpemU6MTRweDsgaGVpZ2h0OjEwMCU7IHdpZHRoOjEwMCU7IG1hcmdpbjogMCBhdXRvO30gLmNhcmQtZmlsZXtwb3NpdGlvbjpyZWxhdGl2ZTt3aWR0aDoyNzVweDttYXJnaW46MjBweDtwYWRkaW5nOjA7Ym94LXNoYWRvdzowIDAgNXB4IGdyYXk7ZmxvYXQ6bGVmdDt6LWluZGV4OjE7Ym9yZGVyOjJweCBzb2xpZCB3aGl0ZTt9IC5jb250ZW50LWNhcmQtZmlsZXtib3JkZXItbGVmdDo4cHggc29saWQgIzAwNzJjNjtwYWRkaW5nOjVweCA3cHg7YmFja2dyb3VuZDojZjBmMGYwO3Bvc2l0aW9uOnJlbGF0aXZlO3otaW5kZXg6Mjt9IC5jb250ZW50LWNhcmQtZmlsZTpob3ZlcntiYWNrZ3JvdW5kOiNjMWMxYzE7fSAubnVtZXJvY29tcHRle2ZvbnQtc2l6ZToxMnB4O2ZvbnQtd2VpZ2h0OjgwMDt9IC5kZXRhaWxzLWNhcmR7cG9zaXRpb246IGFic29sdXRlO29wYWNpdHk6MDsvKiBJRSA4ICovLW1zLWZpbHRlcjogInByb2dpZDpEWEltYWdlVHJhbnNmb3JtLk1pY3Jvc29mdC5BbHBoYShPcGFjaXR5PTApIjsvKiBJRSA1LTcgKi9maWx0ZXI6IGFscGhhKG9wYWNpdHk9MCk7dG9wOiAwO2JhY2tncm91bmQ6ICMwMDcyYzY7d2lkdGg6IDEwMCU7aGVpZ2h0OiAxMDAlO3BhZGRpbmc6IDBweDtjb2xvcjogd2hpdGU7ei1pbmRleDoxO21hcmdpbi10b3A6LTQwcHg7dHJhbnNpdGlvbjphbGwgLjNzO292ZXJmbG93OmF1dG87fSAuY2FyZC1maWxlOmhvdmVyIC5kZXRhaWxzLWNhcmR7ei1pbmRleDozO29wYWNpdHk6MTsvKiBJRSA4ICovLW1zLWZpbHRlcjogInByb2dpZDpEWEltYWdlVHJhbnNmb3JtLk1pY3Jvc29mdC5BbHBoYShPcGFjaXR5PTEwMCkiOy8qIElFIDUtNyAqL2ZpbHRlcjogYWxwaGEob3BhY2l0eT0xMDApO21hcmdpbi10b3A6MHB4O30gI2ltZy1zaWdue3Bvc2l0aW9uOmFic29sdXRlO2JvdHRvbTowO3JpZ2h0OjA7ei1pbmRleDowO308L3N0eWxlPjwvaGVhZD48Ym9keT48aDEgc3R5bGU9J2ZvbnQtc2l6ZToyNHB4O2ZvbnQtd2VpZ2h0OjMwMDttYXJnaW46MHB4O3BhZGRpbmc6NXB4IDE0cHg7YmFja2dyb3VuZDojMDA3MmM2O2NvbG9yOndoaXRlOyc+VW4gZmljaGllciDDoCBzaWduZXIgOjwvaDE+PGRpdiBjbGFzcz0nY2FyZC1maWxlJz48ZGl2IGNsYXNzPSdjb250ZW50LWNhcmQtZmlsZSc+PGRpdiBzdHlsZT0ndGV4dC1hbGlnbjpyaWdodDsgZm9udC1zaXplOjEwcHg7IGNvbG9yOiMwMDcyYzY7Jz5Ew6l0YWlsczwvZGl2PjxoMyBzdHlsZT0ndGV4dC1hbGlnbjpjZW50ZXI7IG1hcmdpbjowIDAgNXB4IDA7Jz48Yj5BREVNTyAtIENQVCBCUFJJIDEgLS4uLjwvYj48YnIvPjxzcGFuIHN0eWxlPSdmb250LXNpemU6IDEzcHg7Zm9udC13ZWlnaHQ6MzAwcHg7Jz5WaXJlbWVudCBTRVBBPC9zcGFuPjwvaDM+PGRpdiBzdHlsZT0nY29sb3I6IzQ0NCc+PHNtYWxsPsOJbWV0dGV1ciA6IDwvc21hbGw+PGJyLz48c3Bhbj5BREVNTzwvc3Bhbj48YnIvPjxzcGFuIHRpdGxlPSdCQU5RVUUgUE9QVUxBSVJFIFJJVi4uLic+QkFOUVVFIFBPUFVMQUlSRSBSSVYuLi48L3NwYW4+PC9kaXY+PGRpdiBzdHlsZT0ndGV4dC1hbGlnbjpyaWdodDttYXJnaW46NXB4Oyc+PHNtYWxsPiAoMSBvcMOpcmF0aW9uKSA8L3NtYWxsPjxiPjIsMDAgRVVSPC9iPjwvZGl2PjwvZGl2PiA8ZGl2IGNsYXNzPSdkZXRhaWxzLWNhcmQnPjxkaXYgc3R5bGU9J3BhZGRpbmc6NXB4IDEwcHg7Jz48ZGl2IHN0eWxlPSd0ZXh0LWFsaWduOmNlbnRlcjsnPjxiPkTDqXRhaWxzIGZpY2hpZXI8L2I+PC9kaXY+PHRhYmxlIHN0eWxlPSd3aWR0aDo5NSU7IGZvbnQtc2l6ZTogMTBweDsnPjx0ciBzdHlsZT0nZm9udC1zdHlsZTppdGFsaWM7Jz48dGQ+RGVzdGluYXRhaXJlPC90ZD48dGQ+UGF5czwvdGQ+PHRkIHN0eWxlPSd0ZXh0LWFsaWduOnJpZ2h0Oyc+TW9udGFudDwvdGQ+PC90cj48dHI+PHRkIHRpdGxlPSdBIENMSU1BMic+QSBDTElNQTI8L3RkPjx0ZD48c21hbGw+KEZSKTwvc21hbGw+PC90ZD48dGQgdGl0bGU9J051bcOpcm8gZGUgY29tcHRlIDogRlI3NiAxNDYyIDg5NjMgODEyMCA0OTI3IDkxNTEgMjUxJyBzdHlsZT0ndGV4dC1hbGlnbjpyaWdodDsnPjIsMDAgRVVSPC90ZD48L3RyPjwvdGFibGU+PC9kaXY+PC9kaXY+PC9kaXY+PGRpdiBzdHlsZT0nY2xlYXI6Ym90aDsnPjwvZGl2PjwvYm9keT48L2h0bWw+",
                            labelBoutons = "Signer;Annuler",
                            dataHtmlB64WithDetails = "DQo8IURPQ1RZUEUgaHRtbD4NCjxzdHlsZT4NCmJvZHksaHRtbHtmb250LWZhbWlseTpPcGVuIFNhbnMsIFVidW50dTtmb250LXNpemU6MTRweDtoZWlnaHQ6MTAwJTt3aWR0aDo5NSU7bWFyZ2luOjAgYXV0bztwYWRkaW5nLXRvcDo1cHh9LmJvZHkgLmJvZHlJbmZve2Rpc3BsYXk6YmxvY2s7d2lkdGg6NjUwcHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldHttYXJnaW46MCBhdXRvO2JvcmRlcjoxcHggc29saWQgIzAwNzJjNn0uYm9keSAuYm9keUluZm8gLlN1amV0IC5oZWFkZXJTdWpldHtvdmVyZmxvdzphdXRvO2JhY2tncm91bmQ6I0U1RTVFNTtib3JkZXI6MXB4IHNvbGlkICNFNUU1RTU7Zm9udC1zaXplOjE0cHg7cGFkZGluZzo1cHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuaGVhZGVyU3VqZXQgLmFycm93e2Zsb2F0OmxlZnQ7d2lkdGg6NSU7Zm9udC1zaXplOjE2cHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuaGVhZGVyU3VqZXQgLmFycm93IGltZ3ttYXgtd2lkdGg6MThweDttYXgtaGVpZ2h0OjE4cHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuaGVhZGVyU3VqZXQgLnNvY2lldGV7ZmxvYXQ6bGVmdDttaW4td2lkdGg6OTBweDttYXgtd2lkdGg6NDIlO21hcmdpbi1yaWdodDoxMHB4fS5ib2R5IC5ib2R5SW5mbyAuU3VqZXQgLmhlYWRlclN1amV0IC5jb21wdGV7ZmxvYXQ6bGVmdDt3aWR0aDoxNSV9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuaGVhZGVyU3VqZXQgLnR5cGV7ZmxvYXQ6bGVmdDt3aWR0aDoxNSU7bGluZS1oZWlnaHQ6MTlweH0uYm9keSAuYm9keUluZm8gLlN1amV0IC5oZWFkZXJTdWpldCAudHlwZSBzcGFue2ZvbnQtc2l6ZToxMnB4fS5ib2R5IC5ib2R5SW5mbyAuU3VqZXQgLmhlYWRlclN1amV0IC5tb250YW50VG90YWx7ZmxvYXQ6cmlnaHQ7d2lkdGg6MzUlO3RleHQtYWxpZ246cmlnaHR9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuaGVhZGVyU3VqZXQgLm1vbnRhbnRUb3RhbCBzcGFue2ZvbnQtd2VpZ2h0OjUwMH0uYm9keSAuYm9keUluZm8gLlN1amV0IC5ib2R5U3VqZXR7b3ZlcmZsb3c6aGlkZGVufS5ib2R5IC5ib2R5SW5mbyAuU3VqZXQgLmJvZHlTdWpldCAuYm9keVN1amV0SW5mb3toZWlnaHQ6MjNweDt3aWR0aDoxMDAlO3BhZGRpbmc6NXB4IDB9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuYm9keVN1amV0IC5ib2R5U3VqZXRJbmZvLnBhaXJle2JhY2tncm91bmQ6I2YxZjFmMX0uYm9keSAuYm9keUluZm8gLlN1amV0IC5ib2R5U3VqZXQgLmJvZHlTdWpldEluZm8uaW1wYWlyZXtiYWNrZ3JvdW5kOiNFREVERUR9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuYm9keVN1amV0IC5ib2R5U3VqZXRJbmZvIC5mbGFne2Zsb2F0OmxlZnQ7d2lkdGg6MzJweDtoZWlnaHQ6MjBweDtwb3NpdGlvbjpyZWxhdGl2ZTtsZWZ0OjVweDtib3R0b206MnB4O21hcmdpbi1yaWdodDo1cHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuYm9keVN1amV0IC5ib2R5U3VqZXRJbmZvIC5mbGFnIGltZ3ttYXgtd2lkdGg6MjRweDttYXgtaGVpZ2h0OjI0cHh9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuYm9keVN1amV0IC5ib2R5U3VqZXRJbmZvIC5kZXN0aW5hdGFpcmV7ZmxvYXQ6bGVmdDt3aWR0aDozMyV9LmJvZHkgLmJvZHlJbmZvIC5TdWpldCAuYm9keVN1amV0IC5ib2R5U3VqZXRJbmZvIC5sYk9wZXtmbG9hdDpsZWZ0O3dpZHRoOjE2NnB4fS5ib2R5IC5ib2R5SW5mbyAuU3VqZXQgLmJvZHlTdWpldCAuYm9keVN1amV0SW5mbyAubW9udGFudHtmbG9hdDpyaWdodDt3aWR0aDozMCU7dGV4dC1hbGlnbjpyaWdodH0uYm9keSAuYm9keUluZm8gLlN1amV0IC5mb290ZXJTdWpldHtoZWlnaHQ6MzBweDtiYWNrZ3JvdW5kOiNFNUU1RTU7Ym9yZGVyOjFweCBzb2xpZCAjRTVFNUU1O2ZvbnQtc2l6ZToxNHB4O3BhZGRpbmc6NXB4fS5ib2R5IC5ib2R5SW5mbyAuU3VqZXQgLmZvb3RlclN1amV0IC5Ob20uZHUuZmljaGllcntmbG9hdDpsZWZ0O3dpZHRoOjgwJX0uYm9keSAuYm9keUluZm8gLlN1amV0IC5mb290ZXJTdWpldCAubmJPcGV7ZmxvYXQ6cmlnaHQ7dGV4dC1hbGlnbjpyaWdodH0NCjwvc3R5bGU+DQo8ZGl2IGNsYXNzPSJib2R5Ij4NCgk8ZGl2IHN0eWxlPSJ3aWR0aDo2MzBweDtwYWRkaW5nOiAxNXB4IDEwcHg7YmFja2dyb3VuZDogIzAwNzJjNjtmb250LXNpemU6IDIwcHg7Y29sb3I6IHdoaXRlO21hcmdpbjogMCAwIDE1cHggMDsiPg0KCQk8c3Bhbj4NClVuIGZpY2hpZXIgw6Agc2lnbmVyPC9zcGFuPjwvZGl2Pjxicj4NCjxkaXYgc3R5bGU9InRleHQtYWxpZ246Y2VudGVyO21hcmdpbjowIGF1dG87d2lkdGg6NjMwcHg7cGFkZGluZzogNXB4IDEwcHg7YmFja2dyb3VuZDogIzAwNzJjNjtmb250LXNpemU6IDE0cHg7Y29sb3I6IHdoaXRlO21hcmdpbjogMCAwIDAgMDsiPg0KPHNwYW4+RMOpdGFpbHMgZHUgZmljaGllcjwvc3Bhbj4NCjwvZGl2PjxkaXYgY2xhc3M9ImJvZHlJbmZvIj4NCgkJPGRpdiBjbGFzcz0iU3VqZXQiPg0KCQkJPGRpdiBjbGFzcz0iaGVhZGVyU3VqZXQiPg0KCQkJCTxkaXYgY2xhc3M9ImFycm93Ij4NCgkJCQkJPGltZyBzdHlsZT0ibWFyZ2luOjAgNXB4O2hlaWdodDozMHB4O3dpZHRoOjMwcHg7ZGlzcGxheTpibG9jazsiIHNyYz0iaHR0cHM6Ly9leHRlbnNpb25zLnN1aXRlZW50cmVwcmlzZS5icGNlLmZyL0ltYWdlc0Nvbm5lY3RldXIvdmVyc2VtZW50LWJsYWNrLnBuZyIgLz4NCgkJCQk8L2Rpdj4NCgkJCQk8ZGl2IGNsYXNzPSJzb2NpZXRlIiBzdHlsZT0iZm9udC13ZWlnaHQ6Ym9sZCI+DQoJCQkJCTxzcGFuPlZpcmVtZW50PC9zcGFuPg0KCQkJCTwvZGl2Pg0KCQkJCTxkaXYgY2xhc3M9InNvY2lldGUiIHN0eWxlPSJmb250LXdlaWdodDpib2xkIj4NCgkJCQkJPHNwYW4+QURFTU88L3NwYW4+Jm5ic3A7LSZuYnNwOzxzcGFuPkNQVCBCUFJJIDE8L3NwYW4+DQoJCQkJPC9kaXY+DQoJCQkJPGRpdiBjbGFzcz0ibW9udGFudFRvdGFsIiBzdHlsZT0iZm9udC13ZWlnaHQ6Ym9sZCI+DQoJCQkJCTxzcGFuIHN0eWxlPSJmb250LXdlaWdodDpib2xkIj5Nb250YW50IFRvdGFsIDogPC9zcGFuPg0KCQkJCQk8c3BhbiBzdHlsZT0iZm9udC13ZWlnaHQ6Ym9sZCI+MiwwMCDigqw8L3NwYW4+DQoJCQkJPC9kaXY+DQoJCQk8L2Rpdj48ZGl2IGNsYXNzPSJib2R5U3VqZXQiPg0KPGRpdiBjbGFzcz0iYm9keVN1amV0SW5mbyBwYWlyZSI+DQoNCjxkaXYgY2xhc3M9ImRlc3RpbmF0YWlyZSIgc3R5bGU9ImRpc3BsYXk6aW5saW5lO21hcmdpbi1sZWZ0OjEwcHg7Ij4NCjxzcGFuIHN0eWxlPSJ3aGl0ZS1zcGFjZTpub3dyYXA7Ij5BIENMSU1BMjwvc3Bhbj4NCjwvZGl2Pg0KPGRpdiBjbGFzcz0ibGJPcGUiIHN0eWxlPSJkaXNwbGF5OmlubGluZSI+DQo8c3BhbiBzdHlsZT0id2hpdGUtc3BhY2U6bm93cmFwIj4yPC9zcGFuPg0KPC9kaXY+DQo8ZGl2IGNsYXNzPSJtb250YW50IiBzdHlsZT0iZGlzcGxheTppbmxpbmUiPg0KPHNwYW4gc3R5bGU9Im1hcmdpbi1yaWdodDo1cHgiPjIsMDAg4oKsPC9zcGFuPg0KPC9kaXY+DQo8L2Rpdj4NCjxkaXYgY2xhc3M9ImZvb3RlclN1amV0IiA+DQo8c3BhbiBzdHlsZT0ibWFyZ2luLXRvcDo1cHg7bWFyZ2luLWxlZnQ6M3B4O2Zsb2F0OmxlZnQ7d2lkdGg6ODAlIiA+DQpBREVNTyAtIENQVCBCUFJJIDEgLSAwMDc2Ni5TQ1QNCjwvc3Bhbj4NCjxzcGFuIHN0eWxlPSJtYXJnaW4tdG9wOjVweDtmbG9hdDpyaWdodCIgPg0KMSBPcMOpLg0KPC9zcGFuPg0KPC9kaXY+DQo8L2Rpdj4=",
                            couleurBoutons = "#0072c6"
                        }));
                    break;
            }

        }

        /// <summary>
        /// Null or empty input is ignored. Anything else is handled exactly like a browser message,
        /// and the reply still goes to standard output and ends the process.
        /// </summary>
        static void LancerTests(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }
            OpenStandardStreamIn(input);
        }

        /// <summary>
        /// Reads one request and acts on it. Without inputParDefaut it reads a native messaging
        /// frame from stdin: a 4-byte length, then that many bytes of UTF-8 JSON. Fields present in
        /// the JSON overwrite QUAVITROHelper's static state, then the action switch runs and
        /// usually answers through OpenStandardStreamOut. Returns the raw input, or "" after a
        /// handled failure.
        /// </summary>
        private static string OpenStandardStreamIn(string inputParDefaut = "")
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                string input = "";
                StringBuilder stringData = new StringBuilder();

                LogHelper.Info("Lecture des premiers caractères pour obtenir la taille du paquet");
                // Read messages and process them
                if (string.IsNullOrEmpty(inputParDefaut))
                {
                    var stdin = Console.OpenStandardInput();
                    int length = 0;
                    byte[] bytes = new byte[4];
                    // The prefix is in the machine's byte order, and BitConverter reads it the
                    // same way: on a little-endian machine the bytes 1A 00 00 00 give 26, so 26
                    // more bytes follow.
                    stdin.Read(bytes, 0, 4);
                    length = System.BitConverter.ToInt32(bytes, 0);
                    byte[] message = new byte[length];
                    // Exactly length bytes are taken, one ReadByte call each, and the buffer is
                    // sized from the prefix before reading.
                    for (int i = 0; i < length; i++)
                    {
                        message[i] = (byte)stdin.ReadByte();
                    }
                    input = Encoding.UTF8.GetString(message); // the browser sends UTF-8 JSON
                }
                else
                {
                    input = inputParDefaut;
                }
                sw.Stop();
                LogHelper.Info("Temps passé = " + sw.ElapsedMilliseconds + "ms");
                LogHelper.Info("OpenStandardStreamIn > length input = " + input.Length);
                // The cast needs a JSON object. An array throws an InvalidCastException outside
                // the inner try, and the literal null gives a null data that fails on the first
                // lookup inside it; both end with ERR_01.
                var data = (JObject)JsonConvert.DeserializeObject(input);

                string strAction = "";
                EnumActions enumAction = EnumActions.None;

                try
                {
                    // A request without an action field is answered with ERR_01 through the catch
                    // below, not with ERR_02.
                    if (data["action"] == null)
                    {
                        throw new Exception("Action manquante");
                    }
                    //--------------------
                    //GET MESSAGE SENDER 
                    //--------------------
                    strAction = (data[JsonInputs.action]).ToString();/*Messsages recus depuis le chrome javascript*/
                    try
                    {
                        // Enum.Parse is case-sensitive here, so "signer" does not match Signer; it
                        // also accepts numeric strings. An unknown name answers ERR_02, which ends
                        // the process before any other field is read.
                        enumAction = (EnumActions)Enum.Parse(typeof(EnumActions), strAction);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("Erreur lors de l'analyse de l'action : " + ex.Message);
                        OpenStandardStreamOut(MessagesRetour.ERR_02_ACTION_UNKOWN);
                    }
                    // Each field below is copied only when present, so an absent key leaves the
                    // value from start-up or config.ini untouched. ToString on a string token
                    // gives its text without quotes.
                    if (data[JsonInputs.codePin] != null)
                    {
                        QUAVITROHelper.CodePin = (data[JsonInputs.codePin]).ToString();
                    }
                    if (data[JsonInputs.dataToSign] != null)
                    {
                        QUAVITROHelper.DataToSign = (data[JsonInputs.dataToSign]).ToString(); /*hash to encrypt with privatencrypt method*/
                    }
                    if (data[JsonInputs.env] != null)
                    {
                        QUAVITROHelper.Env = (data[JsonInputs.env]).ToString();/*Environnement PP PROD REC*/
                    }
                    if (data[JsonInputs.forcerAffichageMac] != null)
                    {
                        QUAVITROHelper.ForcerAffichageMac = (data[JsonInputs.forcerAffichageMac]).ToString(); ;
                    }
                    if (data[JsonInputs.isHash] != null)
                    {
                        QUAVITROHelper.SignHash = ToolsNS.Tools.TransformeCBool((data[JsonInputs.isHash]).ToString());
                    }
                    if (data[JsonInputs.dataHtmlB64] != null)
                    {
                        QUAVITROHelper.DataHtmlB64 = (data[JsonInputs.dataHtmlB64]).ToString();/*HTML B64 to sign*/
                    }
                    if (data[JsonInputs.dataHtmlB64WithDetails] != null)
                    {
                        QUAVITROHelper.DataHtmlB64WithDetails = (data[JsonInputs.dataHtmlB64WithDetails]).ToString();/*HTML B64 to sign*/ ;
                    }
                    if (data[JsonInputs.x509Cert] != null)
                    {
                        QUAVITROHelper.X509Cert = (data[JsonInputs.x509Cert]).ToString();/*X509Cert or public key (for Authentification)*/
                    }
                    // A cheminDll field replaces the library list from the platform defaults and
                    // config.ini.
                    if (data[JsonInputs.cheminDll] != null)
                    {
                        QUAVITROHelper.ListeDLL = (data[JsonInputs.cheminDll]).ToString();
                    }
                    if (data[JsonInputs.mode] != null)
                    {
                        QUAVITROHelper.Mode = (data[JsonInputs.mode]).ToString();
                    }
                    if (data[JsonInputs.filterSerial] != null)
                    {
                        QUAVITROHelper.FilterSerial = (data[JsonInputs.filterSerial]).ToString();
                    }
                    if (data[JsonInputs.hashAlgorithm] != null)
                    {
                        QUAVITROHelper.HashAlgorithm = (data[JsonInputs.hashAlgorithm]).ToString();/*SHA256*/
                    }
                    if (data[JsonInputs.labelBoutons] != null)
                    {
                        QUAVITROHelper.LabelBoutons = (data[JsonInputs.labelBoutons]).ToString();
                    }
                    if (data[JsonInputs.couleurBoutons] != null)
                    {
                        QUAVITROHelper.CouleurBoutons = (data[JsonInputs.couleurBoutons]).ToString();
                    }
                    if (data[JsonInputs.couleurTexteBoutons] != null)
                    {
                        QUAVITROHelper.CouleurTexteBoutons = (data[JsonInputs.couleurTexteBoutons]).ToString();
                    }
                    if (data[JsonInputs.titreFenetre] != null)
                    {
                        QUAVITROHelper.TitreFenetre = (data[JsonInputs.titreFenetre]).ToString();
                    }
                    if (data[JsonInputs.largeurFenetre] != null)
                    {
                        QUAVITROHelper.LargeurFenetre = (data[JsonInputs.largeurFenetre]).ToString();
                    }
                    if (data[JsonInputs.modeAuth] != null)
                    {
                        QUAVITROHelper.ModeAuth = (data[JsonInputs.modeAuth]).ToString();
                    }
                    if (data[JsonInputs.hauteurFenetre] != null)
                    {
                        QUAVITROHelper.HauteurFenetre = (data[JsonInputs.hauteurFenetre]).ToString();
                    }
                    if (data[JsonInputs.csc] != null)
                    {
                        // The provider name is parsed without regard to case, and an empty value
                        // leaves the provider as it was. An unknown name throws, which the catch
                        // of this block turns into ERR_01. A provider other than NONE switches
                        // authentication, signing and certificate listing below to their cloud
                        // paths.
                        var csc = (data[JsonInputs.csc]).ToString();
                        if (!String.IsNullOrEmpty(csc))
                        {
                            ApiHelper.EnumCSCConstructeur csConstructeurs = ApiHelper.EnumCSCConstructeur.NONE;
                            try
                            {
                                csConstructeurs =
                                    (ApiHelper.EnumCSCConstructeur)Enum.Parse(typeof(ApiHelper.EnumCSCConstructeur), csc, true);

                            }
                            catch (Exception ex)
                            {
                                LogQuavitro.MyLog.Error(ex.Message + ex.StackTrace);
                                throw new Exception("ERR_00_CANNOT_PARSE_CSC_CONSTRUCTEUR" +
                                                    " [Csc:" + csc + "]");
                            }

                            QUAVITROHelper.CloudSignatureData.Csc = csConstructeurs;
                        }
                    }

                    if (data[JsonInputs.urlFromB64] != null)
                    {
                        var urlFromB64 = (data[JsonInputs.urlFromB64]).ToString();
                        LogQuavitro.MyLog.Info("[urlFromB64=" + urlFromB64 + "]");
                        if (!String.IsNullOrEmpty(urlFromB64))
                        {
                            // The field carries the caller's host name as base64 UTF-8; invalid
                            // base64 throws and is answered with ERR_01. The decoded name is
                            // matched exactly by GetInfraAPIFromUrl, and the result only fills
                            // InfraAPI while config.ini left it NONE.
                            var urlFrom = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(urlFromB64));
                            LogQuavitro.MyLog.Info("[UrlFrom=" + urlFrom + "]");
                            var apiInfra = GetInfraAPIFromUrl(urlFrom);
                            if (apiInfra != EnumInfra.NONE && QUAVITROHelper.InfraAPI == EnumInfra.NONE)
                            {
                                LogQuavitro.MyLog.Info("[INFRA_API=" + apiInfra + "]");
                                QUAVITROHelper.InfraAPI = apiInfra;
                            }

                        }
                    }

                    if (data[JsonInputs.dureeTimeout] != null)
                    {
                        QUAVITROHelper.DureeTimeout = (data[JsonInputs.dureeTimeout]).ToString();
                        // "0" disables the timeout for this run; any other value is milliseconds,
                        // so 60000 gives one minute. The test is an exact string match, so "00"
                        // reaches the interval setter. A zero or negative interval is rejected by
                        // the timer, and a non-numeric value makes Convert.ToInt32 throw; both end
                        // with ERR_01.
                        if (QUAVITROHelper.DureeTimeout.Equals("0"))
                        {
                            timer.Stop();
                        }
                        else
                        {
                            // Stopping and restarting makes the new interval count from now. On
                            // Mac and Linux this is the only place OnTimedEvent is attached and
                            // the timer started.
                            timer.Interval = Convert.ToInt32(QUAVITROHelper.DureeTimeout);
                            timer.Stop();
                            timer.Enabled = true;
                            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                            timer.Start();
                        }

                    }
                    if (data[JsonInputs.versionInExtension] != null)
                    {
                        QUAVITROHelper.versionInExtension = (data[JsonInputs.versionInExtension]).ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading fields marks the status KO and answers ERR_01,
                    // which ends the process before the action switch.
                    QUAVITROHelper.Statut = "KO";
                    LogHelper.Error("Erreur lors de la récupération des inputs : " + ex.Message);
                    OpenStandardStreamOut(MessagesRetour.ERR_01_INTERNE);
                }

                string dossierEditeur = string.Empty;
                string path = string.Empty;
                string shortcutName = string.Empty;
                // Actions work on the state gathered above. An action literally named None parses
                // successfully and lands in default, answering ERR_02.
                switch (enumAction)
                {
                    case EnumActions.ShowAPropos:
                        LogHelper.Info("Affichage de la form Exe à jour");
                        // FormExeAJour is shown with true, and then a successful connection is
                        // reported. A dialog error is only logged, so OK_01 is sent either way.
                        using (FormExeAJour form = new FormExeAJour(true))
                        {

                            LogHelper.Info("Création objet form terminé, showDialog");
                            try
                            {
                                form.Load += delegate (object sender, EventArgs e) { (sender as FormExeAJour).Visible = true; };
                                form.ShowDialog();
                            }
                            catch (Exception ex)
                            {
                                LogQuavitro.MyLog.Error("ERR_SHOWDIALOG > " + ex.Message + " " + ex.StackTrace);
                            }
                        }
                        OpenStandardStreamOut(MessagesRetour.OK_01_CONNEXION_EXE_REUSSIE);
                        break;
                    case EnumActions.UpdateApp:
                        // Looks for a ClickOnce .appref-ms shortcut in the user's Start Menu
                        // Programs folder, in this order: the publisher folder with the first
                        // name, the publisher folder with the second name, then a folder named
                        // after the second name. Opening the shortcut starts the installed
                        // application. This path sends no reply.
                        dossierEditeur = "Turbo S.A";
                        shortcutName = "Connecteur de sécurité Suite Entreprise.COM";
                        path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + dossierEditeur + "\\" + shortcutName + ".appref-ms";
                        if (!File.Exists(path))
                        {
                            dossierEditeur = "Turbo S.A";
                            shortcutName = "Connecteur Chrome pour Suite Entreprise.COM";
                            path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + dossierEditeur + "\\" + shortcutName + ".appref-ms";
                        }
                        if (!File.Exists(path))
                        {
                            path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + shortcutName + "\\" + shortcutName + ".appref-ms";
                        }
                        Process.Start(path);
                        Application.Exit();
                        break;
                    case EnumActions.AuthentifierUtilisateur:
                        // authentification à demander uniquement au CSC
                        if (QUAVITROHelper.CloudSignatureData.Csc != ApiHelper.EnumCSCConstructeur.NONE)
                        {
                            // The cloud sign-in window opens only when a csc field selected a
                            // provider, and it runs before the local certificate check and the
                            // authentication form.
                            using (FormWebView2 FormWebView2 = new FormWebView2())
                            {
                                FormWebView2.Load +=
                                    delegate (object sender, EventArgs e)
                                    { (sender as FormWebView2).Visible = true; };
                                FormWebView2.ShowDialog();
                            }
                        }

                        // The local certificate check also runs in cloud mode; finding none
                        // answers ERR_05 and ends the process.
                        if (!Tools.IsAuMoinsUnCertificatPresent())
                        {
                            OpenStandardStreamOut(
                            MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        }
                        // The challenge becomes base64 of its UTF-8 bytes before
                        // FormAuthentification is shown: "ab" becomes "YWI=".
                        QUAVITROHelper.DataToSign =
                            Convert.ToBase64String(Encoding.UTF8.GetBytes(QUAVITROHelper.DataToSign));
                        {
                            var isCloud = QUAVITROHelper.CloudSignatureData.Csc != ApiHelper.EnumCSCConstructeur.NONE;
                            using (FormAuthentification formAuthentification = new FormAuthentification
                            { IsCloud = isCloud })
                            {
                                formAuthentification.Load +=
                                    delegate (object sender, EventArgs e)
                                    { (sender as FormAuthentification).Visible = true; };
                                // The form leaves its reply in Tag. On OK the Tag text is sent; a
                                // null Tag makes ToString throw, which the outer catch answers
                                // with ERR_01. On any other result a non-empty Tag is still sent,
                                // and an empty one becomes ERR_11.
                                if (formAuthentification.ShowDialog().Equals(DialogResult.OK))
                                {
                                    OpenStandardStreamOut(formAuthentification.Tag.ToString());
                                }
                                else
                                {
                                    var viaTag = Convert.ToString(formAuthentification.Tag);
                                    if (!String.IsNullOrEmpty(viaTag))
                                    {
                                        OpenStandardStreamOut(viaTag);
                                    }
                                    else
                                    {
                                        OpenStandardStreamOut(
                                            MessagesRetour.ERR_11_ACTION_ANNULEE_PAR_UTILISATEUR);
                                    }

                                }

                            }
                        }

                        QuitterApplication();
                        break;
                    // SignHash is forced to true. A local certificate and an HTML document must
                    // both be present, and the reply is whatever FormSignature leaves in its Tag.
                    case EnumActions.SignerHash:
                        QUAVITROHelper.SignHash = true;
                        if (!Tools.IsAuMoinsUnCertificatPresent())
                        {
                            OpenStandardStreamOut(
                            MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        }
                        if (enumAction.Equals(EnumActions.ValidationCyber) || enumAction.Equals(EnumActions.ValidationIxbetro))
                        {
                            QUAVITROHelper.CyberPlusOuIxbetro = true;
                        }
                        if (string.IsNullOrEmpty(QUAVITROHelper.DataHtmlB64))
                        {
                            // Without HTML, ERR_10 is answered and the form is never opened.
                            OpenStandardStreamOut(MessagesRetour.ERR_10_HTML_ABSENT);
                        }
                        else
                        {
                            using (FormSignature FormSignature = new FormSignature())
                            {
                                FormSignature.Load += delegate (object sender, EventArgs e) { (sender as FormSignature).Visible = true; };
                                FormSignature.ShowDialog();
                                // FormSignature leaves its reply in Tag; a null Tag throws here
                                // and is answered with ERR_01 by the outer catch.
                                OpenStandardStreamOut(FormSignature.Tag.ToString());
                            }
                        }
                        break;
                    case EnumActions.SignWithoutPopup:
                        {
                            // Both data and a PIN are required, checked in that order: missing
                            // data throws ERR_04 and a missing PIN throws ERR_21. The outer catch
                            // logs either one but answers ERR_01, so the specific code appears
                            // only in the log.
                            if (string.IsNullOrEmpty(QUAVITROHelper.DataToSign))
                            {
                                throw new Exception(MessagesRetour.ERR_04_NOTHING_TO_SIGN);
                            }
                            else if (string.IsNullOrEmpty(QUAVITROHelper.CodePin))
                            {
                                throw new Exception(MessagesRetour.ERR_21_MISSING_PIN_CODE);
                            }
                            // Replace removes every "HASH:" occurrence, not only a leading one:
                            // "HASH:ab" becomes "ab". SignHash ends up true whether or not the
                            // marker was present.
                            if (QUAVITROHelper.DataToSign.StartsWith("HASH:"))
                            {
                                QUAVITROHelper.SignHash = true;
                                QUAVITROHelper.DataToSign = QUAVITROHelper.DataToSign.Replace("HASH:", "");
                            }
                            else
                            {
                                QUAVITROHelper.SignHash = true;
                            }
                            if (!Tools.IsAuMoinsUnCertificatPresent())
                            {
                                OpenStandardStreamOut(
                                MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                            }
                            if (enumAction.Equals(EnumActions.ValidationCyber) || enumAction.Equals(EnumActions.ValidationIxbetro))
                            {
                                QUAVITROHelper.CyberPlusOuIxbetro = true;
                            }
                            if (string.IsNullOrEmpty(QUAVITROHelper.DataHtmlB64))
                            {
                                OpenStandardStreamOut(MessagesRetour.ERR_10_HTML_ABSENT);
                            }
                            else
                            {
                                using (FormSignature FormSignature = new FormSignature())
                                {
                                    FormSignature.Load += delegate (object sender, EventArgs e) { (sender as FormSignature).Visible = true; };
                                    FormSignature.ShowDialog();
                                    OpenStandardStreamOut(FormSignature.Tag.ToString());
                                    QuitterApplication();
                                }
                            }
                        }
                        break;
                    case EnumActions.Signer:
                    case EnumActions.SignerPKCS11:
                    case EnumActions.SignerFichier:
                    case EnumActions.SignerFichiers:
                    case EnumActions.ValidationCyber:
                    case EnumActions.ValidationIxbetro:
                        // Shared path for the signing actions. Empty data throws ERR_04, which the
                        // outer catch logs and answers as ERR_01.
                        if (string.IsNullOrEmpty(QUAVITROHelper.DataToSign))
                        {
                            throw new Exception(MessagesRetour.ERR_04_NOTHING_TO_SIGN);
                        }
                        if (QUAVITROHelper.DataToSign.StartsWith("HASH:"))
                        {
                            QUAVITROHelper.SignHash = true;
                            QUAVITROHelper.DataToSign = QUAVITROHelper.DataToSign.Replace("HASH:", "");
                        }
                        else
                        {
                            QUAVITROHelper.SignHash = true;
                        }
                        // With modeAuth exactly "FIDO" or "CYBER" (case-sensitive) no certificate
                        // is needed, and a selected cloud provider also bypasses the local check.
                        // Example: any other modeAuth, no csc and no local certificate gives
                        // ERR_05; the same request with csc set goes on to the form.
                        bool certificatNecessaires = true;
                        if (QUAVITROHelper.ModeAuth.Equals("FIDO") || QUAVITROHelper.ModeAuth.Equals("CYBER"))
                        {
                            certificatNecessaires = false;
                        }
                        if (certificatNecessaires && !Tools.IsAuMoinsUnCertificatPresent()
                            && QUAVITROHelper.CloudSignatureData.Csc == ApiHelper.EnumCSCConstructeur.NONE)
                        {
                            OpenStandardStreamOut(
                            MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        }
                        // ValidationCyber and ValidationIxbetro also set CyberPlusOuIxbetro before
                        // FormSignature opens; the other actions in this group leave it as it was.
                        if (enumAction.Equals(EnumActions.ValidationCyber) || enumAction.Equals(EnumActions.ValidationIxbetro))
                        {
                            QUAVITROHelper.CyberPlusOuIxbetro = true;
                        }
                        if (string.IsNullOrEmpty(QUAVITROHelper.DataHtmlB64))
                        {
                            OpenStandardStreamOut(MessagesRetour.ERR_10_HTML_ABSENT);
                        }
                        else
                        {
                            using (FormSignature FormSignature = new FormSignature())
                            {
                                FormSignature.Load += delegate (object sender, EventArgs e) { (sender as FormSignature).Visible = true; };
                                FormSignature.ShowDialog();
                                OpenStandardStreamOut(FormSignature.Tag.ToString());
                            }
                        }
                        break;
                    case EnumActions.GetDLL:
                        // Returns the current library list as one semicolon-separated string: the
                        // platform default, replaced by config.ini or by this request's cheminDll.
                        // An empty list gives INF_02.
                        if (string.IsNullOrEmpty(QUAVITROHelper.ListeDLL))
                        {
                            OpenStandardStreamOut(MessagesRetour.INF_02_NO_DLL_LISTED);
                        }
                        else
                        {
                            OpenStandardStreamOut(QUAVITROHelper.ListeDLL);
                        }
                        break;
                    case EnumActions.GetVersionExecutable:
                        LogHelper.Info("Appel de GetVersionExecutable");
                        OpenStandardStreamOut(VersionExecutable);
                        break;
                    case EnumActions.GetVersion:
                        LogHelper.Info("Appel de GetVersion");
                        if (string.IsNullOrEmpty(QUAVITROHelper.versionInExtension))
                        {
                            LogHelper.Info("Champ JSON VersionInExtension non renseigné, renvoi de la version");
                            OpenStandardStreamOut(VersionExecutable);
                        }
                        else if (VersionExecutable.Equals(QUAVITROHelper.versionInExtension))
                        {
                            LogHelper.Info("versionInExtension et version de l'exécutable identiques, renvoi de VERSION_EXE_OK");
                            OpenStandardStreamOut("VERSION_EXE_OK");
                        }
                        else if (VersionExecutable.CompareTo(QUAVITROHelper.versionInExtension) > 0)
                        {
                            LogHelper.Info("Version de l'exécutable supérieure à la version connue de l'extension, renvoi de VERSION_EXE_OK");
                            OpenStandardStreamOut("VERSION_EXE_OK");
                        }
                        else
                        {
                            // On Windows the shortcut is searched in four places: publisher
                            // folder, then its own folder, for the first name, then the same two
                            // for the second name. Other platforms only answer EXE_NEEDS_UPDATE.
                            if (PlatformHelper.RunningPlatform() == Platform.Windows)
                            {
                                LogHelper.Info("versionInExtension (" + QUAVITROHelper.versionInExtension + ") et version de l'exécutable (" + VersionExecutable + ") différentes, mise à jour de l'exécutable");
                                dossierEditeur = "Turbo S.A";
                                shortcutName = "Connecteur de sécurité Suite Entreprise.COM";
                                path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + dossierEditeur + "\\" + shortcutName + ".appref-ms";
                                if (!File.Exists(path))
                                {
                                    path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + shortcutName + "\\" + shortcutName + ".appref-ms";
                                }
                                LogHelper.Info("shortcutName = " + path);
                                if (!File.Exists(path))
                                {
                                    dossierEditeur = "Turbo S.A";
                                    shortcutName = "Connecteur Chrome pour Suite Entreprise.COM";
                                    path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + dossierEditeur + "\\" + shortcutName + ".appref-ms";
                                    if (!File.Exists(path))
                                    {
                                        path = (Environment.GetFolderPath(Environment.SpecialFolder.Programs)) + "\\" + shortcutName + "\\" + shortcutName + ".appref-ms";
                                    }
                                }
                                if (!File.Exists(path))
                                {
                                    LogHelper.Info("Aucun raccourci ClickOnce trouvé, demande de mise à jour de l'exécutable manuellement");
                                    OpenStandardStreamOut("EXE_NEEDS_UPDATE");
                                }
                                // When no shortcut exists, the EXE_NEEDS_UPDATE reply above has
                                // already ended the process, so Process.Start is reached only with
                                // a found path and is followed by EXE_UPDATING.
                                Process.Start(path);
                                OpenStandardStreamOut("EXE_UPDATING");
                            }
                            else
                            {
                                LogHelper.Info("versionInExtension (" + QUAVITROHelper.versionInExtension + ") et version de l'exécutable (" + VersionExecutable + ") différentes, demande mise à jour de l'exécutable (car environnement OSX)");
                                OpenStandardStreamOut("EXE_NEEDS_UPDATE");
                            }
                        }
                        break;
                    case EnumActions.TesterConnexion:
                        OpenStandardStreamOut(MessagesRetour.OK_01_CONNEXION_EXE_REUSSIE);
                        break;
                    // GetNbTentativesRestantes and GetMode share one path. PKCS11Helper fills the
                    // remaining-tries count and an error text by ref. A non-empty error throws and
                    // becomes ERR_01; otherwise the count is sent as a decimal string such as "3".
                    case EnumActions.GetNbTentativesRestantes:
                    case EnumActions.GetMode:
                        var nbTentativesRestantes = 0;
                        string err = "";
                        PKCS11Helper.GetNbTentativesRestantes(ref nbTentativesRestantes, ref err);
                        if (!String.IsNullOrEmpty(err))
                            throw new Exception(err);
                        OpenStandardStreamOut(nbTentativesRestantes.ToString());
                        break;
                    case EnumActions.GetJsonListeCertificats:
                        err = "";
                        // With a cloud provider selected, its certificates are requested through
                        // ApiHelper before the listing. The reply joins each certificate's RawData
                        // with ";" and no trailing separator, e.g. "A;B;C" for three certificates;
                        // an empty list answers ERR_05.
                        if (QUAVITROHelper.CloudSignatureData.Csc != ApiHelper.EnumCSCConstructeur.NONE)
                        {
                            ApiHelper apiHelperCloud = new ApiHelper(ApiHelper.EnumTypeUsage.CSC, QUAVITROHelper.CloudSignatureData.Csc);
                            apiHelperCloud.GetListeCertificats(false);
                        }
                        var certs = CertHelper.GetAllCertificates(ref err);
                        stringData = new StringBuilder();
                        var strComma = "";
                        foreach (Cert certificat in certs)
                        {
                            stringData.Append(strComma).Append(certificat.RawData);
                            strComma = ";";
                        }
                        if (certs.Count > 0)
                            OpenStandardStreamOut(stringData.ToString());
                        else
                            OpenStandardStreamOut(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        break;
                    case EnumActions.ListerCertificatsCAPI:
                        // Certificates from the Windows CryptoAPI store are joined with ";", and
                        // an empty list answers ERR_05.
                        List<string> certsCAPI = CAPIHelper.ListerCertificatsCAPI();
                        if (certsCAPI.Count > 0)
                            OpenStandardStreamOut(string.Join(";", certsCAPI.ToArray()));
                        else
                            OpenStandardStreamOut(MessagesRetour.ERR_05_CERTIFICATE_NOT_FOUND);
                        break;
                    // Sends back the certificate held in QUAVITROHelper, normally set by this
                    // request's x509Cert field, or ERR_03 when it is empty.
                    case EnumActions.GetCertificat:
                        if (string.IsNullOrEmpty(QUAVITROHelper.X509Cert))
                        {
                            OpenStandardStreamOut(MessagesRetour.ERR_03_NO_CERTIFICATE_SELECTED);
                        }
                        else
                        {
                            OpenStandardStreamOut(QUAVITROHelper.X509Cert);
                        }
                        break;
                    // Sends back the PIN held in QUAVITROHelper, normally set by this request's
                    // codePin field, or INF_01 when it is empty.
                    case EnumActions.GetCodePin:
                        if (string.IsNullOrEmpty(QUAVITROHelper.CodePin))
                        {
                            OpenStandardStreamOut(MessagesRetour.INF_01_NO_CODE_PIN);
                        }
                        else
                        {
                            OpenStandardStreamOut(QUAVITROHelper.CodePin);
                        }
                        break;
                    default:
                        OpenStandardStreamOut(MessagesRetour.ERR_02_ACTION_UNKOWN);
                        break;
                }
                // Returned to Main's loop condition; only reached on paths that do not end the
                // process, such as UpdateApp.
                return input;
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the actions land here. The specific message goes only to
                // the log, the status becomes KO, and the browser receives ERR_01, which ends the
                // process.
                LogHelper.Error("OpenStandardStreamIn > Erreur > " + ex.Message + ex.StackTrace);
                QUAVITROHelper.Statut = "KO";
                OpenStandardStreamOut(MessagesRetour.ERR_01_INTERNE);
                return "";
            }

        }
        static EnumInfra GetInfraAPIFromUrl(string urlFrom)
        {
            EnumInfra infraApi = EnumInfra.NONE;
            try
            {
                switch (urlFrom)
                {

                    // TORRETO_PP
                    case "www.suiteentreprise.garbero.fr":
                    case "www.suiteconnect.garbero.fr":
                    case "suiteconnect.garbero.fr":
                    case "suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.TORRETO_PP;
                        break;

                    // TORRETO_UAT 
                    case "bred.suiteentreprise.garbero.fr":
                    case "bred.suiteconnect.garbero.fr":
                    case "www.bred.suiteentreprise.garbero.fr":
                    case "www.bred.suiteconnect.garbero.fr":
                        infraApi = EnumInfra.TORRETO_UAT;
                        break;

                    // BQSAV_PP
                    case "suiteentreprise.velnovel.fr":
                    case "www.suiteentreprise.velnovel.fr":
                    case "www.suiteconnect.velnovel.fr":
                    case "suiteconnect.velnovel.fr":
                    case "velnovel.suiteentreprise.garbero.fr":
                    case "velnovel.suiteconnect.garbero.fr":
                    case "www.velnovel.suiteentreprise.garbero.fr":
                    case "www.velnovel.suiteconnect.garbero.fr":
                        infraApi = EnumInfra.BQSAV_PP;
                        break;

                    // BTP_PP
                    case "btp.suiteentreprise.garbero.fr":
                    case "btp.suiteconnect.garbero.fr":
                    case "www.btp.suiteconnect.garbero.fr":
                    case "suiteentreprise.jalvitor.fr":
                    case "suiteconnect.jalvitor.fr":
                    case "www.suiteentreprise.jalvitor.fr":
                    case "www.suiteconnect.jalvitor.fr":
                    case "www.btp.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.BTP_PP;
                        break;

                    // CCOOP_PP
                    case "suiteentreprise.selnetor.coop":
                    case "suiteconnect.selnetor.coop":
                    case "selnetor.suiteentreprise.garbero.fr":
                    case "www.suiteentreprise.selnetor.coop":
                    case "selnetor.suiteconnect.garbero.fr":
                    case "www.selnetor.suiteentreprise.garbero.fr":
                    case "www.selnetor.suiteconnect.garbero.fr":
                        infraApi = EnumInfra.BTP_PP;
                        break;

                    // CE_PP
                    case "www.pulceoconnect.tordaria.fr":
                    case "pulceoconnect.tordaria.fr":
                    case "gestionflux.tordaria.fr":
                    case "www.gestionflux.tordaria.fr":
                    case "quarinor.tordaria.fr":
                    case "www.quarinor.tordaria.fr":
                        infraApi = EnumInfra.CE_PP;
                        break;

                    // IXBETRO_PP

                    case "www.suiteentreprise.ixbetro.com":
                    case "ixbetro.suiteconnect.garbero.fr":
                    case "www.ixbetro.suiteconnect.garbero.fr":
                    case "ixbetro.suiteentreprise.garbero.fr":
                    case "www.diamond.ixbetro.com":
                    case "www.ixbetro.suiteentreprise.garbero.fr":
                    case "diamond.ixbetro.com":
                    case "suiteentreprise.ixbetro.com":
                        infraApi = EnumInfra.IXBETRO_PP;
                        break;

                    // PALATINE_PP
                    case "gestionflux.palatine.fr":
                    case "www.gestionflux.palatine.fr":
                    case "www.suite.palatine.fr":
                    case "suite.ralvoria.fr":
                    case "suite.palatine.fr":
                    case "www.suite.ralvoria.fr":
                        infraApi = EnumInfra.PALATINE_PP;
                        break;

                    // JALMERA_PP
                    case "jalmera.suiteconnect.garbero.fr":
                    case "www.jalmera.suiteconnect.garbero.fr":
                    case "jalmera.suiteentreprise.garbero.fr":
                    case "www.jalmera.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.JALMERA_PP;
                        break;

                    // TORRETO_RECETTE
                    case "www.suiteconnect.hom.garbero.fr":
                    case "integration.suiteconnect.garbero.fr":
                    case "www.suiteentreprise.hom.garbero.fr":
                    case "integration.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.TORRETO_RECETTE;
                        break;

                    // TORRETO_INTEGRATION                    
                    case "integration.bred.suiteentreprise.garbero.fr":
                    case "integration.bred.suiteconnect.garbero.fr":
                    case "www.bred.suiteconnect.hom.garbero.fr":
                    case "www.bred.suiteentreprise.hom.garbero.fr":
                        infraApi = EnumInfra.TORRETO_INTEGRATION;
                        break;

                    // BQSAV_RECETTE

                    case "www.bqsav.suiteentreprise.hom.garbero.fr":
                    case "integration.velnovel.suiteentreprise.garbero.fr":
                    case "integration.velnovel.suiteconnect.garbero.fr":
                    case "www.bqsav.suiteconnect.hom.garbero.fr":
                        infraApi = EnumInfra.BQSAV_RECETTE;
                        break;

                    // BTP_RECETTE

                    case "www.btp.suiteconnect.hom.garbero.fr":
                    case "www.btp.suiteentreprise.hom.garbero.fr":
                    case "integration.btp.suiteconnect.garbero.fr":
                    case "integration.btp.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.BTP_RECETTE;
                        break;

                    // CCOOP_RECETTE
                    case "www.ccoop.suiteentreprise.hom.garbero.fr":
                    case "www.ccoop.suiteconnect.hom.garbero.fr":
                    case "integration.selnetor.suiteconnect.garbero.fr":
                    case "integration.selnetor.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.BTP_RECETTE;
                        break;

                    case "www.pulceoconnect.hom.tordaria.fr":
                    case "integration.quarinor.tordaria.fr":
                    case "integration.pulceoconnect.tordaria.fr":
                    case "www.integration.quarinor.tordaria.fr":
                    case "www.quarinor.hom.tordaria.fr":
                    case "www.integration.pulceoconnect.tordaria.fr":
                    case "www.integration.gestionflux.tordaria.fr":
                    case "www.gestionflux.hom.tordaria.fr":
                        infraApi = EnumInfra.CE_RECETTE;
                        break;

                    // IXBETRO_RECETTE
                    case "suiteentreprise.qua.ixbetro.com":
                    case "www.ixbetro.suiteconnect.hom.garbero.fr":
                    case "www.ixbetro.suiteentreprise.hom.garbero.fr":
                    case "integration.ixbetro.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.IXBETRO_RECETTE;
                        break;

                    // PALATINE_INTEGRATION
                    case "www.gestionflux.hom.palatine.fr":
                    case "www.integration.suite.ralvoria.fr":
                    case "integration.suite.palatine.fr":
                    case "www.suite.hom.ralvoria.fr":
                    case "www.integration.suite.palatine.fr":
                    case "integration.suite.ralvoria.fr":
                    case "www.suite.hom.palatine.fr":
                        infraApi = EnumInfra.PALATINE_INTEGRATION;
                        break;

                    // JALMERA_RECETTE
                    case "integration.jalmera.suiteconnect.garbero.fr":
                    case "www.integration.jalmera.suiteconnect.garbero.fr":
                    case "www.jalmera.suiteconnect.hom.garbero.fr":
                    case "www.jalmera.suiteentreprise.hom.garbero.fr":
                    case "integration.jalmera.suiteentreprise.garbero.fr":
                    case "www.integration.jalmera.suiteentreprise.garbero.fr":
                        infraApi = EnumInfra.JALMERA_INTEGRATION;
                        break;

                    // These hosts are listed explicitly but give NONE, the same result as an
                    // unlisted name, so InfraAPI stays unset for them.
                    case "extensions.torreto.fr":
                        infraApi = EnumInfra.NONE;
                        break;

                    case "deploiement.jalmera.garbero.fr":
                        infraApi = EnumInfra.NONE;
                        break;

                    case "demoseo.jalmera.garbero.fr":
                    case "connect.demoseo.jalmera.garbero.fr":
                        infraApi = EnumInfra.UAT_RAISIN;
                        break;

                    case "tordaria.demoseo.jalmera.garbero.fr":
                    case "connect.tordaria.demoseo.jalmera.garbero.fr":
                        infraApi = EnumInfra.PROD_RAISIN;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogQuavitro.MyLog.Error("GetInfraAPIFromUrl > Erreur > " + ex.Message + " " + ex.StackTrace);
            }
            return infraApi;
        }
        /// <summary>
        /// Sends one reply and ends the process. A non-empty QUAVITROHelper.SigValue replaces
        /// whatever text was passed, errors included, with base64 of that value. The reply holds
        /// the timestamp and content, signed through Tools.Signer, with the signature added as a
        /// third element. The whole text is base64-encoded, wrapped in {"text":...} and written
        /// after a 4-byte length prefix.
        /// </summary>
        [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
        public static void OpenStandardStreamOut(string stringData)
        {
            if (!string.IsNullOrEmpty(QUAVITROHelper.SigValue))
            {
                stringData = Convert.ToBase64String(Encoding.UTF8.GetBytes(QUAVITROHelper.SigValue));
            }
            // Build response containing a timestamp
            ConnecteurChromeResponse response = new ConnecteurChromeResponse
            {
                TimeStamp = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                Content = stringData
            };

            // Tools.Signer fills this with an error text when signing fails; the failure is only
            // logged, and the reply is still sent with whatever signature came back.
            string signedInfo = "";

            // The signed text is exactly the final message without its Signature element, the same
            // text GetContentFromExtension rebuilds by removing that element before verifying.
            // Values are appended without any XML escaping.
            StringBuilder stringSignature = new StringBuilder();
            stringSignature.Append("<ConnecteurChromeResponse>");
            stringSignature.Append("<TimeStamp>");
            stringSignature.Append(response.TimeStamp);
            stringSignature.Append("</TimeStamp>");
            stringSignature.Append("<Content>");
            stringSignature.Append(response.Content);
            stringSignature.Append("</Content>");
            stringSignature.Append("</ConnecteurChromeResponse>");
            var signature = Tools.Signer(stringSignature.ToString(), ref signedInfo);
            if (!string.IsNullOrEmpty(signedInfo))
            {
                LogHelper.Error("Erreur lors de la signature : " + signedInfo);
            }
            response.Signature = signature;

            StringBuilder rawMessage = new StringBuilder();
            rawMessage.Append("<ConnecteurChromeResponse>");
            rawMessage.Append("<TimeStamp>");
            rawMessage.Append(response.TimeStamp);
            rawMessage.Append("</TimeStamp>");
            rawMessage.Append("<Content>");
            rawMessage.Append(response.Content);
            rawMessage.Append("</Content>");
            rawMessage.Append("<Signature>");
            rawMessage.Append(signature);
            rawMessage.Append("</Signature>");
            rawMessage.Append("</ConnecteurChromeResponse>");

            // Base64 makes the JSON payload pure ASCII, so msgdata.Length in characters equals the
            // bytes Console.Write emits under an ASCII-compatible console encoding, which keeps
            // the length prefix right.
            var base64RawMessage = Convert.ToBase64String(Encoding.UTF8.GetBytes(rawMessage.ToString()));

            var msgdata = "{\"text\":\"" + base64RawMessage + "\"}";

            LogHelper.Info("OpenStandardStreamOut > length msgdata = " + msgdata.Length);

            int length = msgdata.Length;

            try
            {
                // Send response
                var stdout = Console.OpenStandardOutput();

                // The length prefix is written little-endian: a 300-character message (0x12C) goes
                // out as 2C 01 00 00.
                stdout.WriteByte((byte)((length >> 0) & 0xFF));
                stdout.WriteByte((byte)((length >> 8) & 0xFF));
                stdout.WriteByte((byte)((length >> 16) & 0xFF));
                stdout.WriteByte((byte)((length >> 24) & 0xFF));

                Console.Write(msgdata);

                // On Mac and Linux the process ends right after writing; on Windows it ends at the
                // QuitterApplication below, which also runs after a failed write, so every call
                // ends the run.
                if (!PlatformHelper.RunningPlatform().Equals(Platform.Windows))
                {
                    QuitterApplication();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Erreur lors du renvoi de la réponse (taille = " + length + " : " + ex.Message + ex.StackTrace);
            }
            QuitterApplication();
        }

        /// <summary>
        /// Checks a message in the format OpenStandardStreamOut produces: JSON {"text": base64},
        /// decoding to Content and Signature elements. The Signature element is removed and the
        /// rest verified against the embedded RSA public key, PKCS#1 v1.5 over SHA-256. The Content
        /// text is returned unchanged only when it verifies, otherwise ""; err is set when an
        /// exception occurs. Nothing is decrypted.
        /// </summary>
        static string GetContentFromExtension(string strInput, ref string err)
        {
            string decryptedContent = string.Empty;
            try
            {
                string rsaPublicKey = "<RSAKeyValue><Modulus>5P1Oliwnu63T3eZxgJkO6uGifv2VunKAy3iJs7WtOGWwFzWCUoiibcLzqZTULbnpiwaacrmsDodI+gRepVrmkKTRATZvCjeOSiVYXPDcKJLJYeFUNkGV5l07A5UNE8kuxI2pSS6eHEqq58F3+RQg8qhLuz55+PqPzlZfZrgjAQU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                var data = (JObject)JsonConvert.DeserializeObject(strInput);
                var base64Data = Convert.FromBase64String(Convert.ToString(data["text"]));
                string decodedData = System.Text.Encoding.UTF8.GetString(base64Data);
                var signature = string.Empty;
                // The patterns are non-greedy and, without RegexOptions.Singleline, "." does not
                // match a line break. An element spanning lines therefore stays empty, and an
                // empty signature cannot verify, so the result is empty.
                var pattern = "<Signature>(.*?)</Signature>";
                Match mSignature = Regex.Match(decodedData, pattern);
                if (mSignature.Success)
                {
                    signature = mSignature.Groups[1].Value;
                }
                var encryptedContent = string.Empty;
                pattern = "<Content>(.*?)</Content>";
                Match mContent = Regex.Match(decodedData, pattern);
                if (mContent.Success)
                {
                    encryptedContent = mContent.Groups[1].Value;
                }
                // Removing the whole Signature element restores exactly the text that was signed;
                // any other difference, even whitespace, makes VerifyData return false.
                string strCheck = decodedData.Replace("<Signature>" + signature + "</Signature>", "");
                using (RSACryptoServiceProvider rsaCheck = new RSACryptoServiceProvider())
                {
                    rsaCheck.FromXmlString(rsaPublicKey);
                    if (rsaCheck.VerifyData(Encoding.UTF8.GetBytes(strCheck), "SHA256",
                    Convert.FromBase64String(signature)))
                    {
                        decryptedContent = encryptedContent;
                    }
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            return decryptedContent;
        }
        /// <summary>
        /// Runs on a thread-pool thread when the timeout elapses. The timer is stopped so it cannot
        /// fire again, then ERR_13 is sent and the process ends, whatever dialog is still open.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            LogHelper.Info("Timer écoulé, fin du programme");
            timer.Stop();
            OpenStandardStreamOut(MessagesRetour.ERR_13_TIMEOUT_EXPIRED);
        }

        /// <summary>
        /// Returns a MemoryStream holding the string's UTF-8 bytes (StreamWriter's default, without
        /// byte-order mark). The writer is flushed but not disposed, since disposing it would close
        /// the stream. Position is reset to 0 so the caller reads from the start.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// Builds an RSA provider from base64 DER of a PKCS#1 RSAPrivateKey, with no PEM header
        /// lines. It checks the outer SEQUENCE header and the version INTEGER 0, then reads the
        /// eight integers in the order of the structure below, sizing each with GetIntegerSize.
        /// Unexpected header bytes throw, and ImportParameters fails if the parts do not fit
        /// together.
        /// </summary>
        public static RSACryptoServiceProvider CreateRsaProviderFromPrivateKey(string privateKey)
        {
            byte[] privateKeyBits = System.Convert.FromBase64String(privateKey);

            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSAParameters RSAparams;
            RSAparams = new RSAParameters();

            // Set up stream to decode the asn.1 encoded RSA private key

            using (BinaryReader binr = new BinaryReader(new MemoryStream(privateKeyBits)))
            {
                // RSAPrivateKey ::= SEQUENCE {
                //      version           Version,
                //      modulus           INTEGER,  -- n
                //      publicExponent    INTEGER,  -- e
                //      privateExponent   INTEGER,  -- d
                //      prime1            INTEGER,  -- p
                //      prime2            INTEGER,  -- q
                //      exponent1         INTEGER,  -- d mod (p-1)
                //      exponent2         INTEGER,  -- d mod (q-1)
                //      coefficient       INTEGER,  -- (inverse of q) mod p
                //      otherPrimeInfos   OtherPrimeInfos OPTIONAL
                // }

                ushort twobytes = 0;
                // ReadUInt16 is little-endian, so 0x8130 is bytes 30 81 (SEQUENCE with a one-byte
                // length, skipped next) and 0x8230 is 30 82 (two-byte length). A short-form
                // SEQUENCE length, meaning an encoding under 128 bytes, is rejected.
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130)
                    binr.ReadByte();    //advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();   //advance 2 bytes
                else
                    throw new Exception("Unexpected value read binr.ReadUInt16()");

                // 0x0102 is bytes 02 01, an INTEGER of length one, whose single value byte must be
                // 00.
                twobytes = binr.ReadUInt16();
                if (twobytes != 0x0102) //version number
                    throw new Exception("Unexpected version");

                if (binr.ReadByte() != 0x00)
                    throw new Exception("Unexpected value read binr.ReadByte()");

                // The reader only moves forward, so the fields must be taken in exactly the ASN.1
                // order: n, e, d, p, q, dp, dq, qinv.
                RSAparams.Modulus = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.Exponent = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.D = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.P = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.Q = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.DP = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.DQ = binr.ReadBytes(GetIntegerSize(binr));
                RSAparams.InverseQ = binr.ReadBytes(GetIntegerSize(binr));
            }

            RSA.ImportParameters(RSAparams);
            return RSA;
        }

        /// <summary>
        /// Reads an INTEGER header and returns the number of value bytes after any leading 0x00. A
        /// tag other than 0x02 returns 0 with only the tag consumed. Lengths come as 81 nn, 82 hh
        /// ll, or a single byte below 0x80. Example: 02 82 01 01 00 C3… gives 257, one zero is
        /// skipped, and 256 bytes starting at C3 are read.
        /// </summary>
        private static int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0;
            byte lowbyte = 0x00;
            byte highbyte = 0x00;
            int count = 0;
            bt = binr.ReadByte();
            if (bt != 0x02)         //expect integer
                return 0;
            bt = binr.ReadByte();

            if (bt == 0x81)
                count = binr.ReadByte();    // data size in next byte
            else
            if (bt == 0x82)
            {
                highbyte = binr.ReadByte(); // data size in next 2 bytes
                lowbyte = binr.ReadByte();
                // DER stores the two length bytes big-endian; laying them out as low, high, 0, 0
                // lets BitConverter.ToInt32 rebuild the value on a little-endian machine: 01 01
                // gives 257.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                count = BitConverter.ToInt32(modint, 0);
            }
            else
            {
                count = bt;     // we already have the data size
            }

            // DER prefixes a positive integer with 00 when its top bit is set, and RSAParameters
            // wants plain unsigned big-endian bytes, so those zeros are dropped and counted off.
            // The loop also consumes the first non-zero byte, hence the one-byte seek back.
            while (binr.ReadByte() == 0x00)
            {   //remove high order zeros in data
                count -= 1;
            }
            binr.BaseStream.Seek(-1, SeekOrigin.Current);       //last ReadByte wasn't a removed zero, so back up a byte
            return count;
        }

        /// <summary>
        /// Writes a PEM block from the provider's public parameters. The DER is a SEQUENCE holding
        /// a zero version, the modulus, then the public exponent seven times: the nine-integer
        /// layout that CreateRsaProviderFromPrivateKey reads. It is base64-encoded between BEGIN
        /// and END PUBLIC KEY lines.
        /// </summary>
        public static string ExportPublicKeyToPEMFormat(RSACryptoServiceProvider csp)
        {

            TextWriter outputStream = new StringWriter();

            // false exports only the modulus and exponent, so no private part is read.
            var parms = csp.ExportParameters(false);

            using (var stream = new MemoryStream())
            {
                var writer = new BinaryWriter(stream);
                writer.Write((byte)0x30); // SEQUENCE
                // The contents are written to a separate stream first, because the SEQUENCE header
                // must state their total length before them.
                using (var innerStream = new MemoryStream())
                {
                    var innerWriter = new BinaryWriter(innerStream);
                    EncodeIntegerBigEndian(innerWriter, new byte[] { 0x00 }); // Version
                    EncodeIntegerBigEndian(innerWriter, parms.Modulus);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);
                    EncodeIntegerBigEndian(innerWriter, parms.Exponent);

                    int length = (int)innerStream.Length;
                    EncodeLength(writer, length);
                    // GetBuffer can return a larger array than the data written, so only Length
                    // bytes are copied; the outer stream is trimmed the same way below.
                    writer.Write(innerStream.GetBuffer(), 0, length);
                }

                var base64 = Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length).ToCharArray();
                outputStream.WriteLine("-----BEGIN PUBLIC KEY-----");
                // Output as Base64 with lines chopped at 64 characters
                for (var i = 0; i < base64.Length; i += 64)
                {
                    // Lines are at most 64 characters: 300 base64 characters give four full lines
                    // and a last one of 44.
                    outputStream.WriteLine(base64, i, Math.Min(64, base64.Length - i));
                }
                outputStream.WriteLine("-----END PUBLIC KEY-----");

                return outputStream.ToString();
            }
        }
        /// <summary>
        /// Writes one DER INTEGER: tag 02, the length, then the big-endian bytes without leading
        /// zeros. An all-zero or empty value becomes 02 01 00. With forceUnsigned, a first kept
        /// byte above 0x7F gets a 00 in front so the number reads as positive. Examples: 01 00 01
        /// gives 02 03 01 00 01, and a 256-byte modulus starting C3 gives 02 82 01 01 00 C3….
        /// </summary>
        private static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            int prefixZeros = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0) break;
                prefixZeros++;
            }
            if (value.Length - prefixZeros == 0)
            {
                EncodeLength(stream, 1);
                stream.Write((byte)0);
            }
            else
            {
                if (forceUnsigned && value[prefixZeros] > 0x7f)
                {
                    // Add a prefix zero to force unsigned if the MSB is 1
                    EncodeLength(stream, value.Length - prefixZeros + 1);
                    stream.Write((byte)0);
                }
                else
                {
                    EncodeLength(stream, value.Length - prefixZeros);
                }
                for (int i = prefixZeros; i < value.Length; i++)
                {
                    stream.Write(value[i]);
                }
            }
        }
        /// <summary>
        /// Writes a DER length. Below 128 it is a single byte (127 gives 7F). Otherwise it is 0x80
        /// plus the count of length bytes, followed by those bytes big-endian: 128 gives 81 80 and
        /// 257 gives 82 01 01. A negative length throws.
        /// </summary>
        private static void EncodeLength(BinaryWriter stream, int length)
        {
            if (length < 0) throw new ArgumentOutOfRangeException("length", "Length must be non-negative");
            if (length < 0x80)
            {
                // Short form
                stream.Write((byte)length);
            }
            else
            {
                // Long form
                int temp = length;
                int bytesRequired = 0;
                // Counts the significant bytes of length: 257 shifts to 1 and then 0, so two bytes
                // are needed.
                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }
                stream.Write((byte)(bytesRequired | 0x80));
                for (int i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)(length >> (8 * i) & 0xff));
                }
            }
        }
    }
}
