/*
 * Platform contract for storing and reading local text, images and raw bytes by file name.
 */
using System;
using Xamarin.Forms;

namespace EventDrones1._4.Model
{
    public interface ISaveAndLoad
    {
        //To know if the file exits in the system
        bool FileExists(string filename);

        //To add a text to a file
        void SaveText(String filename, String text);

        //To load text a file 
        String LoadText(string filename);

        //To delete a file
        void DeleteFile(string filename);

        void SaveImage(ImageSource image, string fileName);

        ImageSource LoadImage(string fileName);

        /// <summary>
        /// Takes a path, unlike the name-based members above.
        /// </summary>
        byte[] ReadAllBytes(string path);
    }
}
