// Stand-in for the phone SDK's System.Windows.MessageBox: shown on the host's screen, answered by the host.
using System;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // OK-only boxes return OK at once here; the phone SDK blocks until the user dismisses
            // them.
            PhoneStub.Screen.Show("MessageBox [" + caption + "] " + messageBoxText + (button == MessageBoxButton.OKCancel ? " (OK/Cancel)" : " (OK)"));
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return PhoneStub.Screen.NextAnswer() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}
