namespace WpfGameLib
{
   using System;
   using System.Text;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Windows.Media.Imaging;
   using System.Windows.Shapes;
   using NLog;

   using Rectangle = System.Windows.Shapes.Rectangle;

   /// <summary>
   /// The game's drawing surface: a canvas that places, finds and removes named images, shapes
   /// and labels at a position and Z level, and makes image-filled rectangles.
   /// </summary>
   public class RectCanvas : Canvas
   {
      private static readonly Logger logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Pixel size of a map square at the zoom levels.
      /// </summary>
      public const int PixSize25 = 25;
      public const int PixSize50 = 50;
      public const int PixSize100 = 100;
      public const int PixSize200 = 200;

      public RectCanvas()
      {
      }

      #region Add

      /// <summary>
      /// Places aImage with its top left corner at (aX, aY). A higher Z level draws on top; with
      /// no Z level the image keeps the default 0.
      /// </summary>
      public bool AddImageToCanvas(Image aImage, double aX, double aY, int? aZLevel, out string errmsg)
      {
         return this.AddElementToCanvas(aImage, aX, aY, aZLevel, out errmsg);
      }

      public bool AddShapeToCanvas(Shape aShape, double aX, double aY, int? aZLevel, out string errmsg)
      {
         return this.AddElementToCanvas(aShape, aX, aY, aZLevel, out errmsg);
      }

      public bool AddLabelToCanvas(Label aLabel, double aX, double aY, int? aZLevel, out string errmsg)
      {
         return this.AddElementToCanvas(aLabel, aX, aY, aZLevel, out errmsg);
      }

      /// <summary>
      /// False with the reason in errmsg when there is no element, or it cannot be added, e.g.
      /// because it is already on a canvas.
      /// </summary>
      private bool AddElementToCanvas(FrameworkElement aElement, double aX, double aY, int? aZLevel, out string errmsg)
      {
         if (aElement == null)
         {
            errmsg = "No element to add";
            return false;
         }

         try
         {
            this.Children.Add(aElement);
         }
         catch (Exception e)
         {
            errmsg = "Can't add '" + aElement.Name + "': " + e.Message;
            logger.Error("AddElementToCanvas: " + errmsg);
            return false;
         }

         Canvas.SetLeft(aElement, aX);
         Canvas.SetTop(aElement, aY);
         if (aZLevel.HasValue)
         {
            Panel.SetZIndex(aElement, aZLevel.Value);
         }
         errmsg = string.Empty;
         return true;
      }

      #endregion

      #region Find and remove

      /// <summary>
      /// The first image whose Name is aName (aExact true) or starts with aName (aExact false);
      /// null if none.
      /// </summary>
      public Image FindImage(string aName, bool aExact)
      {
         return this.FindChild<Image>(aName, aExact);
      }

      /// <summary>
      /// Any shape, e.g. a rectangle, ellipse or line.
      /// </summary>
      public Shape FindShape(string aName, bool aExact)
      {
         return this.FindChild<Shape>(aName, aExact);
      }

      public Line FindLine(string aName, bool aExact)
      {
         return this.FindChild<Line>(aName, aExact);
      }

      public Rectangle FindRectangle(string aName, bool aExact)
      {
         return this.FindChild<Rectangle>(aName, aExact);
      }

      public Label FindLabel(string aName, bool aExact)
      {
         return this.FindChild<Label>(aName, aExact);
      }

      private T FindChild<T>(string aName, bool aExact) where T : FrameworkElement
      {
         foreach (UIElement child in this.Children)
         {
            T element = child as T;
            if (element != null && RectCanvas.NameMatches(element.Name, aName, aExact))
            {
               return element;
            }
         }
         return null;
      }

      private static bool NameMatches(string aElementName, string aName, bool aExact)
      {
         if (aExact)
         {
            return aElementName == aName;
         }
         return aName != null && aElementName.StartsWith(aName, StringComparison.Ordinal);
      }

      public void RemoveImage(Image aImage)
      {
         this.Children.Remove(aImage);
      }

      public void RemoveShape(Shape aShape)
      {
         this.Children.Remove(aShape);
      }

      public void RemoveLabel(Label aLabel)
      {
         this.Children.Remove(aLabel);
      }

      /// <summary>
      /// Removes the shape named exactly aName; nothing happens if there is none.
      /// </summary>
      public void RemoveShapeByName(string aName)
      {
         Shape sh = this.FindShape(aName, true);
         if (sh != null)
         {
            this.RemoveShape(sh);
         }
      }

      #endregion

      #region Sprites

