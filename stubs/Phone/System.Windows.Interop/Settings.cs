// Stand-in for the phone SDK's System.Windows.Interop namespace (only named by `using` directives in the app).
using System;

namespace System.Windows.Interop
{
    public sealed class Settings
    {
    }
}
