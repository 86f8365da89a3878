// The stand-in phone: it runs the head's activities as Android would (launcher, activity results,
// resources and assets by id), shows the Xamarin.Forms application on a text screen with the
// registered renderers, and takes typed input. One UI thread (a looper) runs all the app's work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Maps;
using Android.OS;
using Activity = Android.App.Activity;
using View = Xamarin.Forms.View;
using ViewGroup = Android.Views.ViewGroup;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Map = Xamarin.Forms.Maps.Map;

namespace Android
{
    /// <summary>Device settings: the app's personal folder, the network proxy and the certificate it trusts, a GPS fix, the locale.</summary>
    public sealed class PhoneSettings
    {
        public string DataFolder = Path.Combine(Path.GetTempPath(), "eventdrones-phone");
        public string Proxy = "127.0.0.1:8877";
        public string CertificateFile = Path.Combine(Path.GetTempPath(), "eventdrones-server.crt");
        public Tuple<double, double> Gps;
        public string Locale = "it-IT";

        public static PhoneSettings Parse(string[] args)
        {
            var settings = new PhoneSettings();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": settings.DataFolder = args[i + 1]; break;
                    case "--proxy": settings.Proxy = args[i + 1]; break;
                    case "--cert": settings.CertificateFile = args[i + 1]; break;
                    case "--gps": settings.Gps = Phone.ParsePosition(args[i + 1].Split(',')); break;
                    case "--locale": settings.Locale = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return settings;
        }
    }

    /// <summary>An exception escaped the app: the phone shows it as a crash.</summary>
    public sealed class PhoneCrashException : Exception
    {
        public PhoneCrashException(Exception inner) : base("CRASH: " + inner, inner) { }
    }

    public sealed class Phone
    {
        static int httpInFlight;
        static long lastPost;

        public static Phone Current { get; private set; }

        readonly Assembly head;
        readonly string headFolder;
        readonly Dictionary<int, (string Type, string Name)> resources = new Dictionary<int, (string, string)>();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<Activity> activities = new List<Activity>();
        readonly List<Page> modals = new List<Page>();
        readonly List<string> shown = new List<string>();
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        readonly Queue<string> pendingInput = new Queue<string>();
        TextReader input;
        TextWriter output = TextWriter.Null;
        Thread uiThread;
        Application application;
        Page shownPage;
        Tuple<double, double> gps;
        readonly CultureInfo culture;
        string certificateFile, trustedCertificate;

        public Phone(Assembly head, PhoneSettings settings)
        {
            this.head = head;
            headFolder = Path.GetDirectoryName(head.Location);
            Type resource = head.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            foreach (Type kind in resource.GetNestedTypes())
                foreach (FieldInfo field in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    resources[(int)field.GetRawConstantValue()] = (kind.Name.ToLowerInvariant(), field.Name);
            Resources = new Resources(this);
            Assets = new AssetManager(Path.Combine(headFolder, "Assets"));

            // The app's personal folder: .NET finds it at $HOME/Documents.
            Directory.CreateDirectory(Path.Combine(settings.DataFolder, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(settings.DataFolder));
            culture = new CultureInfo(settings.Locale);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            var proxy = new WebProxy("http://" + settings.Proxy);
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
            certificateFile = settings.CertificateFile;
            gps = settings.Gps;
            Plugin.StandInDevice.Ask = Ask;
            Plugin.StandInDevice.Print = Show;
            Plugin.StandInDevice.Gps = () => gps;
            // The app waits for network answers on its UI thread; the phone's network stack must not wait for a thread.
            ThreadPool.GetMinThreads(out int workers, out int completionPorts);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), completionPorts);
            WatchHttp();
            Current = this;
        }

        public Resources Resources { get; }
        public AssetManager Assets { get; }
        public bool OnUiThread => Thread.CurrentThread == uiThread;
        public bool Running => activities.Count > 0;

