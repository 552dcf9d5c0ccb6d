/*
 * Drop-down editor for double properties held in PropertyBag objects, from one bag or from each
 * bag of a multi-selection. EditValue gathers the matching TitlePropertySpecDouble specs, shows a
 * TrackBarExDouble set from the first spec's range, and track_Scroll writes each change straight
 * into all gathered specs. The instance fields carry that state only while the dialog is open. The
 * value handed back is the one passed in, so edits reach the specs only through the handler.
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
	internal class TitleDoubleEditor : UITypeEditor
	{
		#region Variables (2) 


		/// <summary>
		/// Set at the start of EditValue so that track_Scroll can reach the specs; both are reset
		/// to null once the dialog has closed.
		/// </summary>
		private IWindowsFormsEditorService _windowsFormsEditorService = null;
		private TitlePropertySpecDouble[] _propSpecs = null;
		
		#endregion Variables 

		#region Functions (5) 

		// Public Functions (3) 

		 
		public TitlePropertySpecDouble[] FindPropertySpecDouble(ITypeDescriptorContext context)
		{
			// Picks the spec named like the edited property from the bag, or from every array
			// element, each of which must be a PropertyBag or the foreach cast throws; bags
			// holding another spec type are skipped.
			ArrayList specs = new ArrayList();

      PropertyBag bag = context.Instance as PropertyBag;
      if (bag != null)
      {
        int index = bag.Properties.IndexOf(context.PropertyDescriptor.Name);

        if (index != -1 && bag.Properties[index] is TitlePropertySpecDouble)
        {
          specs.Add(bag.Properties[index]);
        }
      }
      else if (context.Instance is Array)
      {
        foreach (PropertyBag pb in (Array)context.Instance)
        {
          int index = pb.Properties.IndexOf(context.PropertyDescriptor.Name);

          if (index != -1 && pb.Properties[index] is TitlePropertySpecDouble)
          {
            specs.Add(pb.Properties[index]);
          }
        }
      }

			// Returns null rather than an empty array, and EditValue treats both as nothing to
			// edit.
			if (specs.Count == 0)
			{
				return null;
			}

      return (TitlePropertySpecDouble[])specs.ToArray(typeof(TitlePropertySpecDouble));
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context != null && context.Instance != null && provider != null) 
			{
				_propSpecs = FindPropertySpecDouble(context);
				_windowsFormsEditorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

				if (_windowsFormsEditorService != null && _propSpecs != null && _propSpecs.Length != 0)
				{
					TrackBarExDouble track = new TrackBarExDouble();
					track.BackColor = SystemColors.Control;
					// Range and precision are set between BeginInit and EndInit, and only the
					// first spec's Min and Max are used.
					track.BeginInit();
					track.Minimum = _propSpecs[0].Min;
					track.Maximum = _propSpecs[0].Max;
					track.Precision = 1;
                    track.EndInit();
					
					if (value != null && value is double)
					{
						track.Value = (double)value;
					} else
					{
						// DefaultValue must hold a boxed double, because this cast unboxes and
						// throws for any other type.
						track.Value = (double)_propSpecs[0].DefaultValue;
					}

					track.ValueChanged += new EventHandler(track_Scroll);

                    // The service object must itself be a Control. The track sits right-aligned
                    // below the focused child: Right 300, Bottom 40 and width 200 give (100, 41),
                    // which is converted to screen coordinates and clamped at 0.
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
					// Blocks until closed; the handler is then detached and the track disposed, so
					// no spec is written afterwards.
					track.ShowDialog(workControl.FindForm());
					track.ValueChanged -= new EventHandler (track_Scroll);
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
				// The same boxed value goes to every spec, so all selected objects move together.
				object val = track.Value;
				foreach (TitlePropertySpecDouble ps in _propSpecs)
				{
					ps.Value = val;
				}
			}
		}
			
		#endregion Functions 

	}
}
