/*
 * Shows property-loading errors and warnings as localized topmost message boxes, or answers them
 * without any dialog. Every Show overload funnels into the string-based InternalShow. The message
 * type picks the template key, buttons and icon. The static Suppress and IgnoreWarning flags can
 * return an answer directly, and long messages are cut to a line cap before display.
 */
namespace PritaRo
{
    using System;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ExtendedInterface.Localization;

    public class WarningBox
    {
        /// <summary>
        /// Show(ex, name) treats an exception whose HRESULT equals this value as a warning; any
        /// other HRESULT is shown as an error.
        /// </summary>
        public const int HWarningResult = -2147213312;
        /// <summary>
        /// Cap on non-empty lines kept from a message before the last kept line is replaced by
        /// "...".
        /// </summary>
        private const int maxLines = 50;

        static WarningBox()
        {
            Suppress = false;
            IgnoreWarning = false;
        }

        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private WarningBox()
        {
        }

        public static System.Windows.Forms.DialogResult Show(System.Exception ex, string name)
        {
            if (Marshal.GetHRForException(ex) == HWarningResult)
            {
                return InternalShow(ex, name, MessageType.Warning, 2);
            }
            return InternalShow(ex, name, MessageType.Error, 2);
        }

        public static System.Windows.Forms.DialogResult Show(System.Exception ex, string name, MessageType type)
        {
            return InternalShow(ex, name, type, 2);
        }

        protected static System.Windows.Forms.DialogResult InternalShow(System.Exception ex, string name, MessageType type, int stackLevel)
        {
            // Caption is the localized "PropertyLoadErrorCaption" template filled with name; the
            // body is ex.Message.
            string caption = LocalizationManager.Inst.Format(typeof(WarningBox), "PropertyLoadErrorCaption", new object[] { name });
            string message = ex.Message;
            return InternalShow(message, caption, type, stackLevel);
        }

        protected static System.Windows.Forms.DialogResult InternalShow(string message, string caption, MessageType type, int stackLevel)
        {
            // Defaults describe an Error: "PropertyLoadError", an OK button and the Hand icon.
            // Only the two warning types switch to Yes/No with the Question icon.
            string messageKey = "PropertyLoadError";
            System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK;
            System.Windows.Forms.MessageBoxIcon icon = System.Windows.Forms.MessageBoxIcon.Hand;
            switch (type)
            {
                case MessageType.Warning:
                    {
                        messageKey = "PropertyLoadWarning";
                        buttons = System.Windows.Forms.MessageBoxButtons.YesNo;
                        icon = System.Windows.Forms.MessageBoxIcon.Question;
                        break;
                    }
                case MessageType.WarningCreation:
                    {
                        messageKey = "CreatingRegionError";
                        buttons = System.Windows.Forms.MessageBoxButtons.YesNo;
                        icon = System.Windows.Forms.MessageBoxIcon.Question;
                        break;
                    }
            }
            // With Suppress set, no box is shown. Yes/No prompts return Yes if IgnoreWarning is
            // set and No otherwise, and OK prompts return OK.
            if (Suppress)
            {
                if (buttons == System.Windows.Forms.MessageBoxButtons.YesNo)
                {
                    if (!IgnoreWarning)
                    {
                        return System.Windows.Forms.DialogResult.No;
                    }
                    return System.Windows.Forms.DialogResult.Yes;
                }
                return System.Windows.Forms.DialogResult.OK;
            }
            if ((message.Split(Environment.NewLine.ToCharArray(), maxLines, StringSplitOptions.RemoveEmptyEntries)).Length == maxLines)
            {
                string[] strArray = message.Split(Environment.NewLine.ToCharArray(), maxLines, StringSplitOptions.RemoveEmptyEntries);
                strArray[49] = "...";
                message = string.Join(Environment.NewLine, strArray);
            }
            message = LocalizationManager.Inst.Format(typeof(WarningBox), messageKey, new object[] { message });
            // MB_HUGE_TOPMOST is 331776, which is TOPMOST 0x40000 plus SETFOREGROUND 0x10000 plus
            // SYSTEMMODAL 0x1000.
            return System.Windows.Forms.MessageBox.Show(message, caption, buttons, icon, System.Windows.Forms.MessageBoxDefaultButton.Button1, (System.Windows.Forms.MessageBoxOptions) MessageBoxOptionsEx.MB_HUGE_TOPMOST);
        }

        public static System.Windows.Forms.DialogResult Show(string message, string caption, MessageType type)
        {
            return InternalShow(message, caption, type, 2);
        }

        /// <summary>
        /// Chosen answer for suppressed Yes/No prompts: true gives Yes, false gives No.
        /// </summary>
        public static bool IgnoreWarning { get; set; }

        /// <summary>
        /// When true, InternalShow returns without displaying anything.
        /// </summary>
        public static bool Suppress { get; set; }

        [Flags]
        internal enum MessageBoxOptionsEx
        {
            MB_APPLMODAL = 0,
            MB_HUGE_TOPMOST = 331776,
            MB_NOFOCUS = 0x8000,
            MB_SETFOREGROUND = 0x10000,
            MB_SYSTEMMODAL = 0x1000,
            MB_TASKMODAL = 0x2000,
            MB_TOPMOST = 0x40000
        }

        public enum MessageType
        {
            Warning,
            Error,
            WarningCreation
        }
    }
}
