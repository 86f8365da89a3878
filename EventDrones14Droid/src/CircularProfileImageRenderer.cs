/*
 * Draws an image view clipped to a circle with a border ring, for CircularProfileImageToRender
 * elements. DrawChild clips the child to a circle and draws it, then strokes a ring of the same
 * radius on top. On devices below API 18, OnElementChanged moves the view to a software layer so
 * the clipping works.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Graphics;
using Android.Views;
[assembly: ExportRenderer(typeof(CircularProfileImageToRender), typeof(EventDrones1._4.Droid.CircularProfileImageRenderer))]

namespace EventDrones1._4.Droid
{
	public class CircularProfileImageRenderer : ImageRenderer
	{
		protected override bool DrawChild (Canvas canvas, Android.Views.View child, long drawingTime)
		{

			try {
				// The radius fits the shorter side less half the stroke, so the ring stays in
				// bounds: for 200 by 150 it is 75 - 5 = 70, centered at (100, 75).
				int shorterSide = Math.Min (Width, Height)/2;
				int strokeWidth = 10;
				shorterSide -= strokeWidth/2;

				//Create path to clip
				var path = new Path ();
				path.AddCircle (Width / 2, Height / 2, shorterSide, Path.Direction.Ccw);
				// Save and Restore limit the clip to the child's drawing, so the ring below is not
				// clipped.
				canvas.Save ();
				canvas.ClipPath (path);
				var result = base.DrawChild (canvas, child, drawingTime);
				canvas.Restore ();

				path = new Path ();
				path.AddCircle (Width / 2, Height / 2, shorterSide, Path.Direction.Ccw);
				Paint strokePaint = new Paint();
				strokePaint.AntiAlias =true;
				strokePaint.StrokeWidth =strokeWidth;
				strokePaint.SetStyle(Paint.Style.Stroke);
				strokePaint.Color = Android.Graphics.Color.Argb (255, 107, 203, 202);
				canvas.DrawPath (path, strokePaint);
				strokePaint.Dispose ();
				path.Dispose ();
				return result;

			} catch (Exception ex) {
				System.Console.WriteLine ("Unable to draw circle image: " + ex);
			}

			// This is reached only after an exception, and draws the child with no clip or ring.
			return base.DrawChild (canvas, child, drawingTime);
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged (e);
			//check if the renderer is new
			if (e.OldElement == null)
				if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBeanMr2)
					//in case the api level is lower than 18, we need to disable hardware acceleration for this view
					SetLayerType (Android.Views.LayerType.Software, null);

			

		}
	}
}