      /// <summary>
      /// Moves the placed copy of the sprite (the child named its TaggedName) so its top left
      /// corner is at aAbsLoc.
      /// </summary>
      public void AdjustPositionFromMap(SpriteAnimatedSequenceImage aSprite, Point aAbsLoc)
      {
         FrameworkElement element = this.FindChild<FrameworkElement>(aSprite.TaggedName, true);
         if (element == null)
         {
            logger.Debug("AdjustPositionFromMap: '" + aSprite.TaggedName + "' is not on the canvas");
            return;
         }

         Canvas.SetLeft(element, aAbsLoc.X);
         Canvas.SetTop(element, aAbsLoc.Y);
      }

      /// <summary>
      /// Sets the Z level of the placed copy of the sprite (the child named its TaggedName).
      /// </summary>
      public void SetZIndex(SpriteAnimatedSequenceImage aSprite, int aZLevel)
      {
         FrameworkElement element = this.FindChild<FrameworkElement>(aSprite.TaggedName, true);
         if (element != null)
         {
            Panel.SetZIndex(element, aZLevel);
         }
      }

      #endregion

      public void Logit(LogLevel aLevel, string aIndent, string aHeader)
      {
         if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
         {
            return;
         }

         StringBuilder log = new StringBuilder();
         log.Append(aIndent + aHeader + " RectCanvas. child count=" + this.Children.Count + ":");
         for (int i = 0; i < this.Children.Count; i++)
         {
            UIElement child = this.Children[i];
            FrameworkElement element = child as FrameworkElement;
            log.AppendLine();
            log.Append(aIndent + "    [" + i + "]: " + child.GetType().Name
               + " '" + (element == null ? "" : element.Name) + "'"
               + " at (" + Canvas.GetLeft(child) + ", " + Canvas.GetTop(child) + ")"
               + ", Z=" + Panel.GetZIndex(child));
         }
         logger.Log(aLevel, log.ToString());
      }

      #region Image rectangles

      /// <summary>
      /// A rectangle filled with the image at aImageUri (see WglUtility.BitmapImageFromSource),
      /// sized to the image.
      /// </summary>
      public static Rectangle CreateImageRectangle(string aImageUri, string aTag, string aName)
      {
         BitmapImage bi = WglUtility.BitmapImageFromSource(aImageUri);
         return RectCanvas.CreateBrushRectangle(new ImageBrush { ImageSource = bi }, bi.Width, bi.Height, aTag, aName);
      }

      /// <summary>
      /// A rectangle showing aGrid, sized to the grid's Width and Height.
      /// </summary>
      public static Rectangle CreateImageRectangle(Grid aGrid, string aTag, string aName)
      {
         return RectCanvas.CreateBrushRectangle(RectCanvas.CreateVisualBrush(aGrid), aGrid.Width, aGrid.Height, aTag, aName);
      }

      /// <summary>
      /// A rectangle filled with the bitmap and sized to it, named prefix, underscore, id, e.g.
      /// "spy" with id 7 gives "spy_7".
      /// </summary>
      public static Rectangle CreateImageRectangle(BitmapImage aBi, string aTag, string aPrefix, int aId)
      {
         return RectCanvas.CreateBrushRectangle(new ImageBrush { ImageSource = aBi }, aBi.Width, aBi.Height, aTag, aPrefix + "_" + aId);
      }

      public static Rectangle CreateImageRectangle(Brush aBrush, int aWidth, int aHeight, string aTag, string aName)
      {
         return RectCanvas.CreateBrushRectangle(aBrush, aWidth, aHeight, aTag, aName);
      }

      private static Rectangle CreateBrushRectangle(Brush aFill, double aWidth, double aHeight, string aTag, string aName)
      {
         return new Rectangle
         {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Name = aName,
            Tag = aTag,
            Width = aWidth,
            Height = aHeight,
            Fill = aFill
         };
      }

      /// <summary>
      /// A brush that paints aGrid. The grid is laid out at its own Width and Height first,
      /// since it is not shown anywhere else.
      /// </summary>
      public static VisualBrush CreateVisualBrush(Grid aGrid)
      {
         aGrid.Measure(new Size(aGrid.Width, aGrid.Height));
         aGrid.Arrange(new Rect(0, 0, aGrid.Width, aGrid.Height));
         aGrid.UpdateLayout();
         return new VisualBrush(aGrid);
      }

      /// <summary>
      /// A copy of the ellipse, see ShapeCloner.CloneShape.
      /// </summary>
      public static Ellipse Clone(Ellipse aEllipse)
      {
         return (Ellipse)ShapeCloner.CloneShape(aEllipse);
      }

      #endregion
   }
}