        /// <summary>Starts the activity marked MainLauncher and returns the first screen.</summary>
        public string Boot()
        {
            Type launcher = head.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var attribute = launcher.GetCustomAttribute<ActivityAttribute>();
            ResolveReference(attribute.Icon);
            ResolveReference(attribute.Theme);
            return Drive(() => StartActivity(new Intent(null, launcher), null));
        }

        /// <summary>Runs typed lines: each is a command, or the answer to a question the app asks.</summary>
        public string Do(params string[] lines)
        {
            foreach (string line in lines) pendingInput.Enqueue(line);
            string screen = null;
            while (pendingInput.Count > 0)
            {
                string command = pendingInput.Dequeue();
                screen = Drive(() => Command(command));
            }
            return screen;
        }

        /// <summary>The phone at a terminal or a pipe: prints the screen after each command, until quit or the end of input.</summary>
        public static int Run(Assembly head, string[] args)
        {
            var phone = new Phone(head, PhoneSettings.Parse(args)) { input = Console.In, output = Console.Out };
            try
            {
                Console.WriteLine(phone.Boot());
                string line;
                while (phone.Running && (line = phone.ReadLine()) != null)
                {
                    if (line.Trim() == "quit") break;
                    if (line.Trim().Length == 0) continue;
                    Console.WriteLine("> " + line);
                    Console.WriteLine(phone.Drive(() => phone.Command(line)));
                }
                return 0;
            }
            catch (PhoneCrashException crash)
            {
                Console.WriteLine(crash.Message);
                return 1;
            }
        }

        string Drive(Action action)
        {
            var previousContext = SynchronizationContext.Current;
            var looper = new Looper(this);
            SynchronizationContext.SetSynchronizationContext(looper);
            uiThread = Thread.CurrentThread;
            CultureInfo.CurrentCulture = culture;
            try
            {
                Execute(action);
                RunUntilIdle();
                return Screen();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
        }

        void Execute(Action action)
        {
            try { action(); }
            catch (InputException mistake) { Show("! " + mistake.Message); }
            catch (PhoneCrashException) { throw; }
            catch (Exception e) { throw new PhoneCrashException(e); }
        }

        public void Post(Action action)
        {
            lastPost = Environment.TickCount64;
            queue.Add(action);
        }

        /// <summary>Runs the UI thread until nothing is queued, no request is out or waits in the thread pool to be sent (HttpWebRequest sends from there) and nothing was posted for a moment; renders between turns.</summary>
        void RunUntilIdle(int quietMilliseconds = 150)
        {
            long deadline = Environment.TickCount64 + 60000;
            while (Environment.TickCount64 < deadline)
            {
                if (queue.TryTake(out Action action, 20)) { Execute(action); continue; }
                if (Volatile.Read(ref httpInFlight) > 0 || ThreadPool.PendingWorkItemCount > 0 || Environment.TickCount64 - lastPost < quietMilliseconds) continue;
                if (!Render()) return;
            }
        }

        void Wait(double seconds)
        {
            long until = Environment.TickCount64 + (long)(seconds * 1000);
            while (Environment.TickCount64 < until)
            {
                if (queue.TryTake(out Action action, 20)) Execute(action);
                else Render();
            }
        }

        /// <summary>The server stand-in's certificate is installed in the device's trust store (the user's root store), read again at each request so that it may be written after the phone starts.</summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void TrustServerCertificate()
        {
            string pem = File.Exists(certificateFile) ? File.ReadAllText(certificateFile) : null;
            if (pem == null || pem == trustedCertificate) return;
            using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(X509Certificate2.CreateFromPem(pem));
            }
            trustedCertificate = pem;
        }

        static void WatchHttp()
        {
            Interlocked.Exchange(ref httpInFlight, 0);
            watcher = watcher ?? new HttpWatcher();
        }
        static HttpWatcher watcher;
        static bool alerting;

