// Stand-in for Microsoft.AppCenter.Crashes and Microsoft.AppCenter.Analytics: no AppCenter service
// exists here, so a tracked error is written to standard error instead of being uploaded.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.Error.WriteLine("Crashes.TrackError: " + exception);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Exist-only: the app imports the namespace and calls nothing in it.
    /// </summary>
    public static class Analytics
    {
    }
}
