/*
 * Carries a rename's old and new names as read-only values for event handlers, fixed once by the
 * constructor.
 */
using System;

namespace PritaRo.Misc
{
    public class RenameEventArgs : EventArgs
    {
        private string _oldName;
        private string _newName;

        public string OldName { get { return _oldName; } }
        public string NewName { get { return _newName; } }

        public RenameEventArgs(string oldName, string newName)
        {
            _oldName = oldName;
            _newName = newName;
        }
    }
}
