// Stand-in for Android.App (Application, Activity): only the members the Android back end (002)
// calls. The application context is this stand-in's one Context with its Bluetooth adapter.
namespace Android.App
{
    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public class Activity : Android.Content.Context
    {
    }
}
