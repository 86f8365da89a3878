/*
 * Makes every LogoToRender show the logo drawable, whatever source the element was given, and
 * forces the native image view to be visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportRenderer(typeof(LogoToRender), typeof(EventDrones1._4.Droid.LogoRenderer))]
namespace EventDrones1._4.Droid
{
	public class LogoRenderer : ImageRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.logo));
				Control.Visibility = Android.Views.ViewStates.Visible;

			}
		}
	}
}