        /// <summary>Counts a request from its start until HttpClient has read the whole response (the System.Net.Http event source), then lets the app's continuation come.</summary>
        sealed class HttpWatcher : System.Diagnostics.Tracing.EventListener
        {
            protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
            {
                if (source.Name == "System.Net.Http") EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
            }

            protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart") { Interlocked.Increment(ref httpInFlight); Current?.TrustServerCertificate(); }
                else if (e.EventName == "RequestStop") { Current?.Post(() => { }); Interlocked.Decrement(ref httpInFlight); }
            }
        }

        sealed class Looper : SynchronizationContext
        {
            readonly Phone phone;
            public Looper(Phone phone) { this.phone = phone; }
            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (phone.OnUiThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    phone.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // ---- activities

        internal void StartActivity(Intent intent, Bundle options)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activities.Add(activity);
            // Only OnCreate is posted here, and it receives the options bundle where Android
            // passes the saved instance state. Android does not deliver start options to OnCreate:
            // it gives null on a fresh start and then runs OnStart and OnResume, which this stub
            // never calls.
            Post(() => activity.OnCreate(options));
        }

        /// <summary>
        /// Finishing here only drops the activity from the list. Android also runs OnPause, OnStop
        /// and OnDestroy on it and brings back the activity below.
        /// </summary>
        internal void Finish(Activity activity) => activities.Remove(activity);

        internal void Quit() => activities.Clear();

        internal void StartActivityForResult(Activity activity, Intent intent, int requestCode)
        {
            // Any intent action other than the chooser throws NotSupportedException here. Android
            // throws ActivityNotFoundException, and only when no installed activity handles the
            // intent. The chooser itself becomes a typed file path rather than a picker screen; a
            // blank answer yields Canceled with null data.
            if (intent.Action != "android.intent.action.CHOOSER")
                throw new NotSupportedException("No activity found to handle " + intent.Action);
            string path = Ask(intent.Title + ": file path (empty line to cancel)");
            bool picked = !string.IsNullOrWhiteSpace(path);
            var data = picked ? new Intent { Data = Android.Net.Uri.FromFile(path.Trim()) } : null;
            Post(() => activity.OnActivityResult(requestCode, picked ? Result.Ok : Result.Canceled, data));
        }

