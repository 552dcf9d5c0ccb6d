/*
 * Event data carrying the DialogResult with which a custom editor control finished; only derived
 * classes can change it.
 */
namespace PritaRo.TitleProperties
{
    using System;

    [Serializable]
    public class CustomControlEventArgs : EventArgs
    {
        public System.Windows.Forms.DialogResult Result { get; protected set; }

        public CustomControlEventArgs(System.Windows.Forms.DialogResult result)
        {
            Result = result;
        }
    }
}
