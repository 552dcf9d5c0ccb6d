using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ExtendedInterface.Windows.Forms;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Drop-down track bar for numeric properties (INumEditable&lt;T&gt;); range, precision and
    /// default come from the first property found, and every change is written to all of them
    /// while the bar moves.
    /// </summary>
    public class TitleNumEditor<T> : UITypeEditor where T : IConvertible
    {
        private INumEditable<T>[] _propSpecs;

        public TitleNumEditor()
        {
        }

        /// <summary>
        /// The specs behind the edited row: from the bag, or from each bag of a multi-selection.
        /// Null when none is numeric of type T.
        /// </summary>
        public virtual INumEditable<T>[] FindPropertySpec(ITypeDescriptorContext context)
        {
            ArrayList specs = new ArrayList();
            IEnumerable bags = context.Instance as Array ?? new object[] { context.Instance };
            foreach (object o in bags)
            {
                PropertyBag bag = o as PropertyBag;
                int index = bag != null ? bag.Properties.IndexOf(context.PropertyDescriptor.Name) : -1;
                if (index != -1 && bag.Properties[index] is INumEditable<T>)
                {
                    specs.Add(bag.Properties[index]);
                }
            }
            return specs.Count == 0 ? null : (INumEditable<T>[])specs.ToArray(typeof(INumEditable<T>));
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context == null || context.Instance == null || provider == null)
            {
                return value;
            }
            IWindowsFormsEditorService service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            _propSpecs = FindPropertySpec(context);
            if (service != null && _propSpecs != null)
            {
                TrackBarExDouble track = new TrackBarExDouble();
                track.BackColor = SystemColors.Control;
                track.BeginInit();
                track.Precision = _propSpecs[0].Precision;
                track.Minimum = Convert.ToDouble(_propSpecs[0].Min);
                track.Maximum = Convert.ToDouble(_propSpecs[0].Max);
                track.EndInit();
                track.Value = Convert.ToDouble(value is T ? value : _propSpecs[0].DefaultValue);
                double start = track.Value;
                track.ValueChanged += track_ValueChanged;

                Control grid = service as Control;
                if (grid != null)
                {
                    // Right-aligned just below the row's focused edit box, else below the grid.
                    Rectangle below = grid.ClientRectangle;
                    foreach (Control control in grid.Controls)
                    {
                        if (control.ContainsFocus)
                        {
                            below = control.Bounds;
                        }
                    }
                    below = grid.RectangleToScreen(below);
                    track.Location = new Point(Math.Max(0, below.Right - track.Width), Math.Max(0, below.Bottom + 1));
                }
                service.ShowDialog(track);
                track.ValueChanged -= track_ValueChanged;
                // The grid sets the value given back, so a moved bar gives its own.
                if (track.Value != start)
                {
                    value = Convert.ChangeType(track.Value, typeof(T));
                }
                track.Dispose();
                _propSpecs = null;
            }
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        private void track_ValueChanged(object sender, EventArgs e)
        {
            object val = Convert.ChangeType(((TrackBarExDouble)sender).Value, typeof(T));
            foreach (INumEditable<T> spec in _propSpecs)
            {
                spec.Value = val;
            }
        }
    }
}
