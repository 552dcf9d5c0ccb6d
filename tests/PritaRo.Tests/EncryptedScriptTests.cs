/*
 * These tests check that a script encrypted with a developer's full key can be read back with the
 * public key from that developer's certificate. A freshly made issuer key is used in place of the
 * root key. It signs the certificate, which is written to XML and re-read through
 * SLTitleCert.FromXml. The public key obtained this way then decrypts the cipher text in
 * ScriptCode. This is tried both at construction and through a later DecriptCode call on a script
 * first loaded with no key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using PritaRo.Scripting;
using SLTitleSecurity;
using Xunit;

namespace PritaRo.Tests
{
    public class EncryptedScriptTests
    {
        const string Code = "function OnStart() { titleRoot.Start(); }";

        static RSAKey Key(string xml)
        {
            RSAKey key = new RSAKey();
            key.FromXmlString(xml);
            return key;
        }

        // A developer certificate issued here (no one holds the maker's root key).
        static SLTitleFullCert NewFullCert(out RSAKey issuerPublic)
        {
            RSA issuer = RSA.Create();
            issuerPublic = Key(issuer.ToXmlString(false));
            // The full key carries a private part so it can sign the cipher text. The issuer's
            // full key signs that key's public XML, and the issuer's public part is what FromXml
            // later verifies against.
            return new SLTitleFullCert(Key(RSA.Create().ToXmlString(true)), Key(issuer.ToXmlString(true)));
        }

        static SLTitleCert ReadCert(SLTitleCert cert, RSAKey root)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
                cert.ToXml(writer);
            XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
            // MoveToContent leaves the reader on the certificate element. FromXml reads its key
            // and signature attributes from there and throws if the issuer did not sign them.
            reader.MoveToContent();
            return SLTitleCert.FromXml(reader, root);
        }

        [Fact]
        public void ScriptEncryptedWithTheFullKeyIsReadBackWithTheCertificatesPublicKey()
        {
            SLTitleFullCert fullCert = NewFullCert(out RSAKey issuer);
            string cipherText = Cryptography.EncryptString(Code, fullCert.FullKey);
            // Taking PubKey from the re-read certificate, not from fullCert, shows that the key
            // survives the round trip through XML.
            RSAKey pubKey = ReadCert(fullCert.Cert, issuer).PubKey;

            ScriptCode script = new ScriptCode(cipherText, pubKey, VsaScriptingLanguages.JScript);
            Assert.Equal(Code, script.Code);
            Assert.True(script.IsEncrypted && script.ReadOnly);

            // Loaded first without a key (as TitleObjectBase does), decrypted once the certificate is read.
            ScriptCode loaded = new ScriptCode(cipherText, null, VsaScriptingLanguages.JScript);
            // With no key the cipher text cannot be opened, so Code is expected to be empty until
            // DecriptCode is given the key.
            Assert.Equal("", loaded.Code);
            loaded.DecriptCode(pubKey);
            Assert.Equal(Code, loaded.Code);
        }
    }
}
