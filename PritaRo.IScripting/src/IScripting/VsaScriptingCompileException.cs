/*
 * Exception with a fixed message reporting a failed script compile, carrying no further data.
 */
using System;

namespace PritaRo.IScripting
{
	[Serializable]
	public class VsaScriptingCompileException : Exception
	{
		#region " Constructor "

		public VsaScriptingCompileException()
			: base("Failed to compile the script.")
		{
		}

		#endregion
	}
}
