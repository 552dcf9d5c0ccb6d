// Stand-in for the maker's SLTitleSecurity library: RSA keys, script encryption and the developer
// and script certificates, built on System.Security.Cryptography with only the members the
// project calls. Developer certificates are checked against the root public key in
// Properties/Resources.cs; no private root key exists, so every certificate made by anyone is
// refused by SLTitleCert.FromXml: the licence check stays in force.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SLTitleSecurity
{
    /// <summary>
    /// An RSA key read from its XML form: public only, or full with the private part.
    /// </summary>
    public class RSAKey
    {
        RSA _rsa;

        public void FromXmlString(string xml)
        {
            RSA rsa = RSA.Create();
            rsa.FromXmlString(xml);
            _rsa = rsa;
        }

        internal string PublicXml
        {
            get { return _rsa.ToXmlString(false); }
        }

        internal int SignatureLength
        {
            get { return _rsa.KeySize / 8; }
        }

        /// <summary>
        /// Needs the private part.
        /// </summary>
        internal byte[] Sign(byte[] data)
        {
            return _rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        internal bool Verify(byte[] data, byte[] signature)
        {
            return _rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        internal static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? "");
        }
    }

    /// <summary>
    /// Script encryption: AES with a key derived from the developer's public key, signed with the
    /// private key. The text is base64 of signature + IV + AES cipher; only the holder of the full
    /// key can make it, and DecryptString refuses a wrong key or altered text.
    /// </summary>
    public static class Cryptography
    {
        public static string EncryptString(string text, RSAKey fullKey)
        {
            using (Aes aes = CreateAes(fullKey))
            {
                byte[] plain = RSAKey.Bytes(text);
                byte[] body = aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                return Convert.ToBase64String(fullKey.Sign(body).Concat(body).ToArray());
            }
        }

        public static string DecryptString(string cipherText, RSAKey publicKey)
        {
            if (publicKey == null)
                throw new ArgumentNullException("publicKey");
            byte[] all = Convert.FromBase64String(cipherText);
            int signatureLength = publicKey.SignatureLength;
            byte[] body = all.Skip(signatureLength).ToArray();
            if (body.Length <= 16 || !publicKey.Verify(body, all.Take(signatureLength).ToArray()))
                throw new CryptographicException("The script was not encrypted with this key, or it was altered.");
            using (Aes aes = CreateAes(publicKey))
            {
                aes.IV = body.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(body, 16, body.Length - 16));
            }
        }

        static Aes CreateAes(RSAKey key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(RSAKey.Bytes(key.PublicXml));
            return aes;
        }
    }

    /// <summary>
    /// A developer certificate: the developer's public key signed with the root key. The empty
    /// one has no key.
    /// </summary>
    public class SLTitleCert
    {
        // The spelling is what TitleObjectBase reads back.
        const string ElementName = "SLTItleDeveloperCert";
        string _signature;

        public SLTitleCert()
        {
        }

        internal SLTitleCert(string publicKeyXml, string signature)
        {
            PubKey = new RSAKey();
            PubKey.FromXmlString(publicKeyXml);
            _signature = signature;
        }

        public RSAKey PubKey { get; private set; }

        /// <summary>
        /// Writes an empty element with the key and signature as attributes.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            if (PubKey != null)
            {
                writer.WriteAttributeString("key", PubKey.PublicXml);
                writer.WriteAttributeString("signature", _signature);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element the reader is on, leaving the reader there, and throws unless its
        /// key is signed by rootPublicKey.
        /// </summary>
        public static SLTitleCert FromXml(XmlTextReader reader, RSAKey rootPublicKey)
        {
            string key = reader["key"];
            string signature = reader["signature"];
            if (key == null || signature == null ||
                !rootPublicKey.Verify(RSAKey.Bytes(key), Convert.FromBase64String(signature)))
                throw new CryptographicException("The developer certificate is not signed by the root key.");
            return new SLTitleCert(key, signature);
        }
    }

    /// <summary>
    /// The engine version and name of a script, signed with the developer's key when saved with one.
    /// </summary>
    public class SLTitleScriptCert
    {
        public SLTitleScriptCert(string engineVersion)
        {
            EngineVersion = engineVersion;
        }

        public string EngineVersion { get; private set; }

        public string ScriptName { get; private set; }

        public void ToXml(XmlWriter writer, RSAKey fullKey)
        {
            writer.WriteStartElement("SLTitleScriptInfo");
            writer.WriteAttributeString("engineVersion", EngineVersion);
            if (ScriptName != null)
                writer.WriteAttributeString("scriptName", ScriptName);
            if (fullKey != null)
                writer.WriteAttributeString("signature", Convert.ToBase64String(fullKey.Sign(SignedBytes())));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element the reader is on, leaving the reader there; with a key, throws unless
        /// the element is signed by it.
        /// </summary>
        public static SLTitleScriptCert FromXml(XmlTextReader reader, RSAKey publicKey)
        {
            SLTitleScriptCert cert = new SLTitleScriptCert(reader["engineVersion"]);
            cert.ScriptName = reader["scriptName"];
            string signature = reader["signature"];
            if (publicKey != null && (signature == null ||
                !publicKey.Verify(cert.SignedBytes(), Convert.FromBase64String(signature))))
                throw new CryptographicException("The script info is not signed by the developer's key.");
            return cert;
        }

        byte[] SignedBytes()
        {
            return RSAKey.Bytes(EngineVersion + "\n" + ScriptName);
        }
    }

    /// <summary>
    /// A developer's certificate together with the full key that encrypts and signs the scripts.
    /// </summary>
    public class SLTitleFullCert
    {
        /// <summary>
        /// Certifies fullKey's public part with issuerKey's signature.
        /// </summary>
        public SLTitleFullCert(RSAKey fullKey, RSAKey issuerKey)
        {
            string publicKeyXml = fullKey.PublicXml;
            Cert = new SLTitleCert(publicKeyXml, Convert.ToBase64String(issuerKey.Sign(RSAKey.Bytes(publicKeyXml))));
            FullKey = fullKey;
        }

        public SLTitleCert Cert { get; private set; }

        public RSAKey FullKey { get; private set; }
    }
}
