/*
 * Shows a two-button alert through the XNA Guide and blocks the calling thread until the user
 * answers. This turns the asynchronous Guide callback into a synchronous MessageBoxResult. The
 * static _shouldExit flag is the only link between the callback and the waiting loop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace TalmeTra.Views.CustomControl
{
    public class QuitMessageBox
    {
        // Value that stores the option button selected
        // -1 => no selection
        //  1 => OK
        //  0 => Cancel
        static int _shouldExit = -1;

        public static MessageBoxResult Show(string title, string content)
        {
            // If the Guide is already showing something, no box is opened and Cancel is returned
            // at once.
            if (Guide.IsVisible)
            {
                return MessageBoxResult.Cancel;
            }
            Guide.BeginShowMessageBox(title, content,
                new string[] { "确定", "取消" }, 0, MessageBoxIcon.Alert,
                asyncResult =>
                {
                    int? returned =
                        Guide.EndShowMessageBox(asyncResult);
                    if (returned != null && returned == 0)
                    {
                        _shouldExit = 1;
                    }
                    else
                    {
                        _shouldExit = 0;
                    }
                }, null);
            // Polls every millisecond. Only the first button (index 0) maps to OK; any other
            // answer, including a null from a dismissed box, maps to Cancel.
            while (true)
            {
                if (_shouldExit == 1)
                {
                    return MessageBoxResult.OK;
                }
                else if (_shouldExit == 0)
                {
                    _shouldExit = -1;
                    return MessageBoxResult.Cancel;
                }
                Thread.Sleep(1);
            }
        }
    }
}
