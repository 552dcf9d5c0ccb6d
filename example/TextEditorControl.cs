using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PritaRo.TitleProperties;

namespace PritaRo.Example
{
    /// <summary>
    /// The caller's own editor of element properties that ask for a custom editor; CustomUIEditor
    /// finds it in this assembly by its Guid. The text goes back as the type of the value it was
    /// given; OK ends the edit.
    /// </summary>
    [Guid("5c0f3f52-8a4e-4d0b-9c61-2b7e1f0d9a35")]
    public class TextEditorControl : UserControl, ICustomUIEditorControl
    {
        private readonly TextBox _text = new TextBox();
        private Type _type = typeof(string);

        public event EventHandler<CustomControlEventArgs> Closed;

        public TextEditorControl()
        {
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Right;
            ok.Click += delegate
            {
                EventHandler<CustomControlEventArgs> closed = Closed;
                if (closed != null) closed(this, new CustomControlEventArgs(DialogResult.OK));
            };
            _text.Dock = DockStyle.Fill;
            Controls.Add(_text);
            Controls.Add(ok);
            Size = new Size(240, 24);
        }

        public Control GetControl()
        {
            return this;
        }

        public double TargetFrameRate { get; set; }

        public Size TargetScreenSize { get; set; }

        public Rectangle RegionRectangle { get; set; }

        public TitleRegionBase TitleRegion { get; set; }

        public int PropertyIndex { get; set; }

        public object Value
        {
            get { return Convert.ChangeType(_text.Text, _type, CultureInfo.InvariantCulture); }
            set
            {
                _type = value != null ? value.GetType() : typeof(string);
                _text.Text = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
