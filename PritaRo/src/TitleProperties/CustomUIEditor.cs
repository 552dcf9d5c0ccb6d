/*
 * Wraps an optional base UITypeEditor so that a property grid entry can also be edited through a
 * custom editor reported by the title's COM object. GetPropertySpec finds the TitlePropertySpec
 * behind the grid context. GetEditStyle and EditValue then ask the COM object for a custom edit
 * style and combine it with the base editor's style. When both exist, a two-item drop-down list
 * lets the user pick one, and a chosen custom editor is loaded by GUID from an assembly and shown
 * in a modal form or a drop-down. The editor service stored by EditValue is shared by the helper
 * methods, so they rely on EditValue having set it first.
 */
namespace PritaRo.TitleProperties
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Reflection;

    /// <summary>
    /// CustomUIEditor
    /// </summary>
    public partial class CustomUIEditor : UITypeEditor
    {
        /// <summary>
        /// Starts at 1 so that none, customEditor and baseEditor are 1, 2 and 3; ShowDropDownMenu
        /// relies on this to map list indices 0 and 1 onto customEditor and baseEditor by adding 2.
        /// </summary>
        private enum EditorUsage :int
        {
            /// <summary>
            /// None
            /// </summary>
            none = 1,
            /// <summary>
            /// Custom
            /// </summary>
            customEditor,
            /// <summary>
            /// Base
            /// </summary>
            baseEditor
        }

        /// <summary>
        /// Wrapped editor supplied by the caller; when it is null, each delegating member falls
        /// back to the UITypeEditor base implementation.
        /// </summary>
        private UITypeEditor _baseEditor = null;
        /// <summary>
        /// Editor service taken from the provider in EditValue and reused by ShowDropDownMenu, the
        /// list box handler and ShowModal; it stays null until EditValue finds one.
        /// </summary>
        private IWindowsFormsEditorService _windowsFormsEditorService = null;


        public CustomUIEditor(UITypeEditor baseEditor)
        {
            _baseEditor = baseEditor;
        }

        /// <summary>
        /// Returns the TitlePropertySpec for the property being edited, or null when the context is
        /// null, the instance is not a PropertyBag, or no property has the descriptor's name. When
        /// the grid passes an array of selected objects, only the first element is examined.
        /// </summary>
        public TitlePropertySpec GetPropertySpec(System.ComponentModel.ITypeDescriptorContext context)
        {
            if (context == null)
            {
                return null;
            }
            var pb = context.Instance as ExtendedInterface.Windows.Forms.PropertyBag;
            if (pb == null && (context.Instance is Array))
            {
                pb = ((Array)context.Instance).GetValue(0) as ExtendedInterface.Windows.Forms.PropertyBag;
            }
            if (pb != null)
            {
                // The lookup is by the descriptor's Name; -1 means the bag has no entry of that
                // name, and a matching entry that is not a TitlePropertySpec also yields null.
                int i = pb.Properties.IndexOf(context.PropertyDescriptor.Name);
                if (i != -1)
                {
                    return pb.Properties[i] as TitlePropertySpec;
                }
            }
            return null;
        }

        public override bool IsDropDownResizable
        {
            get
            {
                if (_baseEditor != null)
                {
                    return _baseEditor.IsDropDownResizable;
                }
                else
                {
                    return base.IsDropDownResizable;
                }
            }
        }

        /// <summary>
        /// Chooses between the custom and base editors and returns the edited value. Example: a
        /// base style of Modal and a custom style of DropDown make the user pick from the menu;
        /// choosing the first item yields customEditor and the DropDown branch. If the menu closes
        /// without a choice, none is returned and the value comes back unchanged.
        /// </summary>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                _windowsFormsEditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (_windowsFormsEditorService != null)
                {
                    // Defaults to the base editor, so every path that does not pick a custom
                    // editor ends in the delegation at the bottom.
                    EditorUsage eu = EditorUsage.baseEditor;
                    UITypeEditorEditStyle baseEditStyle = (_baseEditor != null ? _baseEditor.GetEditStyle(context) : base.GetEditStyle(context));
                    TitlePropertySpec pSpec = GetPropertySpec(context);
                    if (pSpec != null && pSpec.CustomUIEditorPresent)
                    {
                        LogotypeLib.ISLTMTitleCustomUIEditor iCE = pSpec.Region.TitleComObject as LogotypeLib.ISLTMTitleCustomUIEditor;
                        if (iCE != null)
                        {
                            UITypeEditorEditStyle customEditStyle = iCE.GetEditorType(pSpec.Index);
                            // Both editors are available, so the user decides through the menu.
                            if (baseEditStyle != UITypeEditorEditStyle.None &&
                            customEditStyle != UITypeEditorEditStyle.None)
                            {
                                eu = ShowDropDownMenu(pSpec, iCE);
                            }
                            else if (customEditStyle != UITypeEditorEditStyle.None)
                            {
                                // Only the custom editor applies, so no menu is shown.
                                eu = EditorUsage.customEditor;
                            }
                            if (eu == EditorUsage.customEditor)
                            {
                                // Custom styles other than Modal and DropDown fall through to the
                                // base editor.
                                switch (customEditStyle)
                                {
                                    case UITypeEditorEditStyle.Modal:
                                        return ShowModal(pSpec, iCE, value);
                                    case UITypeEditorEditStyle.DropDown:
                                        return ShowDropDown(pSpec, iCE, value);
                                }
                            }
                            // none means the menu closed with no item picked, so the value is
                            // returned as it was and the base editor is not opened.
                            if (eu == EditorUsage.none)
                            {
                                return value;
                            }
                        }
                    }
                }
            }
            if (_baseEditor != null)
            {
                return _baseEditor.EditValue(context, provider, value);
            }
            else
            {
                return base.EditValue(context, provider, value);
            }
        }

        /// <summary>
        /// Shows a borderless two-item list box as a drop-down and returns the user's choice; item
        /// 0 is the custom editor text and item 1 the standard editor text. When the COM object
        /// also implements ISLTMTitleCustomUIEditor2 it supplies both texts; otherwise they come
        /// from the resources, with the first formatted with the property's display name.
        /// </summary>
        private EditorUsage ShowDropDownMenu(TitlePropertySpec propSpec, LogotypeLib.ISLTMTitleCustomUIEditor iCustomEditor)
        {
            var result = EditorUsage.none;
            if (_windowsFormsEditorService == null)
            {
                return result;
            }

            var listBox = new ListBox();
            listBox.BorderStyle = BorderStyle.None;
            listBox.Sorted = false;
            // This Graphics is used only to measure the item strings so that the list box fits
            // them; it is disposed before the drop-down opens.
            var g = listBox.CreateGraphics();

            int maxWidth = 0;
            // Height starts at 6 and grows by the rounded-up height of each item, and width is the
            // widest item rounded up. Example: two items 13.4 high give 6 + 14 + 14 = 34, plus 4
            // when sizing, so 38.
            int height = 2 + 4; //2 - border, 4 - padding
            var str = "";
            var iCustomEditor2 = iCustomEditor as LogotypeLib.ISLTMTitleCustomUIEditor2;
            if (iCustomEditor2 != null)
            {
                str = iCustomEditor2.GetCustomEditorMenuString(propSpec.Index);
            }
            else
            {
                str = string.Format(PritaRo.Properties.Resources.CustomEditorMenuStr, propSpec.DisplayName);
            }
            SizeF size = g.MeasureString(str, listBox.Font);
            if (size.Width > maxWidth)
            {
                maxWidth = (int)Math.Ceiling(size.Width);
            }
            height += (int)Math.Ceiling(size.Height);
            listBox.Items.Add(str);

            if (iCustomEditor2 != null)
            {
                str = iCustomEditor2.GetStandartEditorMenuString(propSpec.Index);
            }
            else
            {
                str = PritaRo.Properties.Resources.StandartEditorMenuStr;
            }
            size = g.MeasureString(str, listBox.Font);
            if (size.Width > maxWidth)
            {
                maxWidth = (int)Math.Ceiling(size.Width);
            }
            height += (int)Math.Ceiling(size.Height);
            listBox.Items.Add(str);
            g.Dispose();

            listBox.Size = new Size(maxWidth, height + 4);//4 - some padding
            // Picking an item closes the drop-down, and a font change resizes the list box to fit
            // its items.
            listBox.SelectedIndexChanged += new EventHandler(ListBox_SelectedIndexChanged);
            listBox.FontChanged += new EventHandler(listBox_FontChanged);

            // DropDownControl returns only after the drop-down closes, so SelectedIndex is read
            // afterwards.
            _windowsFormsEditorService.DropDownControl(listBox);

            if (listBox.SelectedIndex != -1 && listBox.SelectedIndex <= 1)
            {
                // Index 0 becomes 2 (customEditor) and index 1 becomes 3 (baseEditor); with no
                // selection the result stays none.
                result = (EditorUsage)(listBox.SelectedIndex + 2);
            }

            // The handlers are removed before the list box is disposed.
            listBox.SelectedIndexChanged -= new EventHandler(ListBox_SelectedIndexChanged);
            listBox.FontChanged -= new EventHandler(listBox_FontChanged);
            listBox.Dispose();

            return result;
        }

        /// <summary>
        /// Closes the drop-down as soon as the selection changes, which ends the DropDownControl
        /// call in ShowDropDownMenu.
        /// </summary>
        void ListBox_SelectedIndexChanged(object objSender, EventArgs eventArgs)
        {
            if (_windowsFormsEditorService != null)
            {
                _windowsFormsEditorService.CloseDropDown();
            }
        }

        /// <summary>
        /// Repeats the sizing from ShowDropDownMenu for the new font, but starts the width at the
        /// current width, so the list box can widen and never narrows.
        /// </summary>
        void listBox_FontChanged(object sender, EventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }
            var g = listBox.CreateGraphics();

            int maxWidth = listBox.Width;
            int height = 2 + 4; //2 - border, 4 - padding
            SizeF size;
            foreach (string str in listBox.Items)
            {
                size = g.MeasureString(str, listBox.Font);
                if (size.Width > maxWidth)
                {
                    maxWidth = (int)Math.Ceiling(size.Width);
                }
                height += (int)Math.Ceiling(size.Height);
            }
            g.Dispose();
            listBox.Size = new Size(maxWidth, height + 4);//4 - some padding
        }

        /// <summary>
        /// Hosts the custom control in a CustomUIEditorForm titled with the region's full name and
        /// the property's display name. It returns the control's value when the dialog ends with OK
        /// and that value is not null, and otherwise returns the incoming value. Without the editor
        /// service or a control, the value is returned untouched.
        /// </summary>
        private object ShowModal(TitlePropertySpec propSpec, LogotypeLib.ISLTMTitleCustomUIEditor iCustomEditor, object value)
        {
            if (_windowsFormsEditorService != null)
            {
                ICustomUIEditorControl ctrl = CreateCustomControl(propSpec, iCustomEditor);
                if (ctrl != null)
                {
                    var cuiEditorForm = new CustomUIEditorForm();
                    cuiEditorForm.Text = propSpec.Region.FullName + " " + propSpec.DisplayName;
                    cuiEditorForm.SetControl(ctrl.GetControl());
                    // The value is assigned after the control has been placed in the form.
                    ctrl.Value = value;
                    if (cuiEditorForm.ShowDialog() == DialogResult.OK)
                    {
                        object v = ctrl.Value;
                        // The value is written back through set_Prop only when the control returns
                        // the very same object reference as the incoming value; any exception from
                        // that call is ignored and the value is still returned.
                        if (v != null && v == value)
                        {
                            try
                            {
                                propSpec.Region.Design.set_Prop(propSpec.Index, v);
                            }
                            catch { }
                        }
                        if (v != null)
                        {
                            value = v;
                        }
                    }
                    cuiEditorForm.Dispose();
                }
            }
            return value;
        }

        /// <summary>
        /// Asks the COM object for the assembly name and control GUID of this property's editor,
        /// then creates the control. It fills the control with the region, property index, screen
        /// size, frame rate and region rectangle, and returns null when creation fails.
        /// </summary>
        private ICustomUIEditorControl CreateCustomControl(TitlePropertySpec propSpec, LogotypeLib.ISLTMTitleCustomUIEditor iCustomEditor)
        {
            ICustomUIEditorControl ctrl = null;
            string sDll = string.Empty; //.net dll
            string sControlGuid = string.Empty;
            iCustomEditor.GetEditorInfo(propSpec.Index, out sDll, out sControlGuid);
            ctrl = CreateControl(sDll, sControlGuid);
            if (ctrl != null)
            {
                ctrl.TitleRegion = propSpec.Region;
                ctrl.PropertyIndex = propSpec.Index;
                ctrl.TargetScreenSize = propSpec.Region.ParentBase.ScreenSize;
                ctrl.TargetFrameRate = propSpec.Region.ParentBase.FrameRate;
                ctrl.RegionRectangle = propSpec.Region.Rect;
            }
            return ctrl;
        }

        /// <summary>
        /// Loads the assembly, takes the first class whose GuidAttribute equals controlGuid and
        /// creates it with its parameterless constructor. Any exception, such as a malformed GUID
        /// or a load failure, gives null, as does a matching class that does not implement
        /// ICustomUIEditorControl.
        /// </summary>
        private ICustomUIEditorControl CreateControl(string dllName, string controlGuid)
        {
            try
            {
                var guid = new Guid(controlGuid);
                var dll = dllName;
                if (!System.IO.Path.IsPathRooted(dll))
                {
                    // A relative name is resolved against the entry assembly's folder, taken as
                    // the text up to the last backslash of its location; a location with no
                    // backslash makes Substring throw, which the catch turns into null.
                    var path = System.Reflection.Assembly.GetEntryAssembly().Location.Substring(0, System.Reflection.Assembly.GetEntryAssembly().Location.LastIndexOf("\\")) + "\\";
                    dll = System.IO.Path.Combine(path, dll);
                }
                var asm = System.Reflection.Assembly.LoadFrom(dll);
                var types = asm.GetTypes();
                Type type = null;
                foreach (var t in types)
                {
                    if (t.IsClass)
                    {
                        var attr = System.Attribute.GetCustomAttribute(t, typeof(GuidAttribute)) as GuidAttribute;
                        if (attr != null)
                        {
                            // Both sides are parsed into Guid values, so differences in letter
                            // case or accepted formatting between the two strings do not matter.
                            if (guid == new Guid(attr.Value))
                            {
                                type = t;
                                break;
                            }
                        }
                    }
                }
                if (type != null)
                {
                    return System.Activator.CreateInstance(type) as ICustomUIEditorControl;
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Read-only specs get no editor. Otherwise the result matches what EditValue does: both
        /// styles present give DropDown for the choice menu, a custom style alone is returned as
        /// is, and otherwise the base style is returned.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            var ps = GetPropertySpec(context);
            if (ps != null && ps.IsReadOnly)
            {
                return UITypeEditorEditStyle.None;
            }
            UITypeEditorEditStyle baseEditStyle = (_baseEditor != null ? _baseEditor.GetEditStyle(context) : base.GetEditStyle(context));
            UITypeEditorEditStyle customEditorStyle = UITypeEditorEditStyle.None;
            if (ps != null && ps.CustomUIEditorPresent)
            {
                var iCustomEditor = ps.Region.TitleComObject as LogotypeLib.ISLTMTitleCustomUIEditor;
                if (iCustomEditor != null)
                {
                    customEditorStyle = iCustomEditor.GetEditorType(ps.Index);                    
                }
            }
            if ((baseEditStyle != UITypeEditorEditStyle.None) && (customEditorStyle != UITypeEditorEditStyle.None))
            {
                return UITypeEditorEditStyle.DropDown;
            }
            else
            {
                if (customEditorStyle != UITypeEditorEditStyle.None)
                {
                    return customEditorStyle;
                }
                else
                {
                    return baseEditStyle;
                }
            }
        }

        /// <summary>
        /// Painting always comes from the base editor or the UITypeEditor default; the custom
        /// editor takes no part.
        /// </summary>
        public override bool GetPaintValueSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            if (_baseEditor != null)
            {
                return _baseEditor.GetPaintValueSupported(context);
            }
            else
            {
                return base.GetPaintValueSupported(context);
            }
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            if (_baseEditor == null)
            {
                base.PaintValue(e);
            }
            else
            {
                _baseEditor.PaintValue(e);
            }
        }
    }
}
