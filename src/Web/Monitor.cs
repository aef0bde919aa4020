/*
 * Plain settings for a monitoring web endpoint: the bind address and ports for plaintext and SSL,
 * whether to redirect to SSL, where certificates come from, and the basic-auth users.
 */
using System.Collections.Generic;

namespace DNA.Web {
    public class MonitorSettings {
        public string BindAddress = "0.0.0.0";

        public bool EnablePlaintext = true;
        public int BindPort = 10080;

        public bool EnableSSL = true;
        public int BindPortSSL = 10443;

        public bool ForceSSLRedirect = true;

        // Dynamic cert stuff
        public bool CreateDynamicCert = false;
        public string DynamicX500DistinguishedName = "ou=DNA, cn=DNA, dc=DNA";
        public string DynamicCertStoragePath = "";

        // Static cert stuff
        public string StaticCertName = "cert.pfx";
        public string StaticCertPass = null;

        public bool EnableBasicAuth = false;
        /// <summary>
        /// One default user entry is present even while EnableBasicAuth is false.
        /// </summary>
        public List<MonitorBasicAuth> BasicAuthUsers = new List<MonitorBasicAuth> {
            new MonitorBasicAuth { User = "admin", MD5Pass = "YWRtaW46YWRtaW4=" }
        };
    }
    public class MonitorBasicAuth {
        public string User = "";
        public string MD5Pass = "";
    }
}
