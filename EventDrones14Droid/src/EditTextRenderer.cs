/*
 * Styles the native text field of EditTextToRender entries: full width, text size 15, black text
 * on a partly transparent white background, and grey hint text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.App;
[assembly: ExportRenderer(typeof(EditTextToRender), typeof(EventDrones1._4.Droid.EditTextRenderer))]
namespace EventDrones1._4.Droid
{
	public class EditTextRenderer : EntryRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
				Control.TextSize = 15;

				Control.Background = new ColorDrawable(Android.Graphics.Color.Argb (200, 255, 255, 255));
				Control.SetTextColor(Android.Graphics.Color.Argb (255, 0, 0, 0));
				Control.SetHintTextColor (Android.Graphics.Color.Argb (160, 160, 160, 160));


				// The field is multi-line by default, and only entries whose isPrefix is true are
				// limited to one line. The cast assumes the element is an EditTextToRender, which
				// the renderer registration provides.
				Control.SetSingleLine (false);
				if ((Element as EditTextToRender).isPrefix == true) {
					Control.SetSingleLine (true);
				}



			}
		}
	}
}
