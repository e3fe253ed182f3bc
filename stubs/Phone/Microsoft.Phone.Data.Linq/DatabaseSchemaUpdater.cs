// Stand-in for the phone SDK's Microsoft.Phone.Data.Linq namespace: the app only imports it, so one empty type keeps the using valid.
using System;

namespace Microsoft.Phone.Data.Linq
{
    public sealed class DatabaseSchemaUpdater
    {
        DatabaseSchemaUpdater()
        {
        }
    }
}
