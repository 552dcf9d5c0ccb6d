// Stand-in for the maker's ExtendedInterface library: its drop-down track bar for numbers with a
// given number of decimals (TrackBarExDouble).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExtendedInterface.Windows.Forms
{
    /// <summary>
    /// A small tool window with a track bar from Minimum to Maximum in steps of one unit of the
    /// last of Precision decimals (at most MaxSteps steps), and the value above it. Moving the bar
    /// raises ValueChanged; Enter, Escape or leaving the window closes it.
    /// </summary>
    public class TrackBarExDouble : Form
    {
        const int MaxSteps = 10000;
        readonly TrackBar _track = new TrackBar();
        readonly Label _label = new Label();
        double _minimum;
        double _maximum = 100;
        double _value;
        uint _precision;
        bool _initializing;
        bool _updating;

        public event EventHandler ValueChanged;

        public TrackBarExDouble()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            KeyPreview = true;
            ClientSize = new Size(240, 64);
            _label.Dock = DockStyle.Top;
            _label.TextAlign = ContentAlignment.MiddleCenter;
            _track.Dock = DockStyle.Fill;
            _track.TickStyle = TickStyle.None;
            _track.ValueChanged += delegate
            {
                if (!_updating)
                {
                    SetValue(FromPosition(_track.Value));
                }
            };
            Controls.Add(_track);
            Controls.Add(_label);
            UpdateTrack();
        }

        public double Minimum
        {
            get { return _minimum; }
            set { _minimum = value; UpdateTrack(); }
        }

        public double Maximum
        {
            get { return _maximum; }
            set { _maximum = value; UpdateTrack(); }
        }

        /// <summary>Number of decimals of the value.</summary>
        public uint Precision
        {
            get { return _precision; }
            set { _precision = value; UpdateTrack(); }
        }

        /// <summary>Set values are kept within Minimum and Maximum.</summary>
        public double Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        /// <summary>Between BeginInit and EndInit the range is only stored, then applied at EndInit.</summary>
        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            UpdateTrack();
        }

        int Steps
        {
            get
            {
                double span = (_maximum - _minimum) * Math.Pow(10, _precision);
                return span > 0 ? (int)Math.Min(MaxSteps, Math.Round(span)) : 0;
            }
        }

        double FromPosition(int position)
        {
            int steps = Steps;
            return steps == 0 ? _minimum
                : Math.Round(_minimum + position * (_maximum - _minimum) / steps, (int)Math.Min(_precision, 15));
        }

        void SetValue(double value)
        {
            value = Math.Max(_minimum, Math.Min(_maximum, value));
            bool changed = value != _value;
            _value = value;
            ShowValue();
            if (changed)
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void UpdateTrack()
        {
            if (_initializing)
            {
                return;
            }
            _track.Minimum = 0;
            _track.Maximum = Steps;
            _track.LargeChange = Math.Max(1, Steps / 10);
            _value = Math.Max(_minimum, Math.Min(_maximum, _value));
            ShowValue();
        }

        void ShowValue()
        {
            int steps = Steps;
            _updating = true;
            _track.Value = steps == 0 ? 0 : (int)Math.Round((_value - _minimum) * steps / (_maximum - _minimum));
            _updating = false;
            _label.Text = _value.ToString("F" + _precision);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Close();
        }
    }
}
