/*
 * Lets a plug-in editor control change a title property in two ways: ShowDropDown runs it inside
 * the property grid's drop-down, and CustomUIEditorForm hosts it in a modal dialog with OK and
 * Cancel. In both, the control's Closed event carries the DialogResult that decides whether its
 * Value is kept, and a null Value never replaces the old one.
 */
namespace PritaRo.TitleProperties
{
    using System;
    using System.Windows.Forms;

    public partial class CustomUIEditor
    {
        /// <summary>
        /// Runs the plug-in control in the grid's drop-down until the control reports Closed; its
        /// value is taken when it closes with OK.
        /// </summary>
        private object ShowDropDown(TitlePropertySpec propSpec, LogotypeLib.ISLTMTitleCustomUIEditor iCustomEditor, object value)
        {
            // Without the grid's editor service there is nowhere to show the drop-down, so the
            // value comes back unchanged.
            if (_windowsFormsEditorService == null)
            {
                return value;
            }
            ICustomUIEditorControl ctrl = CreateCustomControl(propSpec, iCustomEditor);
            if (ctrl == null)
            {
                return value;
            }
            // Starts as Cancel, so a drop-down closed without the control raising Closed (for
            // example by clicking outside it) keeps the old value.
            DialogResult result = DialogResult.Cancel;
            // CloseDropDown ends the blocking DropDownControl call below, which is how a Closed
            // raised by the control returns to this method.
            EventHandler<CustomControlEventArgs> closed = (sender, e) =>
            {
                result = e.Result;
                _windowsFormsEditorService.CloseDropDown();
            };
            // Set before the control is shown, so it opens on the current value.
            ctrl.Value = value;
            ctrl.Closed += closed;
            _windowsFormsEditorService.DropDownControl(ctrl.GetControl());
            // Unhooked so a later Closed on this control cannot try to close a drop-down that is
            // already gone.
            ctrl.Closed -= closed;
            if (result == DialogResult.OK && ctrl.Value != null)
            {
                value = ctrl.Value;
            }
            return value;
        }
    }

    /// <summary>
    /// Dialog that hosts a plug-in editor control above OK and Cancel; a control that reports
    /// Closed closes it with its result.
    /// </summary>
    public class CustomUIEditorForm : Form
    {
        private readonly Panel _panel = new Panel();

        public CustomUIEditorForm()
        {
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            // With right-to-left flow, the first button added sits at the far right, so Cancel
            // ends up to the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // Added before the bottom-docked buttons, so the buttons take their strip first and
            // the panel fills what is left.
            _panel.Dock = DockStyle.Fill;
            Controls.Add(_panel);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        public void SetControl(Control control)
        {
            _panel.Controls.Clear();
            control.Dock = DockStyle.Fill;
            // A 150 by 100 control gives a 200 by 140 client area: width at least 200, with 40
            // pixels more height for the button row.
            ClientSize = new System.Drawing.Size(Math.Max(control.Width, 200), control.Height + 40);
            _panel.Controls.Add(control);
            ICustomUIEditorControl editor = control as ICustomUIEditorControl;
            if (editor != null)
            {
                // Setting DialogResult closes the modal form with the control's result.
                editor.Closed += (sender, e) => DialogResult = e.Result;
            }
        }
    }
}
