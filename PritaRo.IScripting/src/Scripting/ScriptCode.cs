/*
 * Holds a script's source text together with its language, an optional cipher text, and read-only,
 * encrypted and draft flags. The source is stored raw in _code. CDataCode returns it with each
 * ']]>', the sequence that would end an XML CDATA section, replaced by its XmlConvert.EncodeName
 * form, and assigning to CDataCode reverses that. Every write to the code passes through the
 * CDataCode setter, which marks the object as a draft, so the constructors reset Draft after
 * setting Code.
 */
using System;
using System.Linq;
using SLTitleSecurity;

namespace PritaRo.Scripting
{
    [Serializable]
    public class ScriptCode
    {
        string _code = "";
        /// <summary>
        /// Index i of this array pairs with index i of the substitutions that GetForbiddenSubsts
        /// builds once and caches.
        /// </summary>
        static string[] _forbiddenSeqences = new string[] { "]]>" };
        static string[] _forbiddenSubsts = null;
        static string[] GetForbiddenSubsts()
        {
            // The lock on the static array means the substitutions are built only once, even when
            // several threads first read CDataCode at the same time.
            lock (_forbiddenSeqences)
            {
                if (_forbiddenSubsts == null)
                {
                    string[] result = new string[_forbiddenSeqences.Length];
                    for (int i = 0; i < _forbiddenSeqences.Length; i++)
                    {
                        result[i] = System.Xml.XmlConvert.EncodeName(_forbiddenSeqences[i]);
                    }
                    _forbiddenSubsts = result;
                }
                return _forbiddenSubsts;
            }
        }

        public ScriptCode(ScriptCode from)
        {
            // Code is copied while ReadOnly is still false; copying ReadOnly first would make the
            // Code setter drop a read-only source's text. A null from throws here.
            this.Code = from.Code;
            this.CipherText = from.CipherText;
            this.IsEncrypted = from.IsEncrypted;
            this.ReadOnly = from.ReadOnly;
            this.Language = from.Language;
            // Forced back to false because the Code assignment above set Draft to true.
            this.Draft = false;
        }

        public ScriptCode(string code, VsaScriptingLanguages language)
        {
            Code = code;
            IsEncrypted = false;
            Draft = false;
            ReadOnly = false;
            Language = language;
        }

        public ScriptCode(string cipherText, RSAKey decryptKey, VsaScriptingLanguages language)
        {
            IsEncrypted = true;
            Language = language;
            CipherText = cipherText;
            // Code is assigned before ReadOnly becomes true below, or the setter would drop the
            // decrypted text; with no key, Code stays empty while CipherText is kept for
            // DecriptCode.
            Code = decryptKey!= null ?
                    Cryptography.DecryptString(cipherText, decryptKey):
                    string.Empty;
            Draft = false;
            ReadOnly = true;
        }

        #region Properties

        public string Code
        {
            get
            {
                return _code;
            }

            set
            {
                // While ReadOnly is true, writes are ignored without error; a null value on a
                // writable object throws inside the CDataCode setter.
                if (!ReadOnly)
                {
                    this.CDataCode = value;
                }
            }
        }

        public string CDataCode
        {
            get
            {
                // Example: a Code of a]]>b comes back with ']]>' replaced by its encoded form, so
                // the text can sit in a CDATA section without closing it.
                string result = this.Code;
                string[] xmlEncoded = GetForbiddenSubsts();
                for (int i = 0; i != _forbiddenSeqences.Length; ++i)
                {
                    result = result.Replace(
                        _forbiddenSeqences[i],
                        xmlEncoded[i]
                        );
                }
                return result;
            }
            set
            {
                string[] xmlEncoded = GetForbiddenSubsts();
                for (int i = 0; i != _forbiddenSeqences.Length; ++i)
                {
                    // Every encoded form in the value turns back into ']]>', even one written
                    // literally in the source, and a null value throws here.
                    value = value.Replace(
                        xmlEncoded[i],
                        _forbiddenSeqences[i]
                        );
                }
                _code = value;
                Draft = true;
            }
        }

        public bool IsEncrypted { get; set; }

        public bool Draft { get; set; }

        public bool ReadOnly { get; set; }

        public VsaScriptingLanguages Language { get; protected set; }

        #endregion
        public void SaveChanges()
        {

        }

        public bool CheckFileChange()
        {
            return false;
        }

        public string CipherText { get; set; }

        public void DecriptCode(RSAKey rSAKey)
        {
            // Writes through CDataCode, so it works even when ReadOnly is true, and it marks the
            // code as a draft.
            CDataCode= Cryptography.DecryptString(CipherText, rSAKey);
        }
    }
}