        internal void LoadApplication(Application app)
        {
            application = app;
            Application.Current = app;
            app.NavigationProxy.Inner = new ModalNavigation(modals);
            if (!alerting)
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) =>
                {
                    // The alert is answered at once with false, as though its cancel button were
                    // pressed, and only the cancel text is printed. On Android the dialog stays on
                    // screen until the user taps one of its buttons, and the accept text is shown
                    // as well.
                    Current.Show("[alert] " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]");
                    alert.SetResult(false);
                });
            alerting = true;
            app.SendStart();
        }

        /// <summary>The application's navigation outside any NavigationPage: the modal stack, as Android's platform keeps it.</summary>
        sealed class ModalNavigation : INavigation
        {
            readonly List<Page> modals;
            public ModalNavigation(List<Page> modals) { this.modals = modals; }

            public IReadOnlyList<Page> ModalStack => modals;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public System.Threading.Tasks.Task PushModalAsync(Page page) => PushModalAsync(page, true);
            public System.Threading.Tasks.Task PushModalAsync(Page page, bool animated)
            {
                modals.Add(page);
                return System.Threading.Tasks.Task.CompletedTask;
            }

            public System.Threading.Tasks.Task<Page> PopModalAsync() => PopModalAsync(true);
            public System.Threading.Tasks.Task<Page> PopModalAsync(bool animated)
            {
                Page page = modals.Last();
                modals.Remove(page);
                return System.Threading.Tasks.Task.FromResult(page);
            }

            static Exception NotGlobal(string what) => new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");
            public void InsertPageBefore(Page page, Page before) => throw NotGlobal("InsertPageBefore");
            public void RemovePage(Page page) => throw NotGlobal("RemovePage");
            public System.Threading.Tasks.Task PushAsync(Page page) => throw NotGlobal("PushAsync");
            public System.Threading.Tasks.Task PushAsync(Page page, bool animated) => throw NotGlobal("PushAsync");
            public System.Threading.Tasks.Task<Page> PopAsync() => throw NotGlobal("PopAsync");
            public System.Threading.Tasks.Task<Page> PopAsync(bool animated) => throw NotGlobal("PopAsync");
            public System.Threading.Tasks.Task PopToRootAsync() => throw NotGlobal("PopToRootAsync");
            public System.Threading.Tasks.Task PopToRootAsync(bool animated) => throw NotGlobal("PopToRootAsync");
        }

        // ---- resources

        (string Type, string Name) Lookup(int id) =>
            resources.TryGetValue(id, out var entry) ? entry : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

        string ResourceFile(string type, string name) =>
            Directory.Exists(Path.Combine(headFolder, "Resources", type))
                ? Directory.GetFiles(Path.Combine(headFolder, "Resources", type), name + ".*").FirstOrDefault()
                : null;

        internal string ResolveDrawable(int id)
        {
            var (type, name) = Lookup(id);
            if (type != "drawable" || ResourceFile("drawable", name) == null)
                throw new Resources.NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            return "drawable/" + name;
        }

        /// <summary>Resolves "@drawable/x" or "@style/X" as the head's resources hold them.</summary>
        void ResolveReference(string reference)
        {
            if (reference == null) return;
            string[] parts = reference.TrimStart('@').Split('/');
            bool found = parts[0] == "style"
                ? Directory.GetFiles(Path.Combine(headFolder, "Resources", "values"), "*.xml").Any(f => XDocument.Load(f).Descendants("style").Any(s => (string)s.Attribute("name") == parts[1]))
                : ResourceFile(parts[0], parts[1]) != null;
            if (!found) throw new Resources.NotFoundException("No resource found that matches " + reference);
        }

        internal Android.Views.View Inflate(int id)
        {
            var (type, name) = Lookup(id);
            string file = type == "layout" ? ResourceFile("layout", name) : null;
            if (file == null) throw new Resources.NotFoundException("Layout resource ID #0x" + id.ToString("x"));
            Android.Views.View view = Build(XDocument.Load(file).Root);
            view.LayoutName = name;
            return view;
        }

        Android.Views.View Build(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            // Only TextView gets its own widget; every other tag, known or unknown, becomes a
            // plain ViewGroup. Android's inflater creates the named class and fails with
            // InflateException on an unknown one. The text attribute is kept exactly as written,
            // so a @string reference is not resolved to its value as Android would.
            Android.Views.View view = element.Name.LocalName == "TextView"
                ? new Android.Widget.TextView(Xamarin.Forms.Forms.Context) { Text = (string)element.Attribute(android + "text") ?? "" }
                : new ViewGroup(Xamarin.Forms.Forms.Context);
            string idName = ((string)element.Attribute(android + "id"))?.Split('/').Last();
            if (idName != null)
                view.Id = resources.First(r => r.Value.Type == "id" && r.Value.Name == idName).Key;
            string background = (string)element.Attribute(android + "background");
            if (background != null)
            {
                ResolveReference(background);
                // Every background, whether a drawable file or a color, becomes a ColorDrawable
                // that carries only the reference name. Android builds the drawable the resource
                // describes, such as a BitmapDrawable for an image.
                view.Background = new Android.Graphics.Drawables.ColorDrawable { Name = background.TrimStart('@') };
            }
            foreach (XElement child in element.Elements())
                ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        // ---- the person at the screen

        string ReadLine() => pendingInput.Count > 0 ? pendingInput.Dequeue() : input?.ReadLine();

        string Ask(string question)
        {
            output.WriteLine("? " + question);
            string answer = ReadLine();
            output.WriteLine("  " + answer);
            return answer;
        }

        /// <summary>Something the phone shows outside the page (alerts, shared links, opened uris); printed with the next screen.</summary>
        public void Show(string line) => shown.Add(line);

        internal static Tuple<double, double> ParsePosition(string[] parts) =>
            Tuple.Create(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));

        void Command(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string name = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            switch (verb)
            {
                case "type":
                    var text = Find<InputView>(name);
                    if (!text.IsEnabled) { Show("! " + name + " is disabled"); return; }
                    ((IElementController)text).SetValueFromRenderer(InputView.TextProperty, rest ?? "");
                    break;
                case "tap": Tap(Find<View>(rest == null ? name : name + " " + rest)); break;
                case "row": Row(Find<Xamarin.Forms.ListView>(name), int.Parse(rest)); break;
                case "pick": Find<Picker>(name).SelectedIndex = int.Parse(rest); break;
                case "date": Find<DatePicker>(name).Date = DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case "time": Find<TimePicker>(name).Time = TimeSpan.ParseExact(rest, @"hh\:mm", CultureInfo.InvariantCulture); break;
                case "slide": Find<Slider>(name).Value = double.Parse(rest, CultureInfo.InvariantCulture); break;
                case "map":
                    var point = ParsePosition(new[] { name, rest });
                    GoogleMapOnScreen().PerformMapClick(new Android.Gms.Maps.Model.LatLng(point.Item1, point.Item2));
                    break;
                case "marker":
                    GoogleMap map = GoogleMapOnScreen();
                    int index = int.Parse(name);
                    if (index < 0 || index >= map.Markers.Count) throw new InputException("no marker " + index);
                    map.PerformMarkerClick(map.Markers[index]);
                    break;
                case "tab":
                    var tabs = Chain().OfType<TabbedPage>().LastOrDefault() ?? throw new InputException("no tabs on screen");
                    tabs.CurrentPage = tabs.Children[int.Parse(name)];
                    break;
                case "back": Back(); break;
                case "gps": gps = name == "none" ? null : ParsePosition(new[] { name, rest }); break;
                case "wait": Wait(double.Parse(name, CultureInfo.InvariantCulture)); break;
                case "screen": break;
                default: throw new InputException("commands: type NAME TEXT, tap NAME, row NAME N, pick NAME N, date NAME yyyy-MM-dd, time NAME HH:mm, slide NAME VALUE, map LAT LON, marker N, tab N, back, gps LAT LON|none, wait SECONDS, screen, quit");
            }
        }

        sealed class InputException : Exception
        {
            public InputException(string message) : base(message) { }
        }

        T Find<T>(string name) where T : Element
        {
            return Visible(ShownPage()).OfType<T>().FirstOrDefault(e => e.StyleId == name || (e.StyleId == null && (e.GetType().Name == name || e is Button b && b.Text == name)))
                ?? throw new InputException("no " + typeof(T).Name + " named " + name + " on screen");
        }

        void Tap(View view)
        {
            if (!view.IsEnabled) { Show("! " + view.StyleId + " is disabled"); return; }
            if (view is Button button) { ((IButtonController)button).SendClicked(); return; }
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() ?? throw new InputException("nothing to tap on " + view.StyleId);
            tap.SendTapped(view);
        }

        void Row(Xamarin.Forms.ListView list, int row)
        {
            if (NativeOf(list) is Android.Widget.ListView native && native.Adapter != null)
            {
                if (row < 0 || row >= native.RowCount) throw new InputException("no row " + row);
                native.PerformItemClick(row);
                return;
            }
            var items = (list.ItemsSource ?? new object[0]).Cast<object>().ToList();
            if (row < 0 || row >= items.Count) throw new InputException("no row " + row);
            list.SelectedItem = items[row];
        }

        GoogleMap GoogleMapOnScreen() =>
            Visible(ShownPage()).OfType<Map>().Select(m => NativeOf(m)).OfType<MapView>().FirstOrDefault()?.Map ?? throw new InputException("no map on screen");

        void Back()
        {
            Page top = modals.LastOrDefault() ?? application?.MainPage;
            if (top == null || top.SendBackButtonPressed()) return;
            // When no modal is open and the page does not handle back, the stub closes every
            // activity at once. Android finishes only the top activity and returns to the one
            // below it, if there is one.
            if (modals.Count > 0) application.NavigationProxy.PopModalAsync();
            else activities.Clear();
        }

        // ---- the screen

        IEnumerable<Page> Chain()
        {
            Page page = modals.LastOrDefault() ?? application?.MainPage;
            while (page != null)
            {
                yield return page;
                page = page is NavigationPage navigation ? navigation.CurrentPage : page is TabbedPage tabs ? tabs.CurrentPage : null;
            }
        }

        Page ShownPage() => Chain().LastOrDefault();

        static IEnumerable<Element> Children(Element element) =>
            (element is ContentPage page ? new[] { page.Content } :
             element is ScrollView scroll ? new[] { scroll.Content } :
             element is ContentView content ? new[] { content.Content } :
             element is Layout<View> layout ? layout.Children : Enumerable.Empty<Element>()).Where(c => c != null);

        static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(Children(element).SelectMany(Tree));

        static IEnumerable<Element> Visible(Element element) =>
            element is VisualElement visual && !visual.IsVisible ? Enumerable.Empty<Element>() : new[] { element }.Concat(Children(element).SelectMany(Visible));

        Android.Views.View NativeOf(VisualElement element) =>
            renderers.TryGetValue(element, out var renderer) ? renderer.View is ViewGroup group ? group.Children.FirstOrDefault() : null : null;

        /// <summary>Gives each element on the shown page its renderer, once; tells pages they appear. True when it did something.</summary>
        bool Render()
        {
            Page page = ShownPage();
            if (page == null) return false;
            bool changed = false;
            foreach (Page p in Chain()) p.IsPlatformEnabled = true;
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                page.SendAppearing();
                changed = true;
            }
            foreach (VisualElement element in Tree(page).OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
                if (renderers.TryGetValue(element, out _)) continue;
                Type type = Registrar.Registered.GetHandlerTypeForObject(element);
                if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, true);
                renderers.Add(element, renderer);
                renderer.SetElement(element);
                changed = true;
            }
            return changed;
        }

        string Screen()
        {
            var screen = new StringBuilder();
            if (!Running) screen.AppendLine("(the app is closed)");
            screen.AppendLine("== " + string.Join(" > ", Chain().Select(p => p is TabbedPage tabs
                ? p.GetType().Name + " [" + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "*" + c.Title + "*" : c.Title)) + "]"
                : p.GetType().Name)) + " ==");
            Page page = ShownPage();
            if (page != null)
                foreach (Element element in Visible(page).Where(e => !(e is Layout) && !(e is Page)))
                    Describe(element, screen);
            foreach (string line in shown) screen.AppendLine(line);
            shown.Clear();
            return screen.ToString().TrimEnd();
        }

        void Describe(Element element, StringBuilder screen)
        {
            string name = element.StyleId != null ? element.StyleId + " (" + element.GetType().Name + ")" : element.GetType().Name;
            string state;
            switch (element)
            {
                case InputView text: state = "\"" + text.Text + "\"" + (element is Entry entry && !string.IsNullOrEmpty(entry.Placeholder) ? " placeholder=\"" + entry.Placeholder + "\"" : ""); break;
                case Button button: state = "\"" + button.Text + "\""; break;
                case Label label: state = "\"" + label.Text + "\""; break;
                case Image image: state = DescribeSource(image.Source); break;
                case Picker picker: state = picker.Title + " = " + (picker.SelectedIndex < 0 ? "(none)" : picker.SelectedIndex + " " + picker.Items[picker.SelectedIndex]) + " of [" + string.Join(", ", picker.Items) + "]"; break;
                case DatePicker date: state = date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case TimePicker time: state = time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture); break;
                case Slider slider: state = slider.Value.ToString(CultureInfo.InvariantCulture) + " (" + slider.Minimum.ToString(CultureInfo.InvariantCulture) + ".." + slider.Maximum.ToString(CultureInfo.InvariantCulture) + ")"; break;
                case ActivityIndicator _: state = "(busy)"; break;
                case Map map: state = map.MapType + (map.LastMoveToRegion != null ? " at " + map.LastMoveToRegion.Center : "") + ", " + map.Pins.Count + " pins"; break;
                default: state = ""; break;
            }
            if (element is VisualElement visual && !visual.IsEnabled) state += " (disabled)";
            Android.Views.View native = element is VisualElement v ? NativeOf(v) : null;
            screen.AppendLine(name + ": " + state + (native != null ? "  -> " + native.Describe() : "") + Drawn(element));
            if (element is Map pins)
                for (int i = 0; i < pins.Pins.Count; i++)
                    screen.AppendLine("  pin " + i + ": " + pins.Pins[i].Label + " @ " + pins.Pins[i].Position + (pins.Pins[i].Address != null ? " (" + pins.Pins[i].Address + ")" : ""));
            if (native is MapView mapView)
                for (int i = 0; i < mapView.Map.Markers.Count; i++)
                    screen.AppendLine("  marker " + i + ": " + mapView.Map.Markers[i].Title + " @ " + mapView.Map.Markers[i].Position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + mapView.Map.Markers[i].Position.Longitude.ToString(CultureInfo.InvariantCulture));
            if (element is Xamarin.Forms.ListView list)
            {
                if (native is Android.Widget.ListView listView && listView.Adapter != null)
                    for (int i = 0; i < listView.RowCount; i++)
                        screen.AppendLine("  row " + i + ": " + listView.Adapter.GetView(i, null, listView).Describe());
                else
                {
                    int i = 0;
                    foreach (object item in (list.ItemsSource ?? new object[0]))
                        screen.AppendLine("  row " + i++ + ": " + DescribeItem(list, item) + (item == list.SelectedItem ? " (selected)" : ""));
                }
            }
        }

        static string DescribeItem(Xamarin.Forms.ListView list, object item)
        {
            if (list.ItemTemplate?.CreateContent() is TextCell cell)
            {
                cell.BindingContext = item;
                return cell.Text + " " + cell.Detail;
            }
            return item?.ToString();
        }

        /// <summary>The draw pass: what a renderer draws around its control on a recording canvas, where it draws more than the control.</summary>
        string Drawn(Element element)
        {
            if (!(element is VisualElement visual) || !renderers.TryGetValue(visual, out var renderer) || !(renderer.View is ViewGroup group) || group.Children.Count == 0)
                return "";
            // There is no measure or layout pass here, so a view with no size request is drawn at
            // a fixed 100 by 100. Android would size it through its parent's layout.
            group.Width = visual.WidthRequest > 0 ? (int)visual.WidthRequest : 100;
            group.Height = visual.HeightRequest > 0 ? (int)visual.HeightRequest : 100;
            var canvas = new Android.Graphics.Canvas();
            group.DrawChild(canvas, group.Children[0], 0);
            return canvas.Ops.SequenceEqual(new[] { "child" }) ? "" : " drawn: " + string.Join("; ", canvas.Ops);
        }

        internal static string DescribeSource(ImageSource source)
        {
            switch (source)
            {
                case null: return "(no image)";
                case FileImageSource file: return "file " + file.File;
                case UriImageSource uri: return "uri " + uri.Uri;
                default: return "stream " + source.AutomationId;
            }
        }
    }
}
