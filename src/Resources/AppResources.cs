namespace TalmeTra.Resources
{
    /// <summary>
    /// The app's localized strings. The texts are written in the code and XAML, so nothing is
    /// read from here yet.
    /// </summary>
    public class AppResources
    {
    }
}
