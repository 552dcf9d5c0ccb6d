/*
 * Contract for a custom WinForms editor control. The host supplies target frame rate, screen size,
 * region rectangle, title region, property index and value, and the control raises Closed when it
 * finishes.
 */
namespace PritaRo.TitleProperties
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [Guid("0b9d1ce4-062a-4575-8ce9-a95a09f55355")]
    public interface ICustomUIEditorControl
    {
        event EventHandler<CustomControlEventArgs> Closed;

        /// <summary>
        /// Gives the host the Windows Forms control to embed or show.
        /// </summary>
        Control GetControl();

        double TargetFrameRate { get; set; }

        Size TargetScreenSize { get; set; }

        System.Drawing.Rectangle RegionRectangle { get; set; }

        TitleRegionBase TitleRegion { get; set; }

        int PropertyIndex { get; set; }

        object Value { get; set; }
    }
}
