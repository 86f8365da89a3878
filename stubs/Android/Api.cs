// Stand-in for the Android API (Mono.Android) members that the head calls, run by the stand-in phone
// in Phone.cs: views keep their state so that the phone can print them, and resources, assets,
// activities and content come from the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, whereas in Mono.Android it releases the object's Java
        /// peer.
        /// </summary>
        public void Dispose() { }
    }

    public class RuntimeException : System.Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }
}

namespace Android
{
    public static class Resource
    {
        public static class Color
        {
            public const int Black = 17170444;
            public const int White = 17170443;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { JellyBeanMr2 = 18, M = 23 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub always reports Android M (API 23), where the real property gives the
            /// device's own SDK level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string text) => new Uri(text);
        public static Uri FromFile(string path) => new Uri("file://" + System.IO.Path.GetFullPath(path));
        public string Path => text.StartsWith("file://") ? text.Substring(7) : null;
        public override string ToString() => text;
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int GetColumnIndexOrThrow(string columnName);
        bool MoveToFirst();
        string GetString(int columnIndex);
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static class InterfaceConsts
                {
                    public const string Data = "_data";
                }
            }
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, TextVariationEmailAddress = 32, TextVariationPassword = 128 }
}

namespace Android.Content.Res
{
    using Android.Graphics;
    using Android.Graphics.Drawables;

    public class Resources : Java.Lang.Object
    {
        readonly Phone phone;
        internal Resources(Phone phone) { this.phone = phone; }

        /// <summary>
        /// Only the black and white system colors resolve here and any other id throws, where
        /// Android resolves every color resource the app or platform defines.
        /// </summary>
        public Color GetColor(int id)
        {
            if (id == Android.Resource.Color.Black) return Color.Black;
            if (id == Android.Resource.Color.White) return Color.White;
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public Drawable GetDrawable(int id) => new Drawable(phone.ResolveDrawable(id));

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal AssetManager(string folder) { Folder = folder; }
        internal string Folder { get; }
    }
}

namespace Android.Content
{
    using Android.Content.Res;
    using Android.Database;
    using Android.Views;

    public class Context : Java.Lang.Object
    {
        public Resources Resources => Phone.Current.Resources;
        public AssetManager Assets => Phone.Current.Assets;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();

        public void StartActivity(Intent intent) => Phone.Current.StartActivity(intent, null);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }

        /// <summary>
        /// Component holds the activity's Type in this stub, where Android's Intent holds a
        /// ComponentName.
        /// </summary>
        public Type Component { get; }
        public string Action { get; private set; }
        public string Type { get; private set; }
        public Intent Target { get; private set; }
        public string Title { get; private set; }
        public Android.Net.Uri Data { get; set; }

        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent { Target = target, Title = title, Action = "android.intent.action.CHOOSER" };
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Path == null || !File.Exists(uri.Path)) throw new FileNotFoundException("No content at " + uri);
            return File.OpenRead(uri.Path);
        }

        /// <summary>
        /// Always gives null without querying, where Android asks the URI's content provider for a
        /// cursor.
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public void StartActivity(Intent intent, Bundle options) => Phone.Current.StartActivity(intent, options);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.Current.StartActivityForResult(this, intent, requestCode);

        public void Finish() => Phone.Current.Finish(this);
    }
}

namespace Android.Graphics
{
    using System.Globalization;

    public struct Color
    {
        public Color(int a, int r, int g, int b) { A = a; R = r; G = g; B = b; }
        public int A { get; }
        public int R { get; }
        public int G { get; }
        public int B { get; }

        public static Color Argb(int a, int r, int g, int b) => new Color(a, r, g, b);
        public static Color Black => new Color(255, 0, 0, 0);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Wheat => new Color(255, 245, 222, 179);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction { Cw, Ccw }
        internal List<string> Shapes { get; } = new List<string>();

        public void AddCircle(float x, float y, float radius, Direction dir) =>
            Shapes.Add(string.Format(CultureInfo.InvariantCulture, "circle({0},{1},r={2})", x, y, radius));

        public override string ToString() => string.Join("+", Shapes);
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Color Color { get; set; }
        internal Style PaintStyle { get; private set; }
        public void SetStyle(Style style) { PaintStyle = style; }
    }

