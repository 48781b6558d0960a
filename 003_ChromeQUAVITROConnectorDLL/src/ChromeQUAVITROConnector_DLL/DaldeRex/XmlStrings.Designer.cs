namespace ChromeQUAVITROConnector_DLL.DaldeRex {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class XmlStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal XmlStrings() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ChromeQUAVITROConnector_DLL.DaldeRex.XmlStrings", typeof(XmlStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;PaymentForm&gt;
        ///&lt;Card&gt;
        ///&lt;CvvCode&gt;CVVX&lt;/CvvCode&gt;
        ///&lt;Cryptogram&gt;MOMHUDC3T6SUS706000100000705CA0FE04BEB8F140000000000000000000000000000000000400A8672410944B670C68F9579F162E280602CE5039E24AF242EA03D3EDC8336AFEDF807F31B02163A37544228AEB3F51CC13&lt;/Cryptogram&gt;
        ///&lt;CvvIndicator&gt;1&lt;/CvvIndicator&gt;
        ///&lt;ExpirationDate&gt;202510&lt;/ExpirationDate&gt;
        ///&lt;Number&gt;4970100000000071&lt;/Number&gt;
        ///&lt;/Card&gt;
        ///&lt;/Pa [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string HtmlIn {
            get {
                return ResourceManager.GetString("HtmlIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/TR/2001/REC-xml-c14n-20010315&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;OK4pCLt1y0F5TUNVLKsuA4 [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue {
            get {
                return ResourceManager.GetString("SigValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/2001/10/xml-exc-c14n#&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;1BuU+qakV8fT09D3y8pO0Bk [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_Coop {
            get {
                return ResourceManager.GetString("SigValue_Coop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/2001/10/xml-exc-c14n#&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;rd2YPiO9NtU/FakjPqL8v+Q [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_Coop_Authent {
            get {
                return ResourceManager.GetString("SigValue_Coop_Authent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/TR/2001/REC-xml-c14n-20010315&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#rsa-sha1&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#sha1&quot;/&gt;
        ///			&lt;DigestValue&gt;OK4pCLt1y0F5TUNVLKsuA49WY [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_Cyber {
            get {
                return ResourceManager.GetString("SigValue_Cyber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/TR/2001/REC-xml-c14n-20010315&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;1BuU+qakV8fT09D3y8pO0Bk [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_Ixbetro {
            get {
                return ResourceManager.GetString("SigValue_Ixbetro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/TR/2001/REC-xml-c14n-20010315&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;1BuU+qakV8fT09D3y8pO0Bk [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_Ixbetro_DataType {
            get {
                return ResourceManager.GetString("SigValue_Ixbetro_DataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;Signature xmlns=&quot;http://www.w3.org/2000/09/xmldsig#&quot;&gt;
        ///	&lt;SignedInfo&gt;
        ///		&lt;CanonicalizationMethod Algorithm=&quot;http://www.w3.org/2001/10/xml-exc-c14n#&quot; /&gt;
        ///		&lt;SignatureMethod Algorithm=&quot;http://www.w3.org/2001/04/xmldsig-more#rsa-sha256&quot; /&gt;
        ///		&lt;Reference&gt;
        ///			&lt;Transforms&gt;
        ///				&lt;Transform Algorithm=&quot;http://www.w3.org/2000/09/xmldsig#enveloped-signature&quot;/&gt;
        ///			&lt;/Transforms&gt;
        ///			&lt;DigestMethod Algorithm=&quot;http://www.w3.org/2001/04/xmlenc#sha256&quot;/&gt;
        ///			&lt;DigestValue&gt;rd2YPiO9NtU/FakjPqL8v+Q [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string SigValue_QUAVITRO {
            get {
                return ResourceManager.GetString("SigValue_QUAVITRO", resourceCulture);
            }
        }
        
        internal static string ToCanonize {
            get {
                return ResourceManager.GetString("ToCanonize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &lt;xml version=&quot;1.0&quot; encoding=&quot;UTF-8&quot;?&gt;
        ///&lt;PaymentForm&gt;
        ///  &lt;Card&gt;
        ///    &lt;CvvCode&gt;CVVX&lt;/CvvCode&gt;
        ///    &lt;Cryptogram&gt;0HST00003401040708180000000015C920E04B24756E0000000000000000000000000000000000005A27003C8F3F9943CCC2CA2FF2D980C0093939B15EA506F2E78D9F3906FBE57C11F3401A1738C86F8D3F5C038C3CED2591A2F8EDAT51214100401019999900X0X3F00773C1EFFC002398B8D40082306206200000005A&lt;/Cryptogram&gt;
        ///    &lt;CvvIndicator&gt;1&lt;/CvvIndicator&gt;
        ///    &lt;ExpirationDate&gt;202210&lt;/ExpirationDate&gt;
        ///    &lt;Number&gt;4970100000000071&lt;/Numb [le reste de la chaîne a été tronqué]&quot;;.
        /// </summary>
        internal static string trame_test {
            get {
                return ResourceManager.GetString("trame_test", resourceCulture);
            }
        }
    }
}
