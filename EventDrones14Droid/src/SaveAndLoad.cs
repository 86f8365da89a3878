/*
 * Implements ISaveAndLoad on Android by mapping each file name to the app's personal folder and
 * reading or writing it with System.IO. The assembly attribute registers the class with the Forms
 * DependencyService.
 */
using System;
using System.IO;
using Xamarin.Forms;
using EventDrones1._4.Model;
using Environment = System.Environment;

[assembly: Dependency(typeof(EventDrones1._4.Droid.SaveAndLoad))]
namespace EventDrones1._4.Droid
{
	/// <summary>
	/// Files in the app's personal folder; an image source carries its file path in AutomationId.
	/// </summary>
	public class SaveAndLoad : ISaveAndLoad
	{
		static string PathOf (string filename)
		{
			return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), filename);
		}

		public bool FileExists (string filename)
		{
			return File.Exists (PathOf (filename));
		}

		public void SaveText (string filename, string text)
		{
			File.WriteAllText (PathOf (filename), text);
		}

		public string LoadText (string filename)
		{
			return File.ReadAllText (PathOf (filename));
		}

		public void DeleteFile (string filename)
		{
			File.Delete (PathOf (filename));
		}

		public void SaveImage (ImageSource image, string fileName)
		{
			// The bytes are copied from the path held in the image's AutomationId, not from the
			// source itself, so that property must hold a readable file path.
			File.WriteAllBytes (PathOf (fileName), ReadAllBytes (image.AutomationId));
		}

		public ImageSource LoadImage (string fileName)
		{
			return ImageSource.FromFile (PathOf (fileName));
		}

		/// <summary>
		/// Unlike the other methods, this takes a full path, not a name inside the personal folder.
		/// </summary>
		public byte[] ReadAllBytes (string path)
		{
			return File.ReadAllBytes (path);
		}
	}
}