    /// <summary>A recording canvas: the phone's draw pass keeps what each renderer drew.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal List<string> Ops { get; } = new List<string>();
        public int Save() { Ops.Add("save"); return Ops.Count; }
        public void Restore() => Ops.Add("restore");
        /// <summary>
        /// Always returns true, where Android reports whether the clip that is left is non-empty.
        /// </summary>
        public bool ClipPath(Path path) { Ops.Add("clip " + path); return true; }
        public void DrawPath(Path path, Paint paint) =>
            Ops.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} width={2} {3}", paint.PaintStyle.ToString().ToLowerInvariant(), path, paint.StrokeWidth, paint.Color));
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string name) { Name = name; }
        internal string Name { get; }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (!System.IO.File.Exists(System.IO.Path.Combine(mgr.Folder, path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path);
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }
        readonly byte[] data;
        internal Bitmap(byte[] data) { this.data = data; }

        /// <summary>
        /// Writes the stored bytes back unchanged and ignores format and quality, where Android
        /// re-encodes the bitmap.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(data, 0, data.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Keeps the stream's raw bytes without decoding them, so any input yields a bitmap, unlike
        /// Android, which gives null for data it cannot decode.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new Bitmap(copy.ToArray());
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        protected Drawable() { }
        internal Drawable(string name) { Name = name; }
        internal string Name { get; set; }
        public override string ToString() => Name;
    }

    public class ColorDrawable : Drawable
    {
        Color color;
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get => color; set { color = value; Name = value.ToString(); } }
    }
}

namespace Android.Views
{
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.Graphics.Drawables;

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayerType { None, Software, Hardware }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Resources Resources => Phone.Current.Resources;
        public int Id { get; set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public ViewStates Visibility { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        internal LayerType Layer { get; private set; }
        internal string LayoutName { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = Resources.GetDrawable(resid);
        public void SetLayerType(LayerType layerType, Paint paint) { Layer = layerType; }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual void Draw(Canvas canvas) => canvas.Ops.Add("child");

        /// <summary>What the phone prints for this view.</summary>
        internal virtual string Describe() => GetType().Name + (Background != null ? " bg=" + Background : "");
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        internal List<View> Children { get; } = new List<View>();

        public void AddView(View child) => Children.Add(child);

        protected internal virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            child.Draw(canvas);
            return true;
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override string Describe() =>
            (LayoutName ?? GetType().Name) + (Background != null ? " bg=" + Background : "") + ": " + string.Join(" | ", Children.Select(c => c.Describe()));

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; }
            public int Height { get; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public View Inflate(int resource, ViewGroup root) => Phone.Current.Inflate(resource);
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Graphics;
    using Android.Text;
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; } = "";
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public bool Enabled { get; set; } = true;
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public Typeface Typeface { get; set; }
        internal Color TextColor { get; private set; }
        internal bool SingleLine { get; private set; }

        public void SetTextColor(Color color) { TextColor = color; }
        /// <summary>
        /// The color is ignored in this stub, unlike Android, which applies it to the hint.
        /// </summary>
        public void SetHintTextColor(Color color) { }
        public void SetSingleLine(bool singleLine) { SingleLine = singleLine; }

        internal override string Describe()
        {
            string text = (InputType & InputTypes.TextVariationPassword) != 0 ? new string('*', Text?.Length ?? 0) + " (password)" : Text;
            return GetType().Name + " \"" + text + "\"" + (string.IsNullOrEmpty(Hint) ? "" : " hint=\"" + Hint + "\"")
                + (Enabled ? "" : " disabled") + (Typeface != null ? " font=" + Typeface.Name : "") + (Background != null ? " bg=" + Background : "");
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        internal string Source { get; set; }

        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Source = "drawable " + drawable; }

        internal override string Describe() => "ImageView " + (Source ?? "(empty)") + (Layer != LayerType.None ? " layer=" + Layer : "");
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public abstract Java.Lang.Object GetItem(int position);
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent; View = view; Position = position; Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount;
            }

            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public int DividerHeight { get; set; }
        public Android.Graphics.Drawables.Drawable Divider { get; set; }
        public BaseAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ScrollEventArgs> Scroll;

        /// <summary>The rows the list shows: the header row is position 0, so row i is at position i + 1.</summary>
        internal int RowCount => Math.Max(Adapter?.Count ?? 0, 0);

        internal void PerformItemClick(int row) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, row + 1, row + 1));

        internal void PerformScroll(int firstVisibleItem) =>
            Scroll?.Invoke(this, new ScrollEventArgs(this, firstVisibleItem, RowCount, RowCount));

        internal override string Describe() => "ListView " + RowCount + " rows";
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(string title, LatLng position) { Title = title; Position = position; }
        public string Title { get; }
        public LatLng Position { get; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Content;
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class GoogleMap : Java.Lang.Object
    {
        internal List<Marker> Markers { get; } = new List<Marker>();

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        internal void PerformMapClick(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));
        internal void PerformMarkerClick(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
            public bool Handled { get; set; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }
    }

    public class MapView : Android.Views.View
    {
        public MapView(Context context) : base(context) { }

        internal GoogleMap Map { get; } = new GoogleMap();

        /// <summary>Hands the map to the callback on a later turn of the UI thread, as Android does.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => Phone.Current.Post(() => callback.OnMapReady(Map));

        internal override string Describe() => "MapView " + Map.Markers.Count + " markers";
    }
}

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        /// <summary>
        /// Does nothing in this stub, where the library keeps hold of the activity so that later
        /// dialogs can be shown on it.
        /// </summary>
        public static void Init(Android.App.Activity activity) { }
    }
}
