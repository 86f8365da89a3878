using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;
using EventDrones1._4.Model;

namespace EventDrones1._4.Connections
    {
    /// <summary>
    /// Static class that we have to modify to allocate the bytes array that we previously saved
    /// </summary>
  public static class FileInfoExtensions
    {


      public const string HeaderTemplate =
        "--{0}\r\n" +
        "Content-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\n" +
        "Content-Type: {3}\r\n\r\n";

      public const string FieldTemplate =
        "--{0}\r\n" +
        "Content-Disposition: form-data; name=\"{1}\"\r\n\r\n" +
        "{2}\r\n";

    /// <summary>
    /// Extension to write the text fields into the POST message
    /// </summary>
    /// <param name="fields"></param>
    /// <param name="stream"></param>
    /// <param name="mimeBoundary"></param>
      public static void WriteMultipartFormData(this Dictionary<string, string> fields, Stream stream, string mimeBoundary)
        {
          foreach (var field in fields)
            {
            var fieldbytes = Encoding.UTF8.GetBytes(string.Format(FieldTemplate, mimeBoundary, field.Key, field.Value));
            stream.Write(fieldbytes, 0, fieldbytes.Length);
            }
        }

    /// <summary>
    /// Extension to write the picked file into the POST message
    /// </summary>
    /// <param name="file"></param>
    /// <param name="stream"></param>
    /// <param name="mimeBoundary"></param>
    /// <param name="mimeType"></param>
    /// <param name="formKey"></param>
      public static void WriteMultipartFormData(this FileData file, Stream stream, string mimeBoundary, string mimeType, string formKey)
        {

          // Some basic sanity checks on the destination to write to and on the stuff used to construct the header
          if ((stream == null))
            {
            throw new ArgumentNullException("stream");
            }
          if ((mimeBoundary == null))
            {
            throw new ArgumentNullException("mimeBoundary");
            }
          if ((mimeBoundary.Length == 0))
            {
            throw new System.ArgumentException("MIME boundary may not be empty.", "mimeBoundary");
            }
          if ((mimeType == null))
            {
            throw new ArgumentNullException("mimeType");
            }
          if ((mimeType.Length == 0))
            {
            throw new System.ArgumentException("MIME type may not be empty.", "mimeType");
            }
          if ((formKey == null))
            {
            throw new ArgumentNullException("formKey");
            }
          if ((formKey.Length == 0))
            {
            throw new System.ArgumentException("Form key may not be empty.", "formKey");
            }

          // Write the file data directly to the Stream, rather than serializing it to a string.
          string header = string.Format(HeaderTemplate, mimeBoundary, formKey, file?.FileName, mimeType);
          var headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
          stream.Write(headerbytes, 0, headerbytes.Length);
          if (file != null)
            {
            stream.Write(file.DataArray, 0, file.DataArray.Length);
            }
          else
            {
            var contentbytes = new byte[0];
            stream.Write(contentbytes, 0, contentbytes.Length);
            }
          var linebreakbytes = Encoding.UTF8.GetBytes("\r\n");
          stream.Write(linebreakbytes, 0, linebreakbytes.Length);
        }

      /// <summary>
      /// Extension to perform the POST connection for the image
      /// </summary>
      /// <param name="file"></param>
      /// <param name="stream"></param>
      /// <param name="mimeBoundary"></param>
      /// <param name="mimeType"></param>
      /// <param name="formKey"></param>
      public static void WriteMultipartFormData(this ImageSource file, Stream stream, string mimeBoundary, string mimeType, string formKey)
        {

        // Some basic sanity checks on the destination to write to and on the stuff used to construct the header
        if ((stream == null))
          {
          throw new ArgumentNullException("stream");
          }
        if ((mimeBoundary == null))
          {
          throw new ArgumentNullException("mimeBoundary");
          }
        if ((mimeBoundary.Length == 0))
          {
          throw new System.ArgumentException("MIME boundary may not be empty.", "mimeBoundary");
          }
        if ((mimeType == null))
          {
          throw new ArgumentNullException("mimeType");
          }
        if ((mimeType.Length == 0))
          {
          throw new System.ArgumentException("MIME type may not be empty.", "mimeType");
          }
        if ((formKey == null))
          {
          throw new ArgumentNullException("formKey");
          }
        if ((formKey.Length == 0))
          {
          throw new System.ArgumentException("Form key may not be empty.", "formKey");
          }


        string header = string.Format(HeaderTemplate, mimeBoundary, formKey, "image.png", mimeType);
        var headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
        stream.Write(headerbytes, 0, headerbytes.Length);
        if (file != null)
          {
          // Read the file content
          byte[] fileData = DependencyService.Get<ISaveAndLoad>().ReadAllBytes(file.AutomationId);

          stream.Write(fileData, 0, fileData.Length);
          }
        else
          {
          var contentbytes = new byte[0];
          stream.Write(contentbytes, 0, contentbytes.Length);
          }
        var linebreakbytes = Encoding.UTF8.GetBytes("\r\n");
        stream.Write(linebreakbytes, 0, linebreakbytes.Length);
        }
      }
    }
