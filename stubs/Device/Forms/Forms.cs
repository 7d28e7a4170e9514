// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: gives the real Xamarin.Forms core the
// phone's platform services (main thread, timers, named sizes, "Android"), its device info and the
// system resources, and makes DependencyService see the app's [assembly: Dependency] classes.
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object gate = new object();
        static bool servicesSet;

        public static void Init(Activity activity, Bundle bundle)
        {
            lock (gate)
            {
                if (!servicesSet)
                {
                    Device.PlatformServices = new Stubs.PhoneServices();
                    Device.Info = new Stubs.PhoneInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, Stubs.PhoneResources>();
                    servicesSet = true;
                }
                if (activity != null) RegisterDependencies(activity.GetType().Assembly);
            }
        }

        // DependencyService.Initialize scans only once per process, so the [assembly: Dependency]
        // types of the app are registered one by one (Register<T> ignores a type it already has).
        static void RegisterDependencies(Assembly app)
        {
            var register = typeof(DependencyService).GetMethods()
                .First(m => m.Name == "Register" && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            foreach (var attr in app.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                register.MakeGenericMethod((Type)attr.ConstructorArguments[0].Value).Invoke(null, null);
        }
    }
}

namespace Stubs
{
    using Xamarin.Forms;

    class PhoneServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Handset.IsMain;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light, whatever the phone's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Handset.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Handset.StartTimer(interval, callback);
        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        /// <summary>
        /// Every named colour gives Color.Default here.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Gives a null stream for any uri, where the real service downloads the content.
        /// </summary>
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromResult<System.IO.Stream>(null);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the phone stand-in");
        public void OpenUriAction(Uri uri) => Handset.Record("open " + uri.OriginalString);
        /// <summary>
        /// Empty: the app is not closed.
        /// </summary>
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 20 whatever its content and constraints, where Android
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }
    }

    // Drives Xamarin.Forms animations at about 60 frames a second on the main thread.
    class PhoneTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() =>
            timer = new Timer(_ => Handset.Post(() => SendSignals(), quiet: true), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
