/*
 * Gives LabelToRender labels the label_background drawable, opaque black text and wrapping over
 * several lines, applied only once a native control exists.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportRenderer(typeof(LabelToRender), typeof(EventDrones1._4.Droid.LabelCustomRenderer))]
namespace EventDrones1._4.Droid
{
	public class LabelCustomRenderer : LabelRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.SetBackgroundResource(Resource.Drawable.label_background);
				Control.SetTextColor (Android.Graphics.Color.Argb (255, 0, 0, 0));
				Control.SetSingleLine (false);
			}
		}
	}
}
