/*
 * Represents a script compile failure as a VsaException with a fixed message.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Vsa;

namespace PritaRo.Scripting
{
	[Serializable]
	public class VsaScriptingCompileException : VsaException
	{
		public VsaScriptingCompileException() :
			base("Failed to compile the script.")
		{
		}

		/// <summary>
		/// This constructor lets serialization rebuild the exception, for example across remoting
		/// boundaries.
		/// </summary>
		public VsaScriptingCompileException(SerializationInfo info, 
			StreamingContext context) : base(info, context)
		{
		}
	}
}
