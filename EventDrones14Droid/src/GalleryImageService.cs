using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Xamarin.Forms;
using Environment = System.Environment;
using Uri = Android.Net.Uri;
using Android.Net;
using System.Text;
using Acr.UserDialogs;
using EventDrones1._4.Model;
[assembly: Dependency(typeof(EventDrones1._4.Droid.GalleryImageService))]

namespace EventDrones1._4.Droid
{
	public class GalleryImageService : Java.Lang.Object, IGalleryImageService
	{
		public event EventHandler<ImageSourceEventArgs> ImageSelected;
		public int mode;

		public void SelectImage (int mode)
		{
			var activity = (RealMain)Forms.Context;

			// create a new Intent to select a supported image
			Intent intent = new Intent();
			intent.SetType("image/*");
			intent.SetAction(Intent.ActionGetContent);
		
			this.mode = mode;


			// set a method as the callback.
			activity.ConfigureActivityResultCallback(ImageChooserCallback);

			
			// start the image selection Intent, with the callback ID
			activity.StartActivityForResult(Intent.CreateChooser(intent,"Select photo"), 0);

		}

		void ImageChooserCallback(int requestCode, Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && ImageSelected != null)
			{
				

				// try to get the image from the resulting intent
				var uri = data.Data;

				var saveAndLoad = new SaveAndLoad ();
				var folderPath =  Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				var filePath = System.IO.Path.Combine (folderPath, "toSend.png");
				if (mode == (int)UploadMode.avatar) {
					//Z uniwersalnej scieżki znajdź scieżkę moją
					filePath = System.IO.Path.Combine (folderPath, User.UUID+".png");
					//Zapisz w .txt
					saveAndLoad.SaveText(User.UUID+".txt", filePath);
				}

				if (ImageSelected != null)
				{
					var source = ImageSource.FromStream (() => Xamarin.Forms.Forms.Context.ContentResolver.OpenInputStream (uri));
					//widok miniaturki z obrazkiem
					using (var os = new FileStream (filePath, FileMode.Create))
					using (var input = Xamarin.Forms.Forms.Context.ContentResolver.OpenInputStream (uri)) {
						var bitmap = Android.Graphics.BitmapFactory.DecodeStream (input);
						try{
							bitmap.Compress (Android.Graphics.Bitmap.CompressFormat.Png, 100, os);
						}catch(Exception){
							return;
						}
					}


					source.AutomationId = filePath;
					source.ClassId = mode.ToString ();
					ImageSelected (this, new ImageSourceEventArgs (source));

				}
			}
		}

		private string GetPathToImage (Uri uri)
		{
			string path = null;
			// The projection contains the columns we want to return in our query.
			string[] projection = new [] { MediaStore.Images.Media.InterfaceConsts.Data };
			using (ICursor cursor = Forms.Context.ContentResolver.Query(uri, projection, null, null, null))
			{
				if (cursor != null)
				{
					int columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
					cursor.MoveToFirst();
					path = cursor.GetString(columnIndex);
				}
			}
			return path;
		}

	}
}
