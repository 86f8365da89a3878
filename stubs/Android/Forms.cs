// Stand-in for Xamarin.Forms.Platform.Android, Xamarin.Forms.Maps.Android and Xamarin.FormsMaps: the
// entry points, renderer bases and platform services that the head calls, run on the stand-in phone.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices(Phone.Current);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResources>();
            Registrar.Registered.Register(typeof(Entry), typeof(EntryRenderer));
            Registrar.Registered.Register(typeof(Button), typeof(ButtonRenderer));
            Registrar.Registered.Register(typeof(Label), typeof(LabelRenderer));
            Registrar.Registered.Register(typeof(Image), typeof(ImageRenderer));
            Registrar.Registered.Register(typeof(ListView), typeof(ListViewRenderer));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class AndroidSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class AndroidTicker : Ticker
    {
        readonly Phone phone;
        Timer timer;
        public AndroidTicker(Phone phone) { this.phone = phone; }
        protected override void EnableTimer() => timer = new Timer(_ => phone.Post(() => SendSignals(16)), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    /// <summary>The app's isolated storage, where UriImageSource keeps its cache.</summary>
    sealed class AndroidIsolatedStorage : IIsolatedStorageFile
    {
        readonly System.IO.IsolatedStorage.IsolatedStorageFile store = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();

        public Task CreateDirectoryAsync(string path) { store.CreateDirectory(path); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(store.OpenFile(path, mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        readonly Phone phone;
        public AndroidPlatformServices(Phone phone) { this.phone = phone; }

        public bool IsInvokeRequired => !phone.OnUiThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => phone.Post(action);
        public Ticker CreateTicker() => new AndroidTicker(phone);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size == NamedSize.Large ? 22 : 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AndroidIsolatedStorage();
        public void OpenUriAction(Uri uri) => phone.Show("[open] " + uri);
        public void QuitApplication() => phone.Quit();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => phone.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle) =>
            Forms.Internals.Registrar.Registered.Register(typeof(Forms.Maps.Map), typeof(Forms.Maps.Android.MapRenderer));
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        protected void LoadApplication(Application application) => Phone.Current.LoadApplication(application);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            TElement old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            Children.Clear();
            AddView(control);
        }

        protected virtual TNativeView CreateNativeControl() => null;

        /// <summary>Copies the element's state into the native control: all of it, or the one property that changed.</summary>
        internal virtual void UpdateControl(string property) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                TNativeView control = CreateNativeControl();
                if (control != null) SetNativeControl(control);
            }
            if (Control != null) UpdateControl(null);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null) UpdateControl(e.PropertyName);
        }
    }

    public class ViewRenderer : ViewRenderer<View, global::Android.Views.View>
    {
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);

        internal override void UpdateControl(string property)
        {
            if (property == null || property == Entry.TextProperty.PropertyName) Control.Text = Element.Text ?? "";
            if (property == null || property == Entry.PlaceholderProperty.PropertyName) Control.Hint = Element.Placeholder;
            if (property == null || property == VisualElement.IsEnabledProperty.PropertyName) Control.Enabled = Element.IsEnabled;
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context);

        internal override void UpdateControl(string property)
        {
            if (property == null || property == Button.TextProperty.PropertyName) Control.Text = Element.Text ?? "";
            if (property == null || property == VisualElement.IsEnabledProperty.PropertyName) Control.Enabled = Element.IsEnabled;
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);

        internal override void UpdateControl(string property)
        {
            if (property == null || property == Label.TextProperty.PropertyName) Control.Text = Element.Text ?? "";
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        protected override global::Android.Widget.ImageView CreateNativeControl() => new global::Android.Widget.ImageView(Context);

        internal override void UpdateControl(string property)
        {
            if (property == null || property == Image.SourceProperty.PropertyName) Control.Source = Phone.DescribeSource(Element.Source);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) e.NewElement.ScrollToRequested += (sender, args) => Control.PerformScroll(0);
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Gms.Maps;
    using global::Android.Gms.Maps.Model;
    using Xamarin.Forms.Platform.Android;

    public class MapRenderer : ViewRenderer
    {
        protected override global::Android.Views.View CreateNativeControl() => new MapView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is Map map)
            {
                map.Pins.CollectionChanged += (sender, args) => UpdateMarkers(map);
                UpdateMarkers(map);
            }
        }

        /// <summary>The map's markers follow its pins, titled by their labels.</summary>
        void UpdateMarkers(Map map)
        {
            var markers = ((MapView)Control).Map.Markers;
            markers.Clear();
            markers.AddRange(map.Pins.Select(p => new Marker(p.Label, new LatLng(p.Position.Latitude, p.Position.Longitude))));
        }
    }
}
