// Stand-in for the phone SDK's System.Windows.Ink namespace (only named by `using` directives in the app).
using System;

namespace System.Windows.Ink
{
    public sealed class Stroke : DependencyObject
    {
    }
}
