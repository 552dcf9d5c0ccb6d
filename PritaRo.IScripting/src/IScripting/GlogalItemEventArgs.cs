/*
 * Carries the data for the GlobalItemAdded event of IVsaScriptingHost, delivered through
 * ScriptingHostGlobalItemEventHandler: the raising host, the VSA global item involved and a flag,
 * all fixed by the constructor and exposed read-only.
 */
using System;

using Microsoft.Vsa;

namespace PritaRo.IScripting
{
    [Serializable]
    public class GlogalItemEventArgs : EventArgs
    {
        #region " Fields "

        /// <summary>
        /// The fields are protected, so subclasses can read or replace the values the properties
        /// return.
        /// </summary>
        protected IVsaScriptingHost _host;

        protected IVsaGlobalItem _item;

        protected Boolean _added;

        #endregion

        #region " Constructor "

        public GlogalItemEventArgs(IVsaScriptingHost host, IVsaGlobalItem item, Boolean added)
        {
            _host = host;
            _item = item;
            _added = added;
        }

        #endregion

        #region " Properties "

        public IVsaScriptingHost Host
        {
            get
            {
                return _host;
            }
        }

        public IVsaGlobalItem Item
        {
            get
            {
                return _item;
            }
        }

        public Boolean Added
        {
            get
            {
                return _added;
            }
        }
        #endregion
    }
}
