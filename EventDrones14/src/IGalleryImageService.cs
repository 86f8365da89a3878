/*
 * Platform contract: SelectImage starts a pick in the given mode, and ImageSelected delivers the
 * chosen image.
 */
using System;
using Xamarin.Forms;

namespace EventDrones1._4
{
    public interface IGalleryImageService
    {
        void SelectImage(int mode);
        event EventHandler<ImageSourceEventArgs> ImageSelected;
    }
}
