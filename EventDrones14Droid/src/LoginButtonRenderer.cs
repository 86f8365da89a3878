/*
 * Styles LoginButtonToRender buttons with the login_button drawable, text size 13 that may wrap,
 * and the SourceSansPro Semibold font from the app assets.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Graphics;

[assembly: ExportRenderer(typeof(LoginButtonToRender), typeof(EventDrones1._4.Droid.LoginButtonRenderer))]
namespace EventDrones1._4.Droid
{
	public class LoginButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.Background = Resources.GetDrawable (Resource.Drawable.login_button);
				Control.TextSize = 13;
				Control.SetSingleLine (false);
				// Uppercases whatever text the native button holds when the element is attached.
				Control.Text = Control.Text.ToUpper ();
				Control.Typeface = Typeface.CreateFromAsset(Forms.Context.Assets,"SourceSansPro-Semibold.ttf");

			}
		}
	}
}
