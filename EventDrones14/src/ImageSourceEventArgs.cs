/*
 * Event data carrying one ImageSource. The constructor rejects null, and callers cannot change the
 * value afterwards.
 */
using System;
using Xamarin.Forms;

namespace EventDrones1._4
{
  public class ImageSourceEventArgs : EventArgs
  {
    public ImageSourceEventArgs (ImageSource imageSource)
    {
      if (imageSource == null) {
        throw new ArgumentNullException ("imageSource");
      }

      this.ImageSource = imageSource;
    }

    public ImageSource ImageSource {
      get;
      private set;
    }
  }
}
