/*
 * Serves as the main Forms activity: it starts Xamarin.Forms, Forms maps and the dialog library
 * before loading App, and relays activity results to one stored callback. GalleryImageService
 * stores its callback with ConfigureActivityResultCallback before starting the picker, and
 * OnActivityResult hands the next result to it.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Provider;
using Xamarin.Forms;
using Java.IO;

using EventDrones1._4;



namespace EventDrones1._4.Droid
{
	[Activity(Label ="RealMain", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation =ScreenOrientation.Portrait)]
	public class RealMain : Xamarin.Forms.Platform.Android.FormsApplicationActivity
	{
		Action<int, Result, Intent> _activityResultCallback;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			global::Xamarin.Forms.Forms.Init (this, savedInstanceState);
			Xamarin.FormsMaps.Init (this, savedInstanceState);
			Acr.UserDialogs.UserDialogs.Init (this);

			LoadApplication (new App ());

			var formsmap = new ExtendedMapRenderer ();

		}

		public void ConfigureActivityResultCallback(Action<int, Result, Intent> callback)
		{
			if (callback == null)
				throw new ArgumentNullException("callback");

			// Only one callback is held, and a new one replaces any that is still waiting.
			_activityResultCallback = callback;
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);

			if (_activityResultCallback != null) {
				_activityResultCallback (requestCode, resultCode, data);

				// The callback is cleared after one use, so it gets only the first result,
				// whatever its requestCode.
				_activityResultCallback = null;

			}
		}
	}
}
