// Stand-in for the Android platform types that the app calls (the Android workload is not here).
namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        // Android ends the app's process; the stand-in ends this one.
        public static void KillProcess(int pid)
        {
            if (pid == Environment.ProcessId)
                Environment.Exit(0);
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent
    {
        public Intent(string action) => Action = action;
        public string Action { get; }
        public ActivityFlags Flags { get; private set; }
        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class Context
    {
        // No settings screen here: the request is written out instead.
        public void StartActivity(Intent intent) => Console.WriteLine($"START {intent.Action}");
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Widget
{
    // An entry's platform view; the phone stand-in gives views none, and has no text selection.
    public class EditText
    {
        public void SelectAll() { }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    // Stand-in for the base class that the Android build generates for Resource.Designer.cs.
    public class ResourceConstant
    {
    }
}
