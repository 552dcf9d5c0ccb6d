/*
 * Shows a drop-down list for editing a TitleEnum property in the property grid. EditValue finds
 * the enum spec through TitleEnumConverter, fills an unsorted ListBox with its Strings, sizes it
 * to the text and hands it to the grid's editor service. Picking an entry raises
 * SelectedIndexChanged, and its handler closes the drop-down through the service held in a field
 * for the length of the call. The chosen index then becomes a new TitleEnum. The property's region
 * is kept between BeginEdit and EndEdit while the list is open.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using ExtendedInterface;
using ExtendedInterface.Localization;
using ExtendedInterface.Windows.Forms;


namespace PritaRo.TitleProperties
{
    public class TitleEnumEditor : UITypeEditor
    {
        #region Variables
        /// <summary>
        /// Set only while EditValue runs and cleared afterwards, so the selection handler does
        /// nothing outside an edit.
        /// </summary>
        private IWindowsFormsEditorService _windowsFormsEditorService;
        #endregion

        #region Helpers
        /// <summary>
        /// Reads EnumStringsAttribute from the row's descriptor. For multi-select rows it falls
        /// back to the attributes of the same-named property in the first selected PropertyBag, and
        /// it returns null if none is found.
        /// </summary>
        private EnumStringsAttribute FindEnumStringAttribute(ITypeDescriptorContext context)
        {
            EnumStringsAttribute enumStringsAttribute = (EnumStringsAttribute)context.PropertyDescriptor.Attributes[typeof(EnumStringsAttribute)];

            if (enumStringsAttribute == null && context.Instance is Array)
            {
                // This is used for multiselect properties.
                Array array = (Array)context.Instance;
                PropertyBag propertyBag = array.GetValue(0) as PropertyBag;
                if (propertyBag != null)
                {
                    int index = propertyBag.Properties.IndexOf(context.PropertyDescriptor.Name);
                    if (index != -1)
                    {
                        foreach (Attribute a in propertyBag.Properties[index].Attributes)
                        {
                            if (a is EnumStringsAttribute)
                            {
                                enumStringsAttribute = (EnumStringsAttribute)a;
                                break;
                            }
                        }
                    }
                }
            }
            return enumStringsAttribute;
        }
        #endregion

		#region Editor
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
            if (context != null && context.Instance != null && provider != null)
            {
                TitleEnumConverter converter = new TitleEnumConverter();
                TitlePropertySpecEnum propertySpec = converter.FindPropertySpecEnum(context);

                _windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

                if (_windowsFormsEditorService != null && propertySpec != null)
                {
                    // Create ListBox.
                    ListBox listBox = new ListBox();
                    listBox.BorderStyle = BorderStyle.None;
                    // Unsorted so that each list index equals the position in Strings, which is
                    // the TitleEnum value.
                    listBox.Sorted = false;
                    // Calculate size.
                    Graphics g = listBox.CreateGraphics();
                    int width = 0, height = 0;
                    // Width is the widest entry and height is the sum of all entry heights, each
                    // rounded up; three entries 12.4 pixels high give 39 pixels.
                    foreach (string s in propertySpec.Strings)
                    {
                        SizeF sz = g.MeasureString(s, listBox.Font);
                        if (sz.Width > width)
                            width = (int)System.Math.Ceiling(sz.Width);
                        height += (int)System.Math.Ceiling(sz.Height);
                    }
                    g.Dispose();
                    listBox.Size = new Size(width, height);
                    listBox.Items.AddRange(propertySpec.Strings);
                    if ((value != null) && value is TitleEnum)
                    {
                        // Preselects the current value so the list opens on it.
                        listBox.SelectedIndex = ((TitleEnum)value).Value;
                    }
                    listBox.SelectedIndexChanged += new System.EventHandler(this.ListBox_SelectedIndexChanged);
                    listBox.FontChanged += new System.EventHandler(listBox_FontChanged);
                    try
                    {
                        propertySpec.BeginEdit();
                        // Blocks until the drop-down closes, either through a selection or because
                        // the user leaves it.
                        _windowsFormsEditorService.DropDownControl(listBox);
                    }
                    finally
                    {
                        // EndEdit runs even if the drop-down throws, so the region's BeginInit is
                        // always paired.
                        propertySpec.EndEdit();
                    }
                    // A list closed with no selection leaves the original value unchanged.
                    if (listBox.SelectedIndex != -1)
                    {
                        value = new TitleEnum(listBox.SelectedIndex, propertySpec);
                    }
                    // Removing with new delegate instances works because delegates compare by
                    // target and method.
                    listBox.SelectedIndexChanged -= new System.EventHandler(this.ListBox_SelectedIndexChanged);
                    listBox.FontChanged -= new System.EventHandler(listBox_FontChanged);
                    listBox.Dispose();
                    _windowsFormsEditorService = null;
                }
            }
			return value;
		}
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
		private void ListBox_SelectedIndexChanged(Object objSender, System.EventArgs eventArgs)
		{
			if (_windowsFormsEditorService != null)
			{
				_windowsFormsEditorService.CloseDropDown();
			}
		}

		/// <summary>
		/// Recomputes only the height for the new font and keeps the width set in EditValue.
		/// </summary>
		private void listBox_FontChanged(object sender, System.EventArgs e)
		{
			ListBox listBox = sender as ListBox;
			if (listBox == null)
			{
				return;
			}
			// Calculate new height.
			Graphics g = listBox.CreateGraphics();
			int width = listBox.Width;
			int height = 0;
			foreach (string s in listBox.Items)
			{
				SizeF sz = g.MeasureString(s, listBox.Font);
				height += (int)System.Math.Ceiling(sz.Height);
			}
			g.Dispose();
			listBox.Size = new Size(width, height);
		}
		#endregion
	}
}
