/*
 * Reuses SlidingMessage unchanged except that AllowConcurrentMessages always returns true.
 */
namespace TalmeTra.Views.CustomControl
{
    public class ConcurrentSlidingMessage : SlidingMessage
    {
        protected override bool AllowConcurrentMessages
        {
            get
            {
                return true;
            }
        }
    }
}
