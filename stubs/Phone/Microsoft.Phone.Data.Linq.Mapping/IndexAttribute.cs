// Stand-in for the phone SDK's Microsoft.Phone.Data.Linq.Mapping namespace: the app only imports it, so one attribute type keeps the using valid.
using System;

namespace Microsoft.Phone.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IndexAttribute : Attribute
    {
    }
}
