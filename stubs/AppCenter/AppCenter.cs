// Stand-in for Microsoft.AppCenter, .Analytics, .Crashes and .Push, which NuGet does not serve here.
// Telemetry is a service that is not rebuilt: each call the app makes writes one line to stderr.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("appcenter: start " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.Error.WriteLine("appcenter: event " + name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var where = properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine("appcenter: error " + where + ": " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}

namespace Microsoft.AppCenter.Push
{
    public class Push
    {
    }
}
