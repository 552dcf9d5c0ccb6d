/*
 * Carries the data for the ItemRenamed event of IVsaScriptingHost, delivered through
 * ItemRenamedEventHandler: the host plus an item's name before and after, mirroring the oldName
 * and newName parameters of RenameGlobalItem. The constructor sets all three and the properties
 * only read them.
 */
using System;
using Microsoft.Vsa;
namespace PritaRo.IScripting
{
    [Serializable]
    public class ItemRenamedEventArgs : EventArgs
    {
        #region " Fields "

        protected IVsaScriptingHost _host;

        protected String _oldName;

        protected String _newName;

        #endregion

        #region " Constructor "

        public ItemRenamedEventArgs(IVsaScriptingHost host, String oldName, String newName)
        {
            _host = host;
            _oldName = oldName;
            _newName = newName;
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

        public String OldName
        {
            get
            {
                return _oldName;
            }
        }

        public String NewName
        {
            get
            {
                return _newName;
            }
        }
        #endregion
    }
}
