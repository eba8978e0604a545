// Stand-in for MvvmCross: the picture chooser plugin's task; the host supplies it.
using System;
using System.IO;

namespace MvvmCross.Plugin.PictureChooser
{
    /// <summary>Lets the user pick or take a picture.</summary>
    public interface IMvxPictureChooserTask
    {
        /// <summary>Picks a picture from the library; calls <paramref name="pictureAvailable"/> with it or <paramref name="assumeCancelled"/>.</summary>
        void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
        /// <summary>Takes a picture with the camera; calls <paramref name="pictureAvailable"/> with it or <paramref name="assumeCancelled"/>.</summary>
        void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
    }
}
