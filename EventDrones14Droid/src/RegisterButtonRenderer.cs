/*
 * Styles RegisterButtonToRender buttons with the register_button drawable and wrapping size 13
 * text in the SourceSansPro Semibold asset font. It also uppercases the label once the native
 * button exists.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Graphics;

[assembly: ExportRenderer(typeof(RegisterButtonToRender), typeof(EventDrones1._4.Droid.RegisterButtonRenderer))]
namespace EventDrones1._4.Droid
{
	public class RegisterButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.Background = Resources.GetDrawable (Resource.Drawable.register_button);
				Control.TextSize = 13;
				Control.SetSingleLine (false);
				Control.Text = Control.Text.ToUpper ();
				// Loads the font from the app assets each time a button is attached.
				Control.Typeface = Typeface.CreateFromAsset(Forms.Context.Assets,"SourceSansPro-Semibold.ttf");

			}
		}
	}
}
