namespace WpfGameLib
{
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Windows.Media.Imaging;
   using NLog;

   using Rectangle = System.Windows.Shapes.Rectangle;

   /// <summary>
   /// General WPF helpers: guarded event actions, bitmap loading, sprite sheets and render
   /// transforms.
   /// </summary>
   public static class WglUtility
   {
      private static readonly Logger logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Runs the action of an event handler. An exception is logged and the program keeps
      /// running.
      /// </summary>
      public static void ButtonActionExceptionLogging(Action aAction, string aCaller, string aDescription)
      {
         try
         {
            aAction();
         }
         catch (Exception e)
         {
            logger.Error(e, aCaller + ": " + aDescription + " failed: " + e.Message);
         }
      }

      /// <summary>
      /// Same as ButtonActionExceptionLogging, for an action that takes one argument.
      /// </summary>
      public static void Arg1ExceptionLogging(Action<object> aAction, object aArg, string aCaller, string aDescription)
      {
         try
         {
            aAction(aArg);
         }
         catch (Exception e)
         {
            logger.Error(e, aCaller + ": " + aDescription + " failed: " + e.Message);
         }
      }

      /// <summary>
      /// Loads a bitmap from an absolute URI (pack or file) or an absolute path; any other path,
      /// e.g. "Images/star1.png", is a resource of the application.
      /// </summary>
      public static BitmapImage BitmapImageFromSource(string aSource)
      {
         Uri uri;
         if (!Uri.TryCreate(aSource, UriKind.Absolute, out uri))
         {
            uri = new Uri("pack://application:,,,/" + aSource.TrimStart('/'), UriKind.Absolute);
         }

         BitmapImage bi = new BitmapImage();
         bi.BeginInit();
         bi.UriSource = uri;
         bi.CacheOption = BitmapCacheOption.OnLoad;
         bi.EndInit();
         return bi;
      }

      /// <summary>
      /// Cuts a sprite sheet into aRows times aCols frames of equal size, row by row, e.g. 4 rows
      /// by 8 columns gives 32 frames.
      /// </summary>
      public static List<BitmapImage> CreateImageList(string aSheetPath, int aRows, int aCols)
      {
         BitmapImage sheet = BitmapImageFromSource(aSheetPath);
         int frameWidth = sheet.PixelWidth / aCols;
         int frameHeight = sheet.PixelHeight / aRows;
         var result = new List<BitmapImage>();

         for (int row = 0; row < aRows; row++)
         {
            for (int col = 0; col < aCols; col++)
            {
               var frame = new CroppedBitmap(sheet, new Int32Rect(col * frameWidth, row * frameHeight, frameWidth, frameHeight));
               result.Add(ToBitmapImage(frame));
            }
         }
         return result;
      }

      /// <summary>
      /// Round-trips through PNG to give a plain BitmapImage.
      /// </summary>
      private static BitmapImage ToBitmapImage(BitmapSource aSource)
      {
         PngBitmapEncoder encoder = new PngBitmapEncoder();
         encoder.Frames.Add(BitmapFrame.Create(aSource));

         using (MemoryStream memoryStream = new MemoryStream())
         {
            encoder.Save(memoryStream);
            memoryStream.Position = 0;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = memoryStream;
            bi.EndInit();
            bi.Freeze();
            return bi;
         }
      }

      /// <summary>
      /// Makes a rectangle on a canvas follow a background that is scaled by aScaleFactor about
      /// the canvas origin and then moved by the offsets. With aTranslateOnly the rectangle keeps
      /// its size and is only moved by the offsets.
      /// </summary>
      public static Transform CreateRenderTransform(Rectangle aRect, double aScaleFactor, double aOffsetX, double aOffsetY, bool aTranslateOnly)
      {
         var translate = new TranslateTransform(aOffsetX, aOffsetY);
         if (aTranslateOnly)
         {
            return translate;
         }

         // The scale centre is the canvas origin, given in the rectangle's own coordinates.
         var scale = new ScaleTransform(aScaleFactor, aScaleFactor, -Canvas.GetLeft(aRect), -Canvas.GetTop(aRect));
         var group = new TransformGroup();
         group.Children.Add(scale);
         group.Children.Add(translate);
         return group;
      }
   }
}
