/*
 * Lists the script languages a host can be set up with and two exceptions a host can throw. One
 * exception reports an unsupported language and keeps that language. The other reports a duplicate
 * item name and keeps the item it was given.
 */
using System;
using Microsoft.JScript.Vsa;

namespace PritaRo.Scripting
{
    [Serializable]
    public enum VsaScriptingLanguages
    {
        None = 0,
        VBScript = 1,
        JScript = 2,
    }

    [Serializable]
    public class VsaScriptingLanguageNotSupportedException : Exception
    {
        protected VsaScriptingLanguages _language;

        /// <summary>
        /// The message uses the enum name; for None it reads The language 'None' is not supported.
        /// </summary>
        public VsaScriptingLanguageNotSupportedException(VsaScriptingLanguages language) :
            base(String.Format("The language '{0}' is not supported.", language.ToString()))
        {
            _language = language;
        }

        public VsaScriptingLanguages Language
        {
            get
            {
                return (_language);
            }
        }
    }

    [Serializable]
    public class VsaItemAlreadyExistsException : Exception
    {
        protected IJSVsaItem _item;

        /// <summary>
        /// The name is used only in the message; ExistingItem returns the item passed in.
        /// </summary>
        public VsaItemAlreadyExistsException(IJSVsaItem item, string itemName) :
            base(String.Format("An item with the name '{0}' already exists.", itemName))
        {
            _item = item;
        }

        public IJSVsaItem ExistingItem
        {
            get
            {
                return (_item);
            }
        }
    }


}
