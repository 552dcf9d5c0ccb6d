/*
 * Drop-down editor for int properties held in PropertyBag objects, from a single bag or from each
 * bag of a multi-selection array. EditValue gathers the matching TitlePropertySpecInt32 specs,
 * sets a TrackBarExDouble to the first spec's range with Precision 0, and shows it through the
 * editor service. While it is open, track_Scroll converts each change to int and writes it to
 * every gathered spec. The original value is returned unchanged, and the fields are cleared after
 * the dialog closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using ExtendedInterface.Windows.Forms;
using System.Windows.Forms.Design;

namespace PritaRo.TitleProperties
{
	internal class TitleInt32Editor : UITypeEditor
	{
		#region Variables (2) 

		/// <summary>
		/// Live only during one EditValue call so that track_Scroll can find the specs; cleared
		/// again afterwards.
		/// </summary>
		private IWindowsFormsEditorService _windowsFormsEditorService = null;
		private TitlePropertySpecInt32[] _propSpecs = null;
		
		#endregion Variables 

		#region Functions (5) 

		// Public Functions (3) 

		public TitlePropertySpecInt32[] FindPropertySpecInt32(ITypeDescriptorContext context)
		{
			// Every array element must be a PropertyBag, or the foreach cast throws; a bag is
			// skipped when it lacks the property or holds a spec of another type.
			ArrayList specs = new ArrayList();

      PropertyBag bag = context.Instance as PropertyBag;
      if (bag != null)
      {
        int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);

        if (index != -1 && bag.Properties[index] is TitlePropertySpecInt32)
        {
          specs.Add(bag.Properties[index]);
        }
      }
      else if (context.Instance is Array)
      {
        foreach (PropertyBag pb in (Array)context.Instance)
        {
          int index = pb.Properties.IndexOf(context.PropertyDescriptor.Name);

          if (index != -1 && pb.Properties[index] is TitlePropertySpecInt32)
          {
            specs.Add(pb.Properties[index]);
          }
        }
      }

			// An empty result becomes null, which EditValue checks together with a zero length.
			if (specs.Count == 0)
			{
				return null;
			}

      return (TitlePropertySpecInt32[])specs.ToArray(typeof(TitlePropertySpecInt32));
			
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
            if (context != null && context.Instance != null && provider != null) 
			{
				_propSpecs = FindPropertySpecInt32(context);
				_windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

				if (_windowsFormsEditorService != null && _propSpecs != null && _propSpecs.Length != 0)
				{
					TrackBarExDouble track = new TrackBarExDouble();
					track.BackColor = SystemColors.Control;
					// Precision 0 is set inside the BeginInit/EndInit bracket together with the
					// first spec's Min and Max; the other specs' ranges are ignored.
					track.BeginInit();
					track.Precision = 0;
					track.Minimum = _propSpecs[0].Min;
					track.Maximum = _propSpecs[0].Max;
                    track.EndInit(); 
					
                    if (value != null && value is int)
					{
						track.Value = (int)value;
					} 
					else
					{
						// The default must be a boxed int, because the unboxing cast throws for
						// any other type.
						track.Value = (int)_propSpecs[0].DefaultValue;
					}
					
					track.ValueChanged += new EventHandler(track_Scroll);

                    // The editor service has to be a Control; the track is right-aligned under its
                    // focused child, or under the service control when no child has focus, and
                    // negative screen coordinates are clamped to 0.
                    Control workControl = _windowsFormsEditorService as Control;
                    Control focusedControl = null;

                    foreach (Control control in workControl.Controls)
                    {
                      if (control.Focused)
                      {
                        focusedControl = control;
                        break;
                      }
                    }

                    if (focusedControl == null)
                    {
                      focusedControl = workControl;
                    }
                    
                    Point p = new Point(focusedControl.Right - track.Width, focusedControl.Bottom + 1);
                    p = focusedControl.Parent.PointToScreen(p);
					track.Location = new Point(Math.Max(0, p.X), Math.Max(0, p.Y));
					// Opened through the editor service, unlike the double editor, which calls the
					// track's own ShowDialog; the handler is removed and the track disposed once
					// it returns.
					_windowsFormsEditorService.ShowDialog(track);
					track.ValueChanged -= new EventHandler(track_Scroll);
					track.Dispose();
					_windowsFormsEditorService = null;
					_propSpecs = null;
				}
			}

			return value;

		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		// Private Functions (2) 

		private void buttonOk_Click(object sender, EventArgs e) 
		{
			if (_windowsFormsEditorService != null) 
			{
				_windowsFormsEditorService.CloseDropDown();
			}
		}

		private void track_Scroll(object sender, EventArgs e)
		{
			TrackBarExDouble track = sender as TrackBarExDouble;
			if (track != null)
			{
				// Converted to int before boxing, so each spec receives an int, the same type
				// EditValue expects when it unboxes.
				object val = (int)track.Value;
				foreach (TitlePropertySpecInt32 ps in _propSpecs)
				{
					ps.Value = val;
				}
			}
		}
			
		#endregion Functions 
 
	}
}
