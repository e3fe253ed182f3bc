/*
 * FadingMessage variant whose AllowConcurrentMessages override always returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TalmeTra.Views.CustomControl
{
    public class ConcurrentFadingMessage : FadingMessage
    {
        protected override bool AllowConcurrentMessages
        {
            get { return true; }
        } 
    }
}
