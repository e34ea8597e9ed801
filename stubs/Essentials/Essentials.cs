// Stand-in for the device parts of Xamarin.Essentials that the app calls. The served 1.8.1 throws
// NotImplementedInReferenceAssemblyException off a phone and has no place to plug an implementation in, so
// the phone stand-in (the host) sets the network state and the app's version here.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        // Switched by the phone stand-in (its offline and online commands).
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class VersionTracking
    {
        // The installed app's version; the phone stand-in sets it from the app's own assembly.
        public static string CurrentVersion { get; set; }
    }

    public static class Vibration
    {
        public static void Vibrate()
        {
            Console.WriteLine("vibrate");
        }
    }
}
