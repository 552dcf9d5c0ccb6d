/*
 * Event data for the CompilerException event of IVsaScriptingHost, raised through
 * ScriptingHostCompilerExceptionEventHandler. It wraps one VSA error; the Exception property
 * returns that IVsaError, not a System.Exception.
 */
using System;
using Microsoft.Vsa;

namespace PritaRo.IScripting
{
    [Serializable]
    public class VsaScriptingHostCompilerExceptionEventArgs : EventArgs
    {
        #region " Fields "

        protected IVsaError _exception;

        #endregion

        #region " Constructor "

        public VsaScriptingHostCompilerExceptionEventArgs(IVsaError exception)
        {
            _exception = exception;
        }

        #endregion

        #region " Properties "

        public IVsaError Exception
        {
            get
            {
                return _exception;
            }
        }

        #endregion
    }
}
