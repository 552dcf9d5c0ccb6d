/*
 * Pairs a title certificate with a script certificate; the parameterless constructor creates a new
 * SLTitleCert and leaves ScriptCert unset.
 */
using SLTitleSecurity;

namespace PritaRo.Scripting
{
    public class ScriptCodeInfo
    {
        public SLTitleCert Cert { get; set; }
        public SLTitleScriptCert ScriptCert { get; set; }
        public ScriptCodeInfo(SLTitleCert cert, SLTitleScriptCert scriptCert)
        {
            Cert = cert;
            ScriptCert = scriptCert;
        }
        public ScriptCodeInfo()
        {
            Cert = new SLTitleCert();
        }

        /// <summary>
        /// Passes the current Cert and ScriptCert to the two-argument constructor instead of
        /// creating new certificate objects.
        /// </summary>
        public ScriptCodeInfo Clone()
        {
            return new ScriptCodeInfo(Cert, ScriptCert);
        }
    }
}
