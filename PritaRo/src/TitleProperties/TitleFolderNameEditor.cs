/*
 * Lets a title property pick a folder through a FolderBrowserDialog. The dialog is created once
 * per editor instance, with the new-folder button shown and My Computer as root, and then reused;
 * only its description and starting path change per call.
 */
using System;
using System.IO;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using ExtendedInterface;
using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    class TitleFolderNameEditor : UITypeEditor
    {
        protected FolderBrowserDialog folderBrowserDialog;

        #region Editor
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && provider != null)
            {
                if (folderBrowserDialog == null)
                {
                    folderBrowserDialog = new FolderBrowserDialog();
                    folderBrowserDialog.ShowNewFolderButton = true;
                    folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                }
                // The caption reuses the file dialog's resource text, filled with the property's
                // display name.
                folderBrowserDialog.Description = string.Format(PritaRo.Properties.Resources.OpenFileDialogCaption, context.PropertyDescriptor.DisplayName);
                string foldername = value as string;
                // Accepted values are expanded by Path.GetFullPath, so a relative path is resolved
                // from the process's current directory.
                if (!string.IsNullOrEmpty(foldername) && TitlePropertySpecFileName.IsFileSpec(foldername))
                {
                    folderBrowserDialog.SelectedPath = Path.GetFullPath(foldername);
                }
                // Cancel keeps the old value; OK returns the chosen path.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    value = folderBrowserDialog.SelectedPath;
                }
            }
            return value;
        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Read-only rows get no browse button.
            if (context != null && context.PropertyDescriptor.IsReadOnly)
            {
                return UITypeEditorEditStyle.None;
            }
            return UITypeEditorEditStyle.Modal;

        }
        #endregion
    }
}
