/*
 * Event data for the NamespacesNeeded event of IVsaScriptingHost. The list is created empty with
 * the args object, and ImportsCollection returns that same list rather than a copy, so entries a
 * handler adds are visible to the code holding the args afterwards.
 */
using System;
using System.Collections.Generic;
using Microsoft.Vsa;
namespace PritaRo.IScripting
{
    [Serializable]
    public class VsaScriptingHostNamespacesNeededEventArgs : EventArgs
    {
        #region " Fields "

        protected IVsaScriptingHost _host;
        protected List<String> _imports = new List<String>();

        #endregion

        #region " Constructor "

        public VsaScriptingHostNamespacesNeededEventArgs(IVsaScriptingHost host)
        {
            _host = host;
        }

        #endregion

        #region " Properties "

        public List<String> ImportsCollection
        {
            get
            {
                return _imports;
            }
        }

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
