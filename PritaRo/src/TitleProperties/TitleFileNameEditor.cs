/*
 * Opens a file dialog to pick a file name for a title property, filtered by the
 * TitleFileNameFilterAttribute on that property. The dialog is created once per editor instance
 * and reused, with its caption and filter reset on every call.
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
	class TitleFileNameEditor : UITypeEditor
	{
        protected OpenFileDialog openFileDialog;

		#region Editor
		public override object EditValue(ITypeDescriptorContext context,  IServiceProvider provider, object value) 
		{
			if (context != null && 	provider != null)
			{
                // Without the attribute no dialog opens and the value is returned unchanged.
                TitleFileNameFilterAttribute filterAttr = (TitleFileNameFilterAttribute)context.PropertyDescriptor.Attributes[typeof(TitleFileNameFilterAttribute)];
                if (filterAttr != null) // must always be
                {
                    if (openFileDialog == null)
                    {
                        openFileDialog = new OpenFileDialog();
                    }
                    openFileDialog.Title = string.Format(PritaRo.Properties.Resources.OpenFileDialogCaption, context.PropertyDescriptor.DisplayName);
                    openFileDialog.Filter = filterAttr.Filter;

                    string filename = value as string;
                    // Only values that TitlePropertySpecFileName.IsFileSpec accepts preselect the
                    // file and its folder; other values leave the reused dialog on its previous
                    // folder.
                    if (!string.IsNullOrEmpty(filename) && TitlePropertySpecFileName.IsFileSpec(filename))
                    {
                        openFileDialog.FileName = filename;
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(filename);
                    }
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        value = openFileDialog.FileName;
                    }
                }
			}
			return value;
		}
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
            // Read-only rows get no editor button, so the dialog cannot change them.
            if (context != null && context.PropertyDescriptor.IsReadOnly)
            {
                return UITypeEditorEditStyle.None;
            }
            return UITypeEditorEditStyle.Modal;
		}
		#endregion
	}
}
