using System;

namespace TalmeTra.Views.CustomControl
{
    /// <summary>
    /// Asks for the next page of a list: firstGet true starts again from page one; onComplete
    /// receives "success" or "failure".
    /// </summary>
    public delegate void GettingMoreEventHandler(bool firstGet, Action<string> onComplete);
}
