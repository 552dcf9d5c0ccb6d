/*
 * Event data carrying only the raising scripting host; IVsaScriptingHost uses it, through
 * ScriptingHostEventHandler, for AssemblyReferencesNeeded, GlobalItemsNeeded, CleanUp,
 * CompileEvent, CompileEventEnd and DisposeEvent.
 */
using System;
using Microsoft.Vsa;

namespace PritaRo.IScripting
{
    [Serializable]
    public class VsaScriptingHostEventArgs : EventArgs
    {
        #region " Fields "

        protected IVsaScriptingHost _host;

        #endregion

        #region " Constructor "

        public VsaScriptingHostEventArgs(IVsaScriptingHost host)
        {
            _host = host;
        }

        #endregion

        #region " Properties "

        /// <summary>
        /// Der VSA-Scripting-Host.
        /// </summary>
        public IVsaScriptingHost Host
        {
            get
            {
                return _host;
            }
        }

        #endregion
    }
}
