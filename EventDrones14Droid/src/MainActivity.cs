/*
 * Serves as the launcher splash screen: it shows the splash theme, waits three seconds, then
 * starts RealMain and finishes itself.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Provider;
using Android.Content.PM;
using Xamarin.Forms;
using Android.Graphics;
namespace EventDrones1._4.Droid
{
	[Activity(Label = "GetFPV", Icon = "@drawable/icon", Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges =
		ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
	public class MainActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Sleeps 3000 ms on the UI thread before moving on.
			System.Threading.Thread.Sleep(3000);
			StartActivity(new Intent(this, typeof(RealMain)), bundle);
			// Finishing here, together with NoHistory, keeps Back from RealMain from returning to
			// the splash.
			Finish();
		}
	}
}
