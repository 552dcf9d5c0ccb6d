// Stand-in for the maker's ExtendedInterface library: the colour editor of its property-grid
// customizer.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ExtendedInterface.Windows.Forms.ProprtyGridCustomizer
{
    /// <summary>Edits a System.Drawing.Color in a ColorDialog and paints the colour as the row's swatch.</summary>
    public class ColorEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>Cancelling the dialog keeps the old value.</summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new ColorDialog())
            {
                dialog.FullOpen = true;
                if (value is Color)
                {
                    dialog.Color = (Color)value;
                }
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    value = dialog.Color;
                }
            }
            return value;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value is Color)
            {
                using (var brush = new SolidBrush((Color)e.Value))
                {
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
            }
        }
    }
}
