/*
 * Exception reporting an unsupported VsaScriptingLanguages value; the value's enum name goes into
 * the message and the value itself stays readable through Language.
 */
using System;
using Microsoft.Vsa;

namespace PritaRo.IScripting
{
	[Serializable]
	public class VsaScriptingLanguageNotSupportedException : Exception
	{
		#region " Fields "

		protected VsaScriptingLanguages _language;

		#endregion

		#region " Constructor "

		public VsaScriptingLanguageNotSupportedException(VsaScriptingLanguages language)
			: base(String.Format("The language '{0}' is not supported.", language.ToString()))
		{
			_language = language;
		}

		#endregion

		#region " Properties "

		public VsaScriptingLanguages Language
		{
			get
			{
				return _language;
			}
		}

		#endregion
	}
}
