/*
 * Represents one sprite built from a bitmap, an existing Image, a Shape or a Label, which is
 * copied onto a RectCanvas under a fresh tagged name and then animated. Two kinds of animation are
 * supported: a frame sequence cut from a sheet through ImageAnimation, and any number of
 * SpriteAnimatedProperty double animations kept in mSapList. Each property animation reports to
 * ActionOnEnding, which counts those still ACTIVE; once none remain, it ends them all, marks the
 * sprite INACTIVE and invokes the sprite's own callback. The canvas-based Begin overloads find the
 * copy by TaggedName, which the Add methods set.
 */
namespace WpfGameLib
{
   using System;
   using System.Collections.Generic;
   using System.IO;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Windows.Media.Animation;
   using System.Windows.Media.Imaging;
   using System.Windows.Shapes;
   using System.Windows.Threading;
   using NLog;

   using Color = System.Windows.Media.Color;
   using Rectangle = System.Windows.Shapes.Rectangle;

   public class SpriteAnimatedSequenceImage
   {
      /// <summary>
      /// Shared by every tagged copy this class makes; each Created helper pre-increments it, so
      /// ids start at 1 and every generated name gets a new numeric suffix.
      /// </summary>
      private static int NextId;
      private static Logger logger = LogManager.GetCurrentClassLogger();
      /// <summary>
      /// Frames cut from the sheet and given to mStarAnimation; null when the sprite has no frame
      /// sequence.
      /// </summary>
      private List<BitmapImage> mStarImages;
      private Image mStarImg;
      /// <summary>
      /// When a placed image copy is made, it takes its source from mStarBitmapImg if that is set,
      /// otherwise from mStarImg.
      /// </summary>
      private BitmapImage mStarBitmapImg;
      /// <summary>
      /// Null for the path-and-name, shape and label constructors until SetKeyFrameAnimation
      /// creates one.
      /// </summary>
      private ImageAnimation mStarAnimation;
      private Shape mShape;
      private Label mLabel;
      /// <summary>
      /// Starts ACTIVE in every constructor. SpriteAnimatedSequenceList reads it, and
      /// ActionOnEnding sets it INACTIVE once no property animation is active.
      /// </summary>
      public SpriteAnimatedProperty.AnimStates Active;
      private List<SpriteAnimatedProperty> mSapList;

      private object mSeqEndArg;
      private Action<object> mSeqEndAction;

      /// <summary>
      /// Name is the sprite's own name; TaggedName is the name of the copy last placed on a canvas,
      /// which the lookups by name use.
      /// </summary>
      public string Name, TaggedName;

      /// <summary>
      /// Cuts the sheet into aSheetRows by aSheetCols frames and routes the frame animation's
      /// ending to ActionOnEnding with caller "keyframe". The bitmap from aFirstImagePath is what
      /// gets placed later.
      /// </summary>
      public SpriteAnimatedSequenceImage(string aSheetPath, string aFirstImagePath, string aName
         , int aSheetRows, int aSheetCols, TimeSpan aTotalDuration, int aMsPerFrame, int aNumRepeats, bool aAutoReverse)
      {
         mStarImages = WglUtility.CreateImageList(aSheetPath, aSheetRows, aSheetCols);
         mStarAnimation = new ImageAnimation(mStarImages, aTotalDuration, aMsPerFrame, aNumRepeats, aAutoReverse);
         mStarAnimation.SetEnding(ActionOnEnding, "keyframe");
         this.mShape = null;
         this.mLabel = null;
         this.Name = aName;
         this.TaggedName = null;
         this.Active = SpriteAnimatedProperty.AnimStates.ACTIVE;
         this.mStarBitmapImg = WglUtility.BitmapImageFromSource(aFirstImagePath);
         this.mStarImg = null;
         this.mSapList = new List<SpriteAnimatedProperty>();
      }
      /// <summary>
      /// Takes the size from the first non-null source in the order shape, label, image, bitmap,
      /// and returns 0 when all are null; GetHeight follows the same order.
      /// </summary>
      public double GetWidth() { if (mShape != null) return mShape.Width; if (mLabel != null) return mLabel.Width; if (mStarImg != null) return mStarImg.Width; if (mStarBitmapImg != null) return mStarBitmapImg.Width; return 0; }
      public double GetHeight() { if (mShape != null) return mShape.Height; if (mLabel != null) return mLabel.Height; if (mStarImg != null) return mStarImg.Height; if (mStarBitmapImg != null) return mStarBitmapImg.Height; return 0; }
      /// <summary>
      /// Like the sheet-path constructor, but the existing aFirstImage supplies both the name and,
      /// when placed, the image source.
      /// </summary>
      public SpriteAnimatedSequenceImage(string aSheetPath, Image aFirstImage
         , int aSheetRows, int aSheetCols, TimeSpan aTotalDuration, int aMsPerFrame, int aNumRepeats, bool aAutoReverse)
      {
         mStarImages = WglUtility.CreateImageList(aSheetPath, aSheetRows, aSheetCols);
         mStarAnimation = new ImageAnimation(mStarImages, aTotalDuration, aMsPerFrame, aNumRepeats, aAutoReverse);
         mStarAnimation.SetEnding(ActionOnEnding, "keyframe");
         this.mShape = null;
         this.mLabel = null;
         this.Name = aFirstImage.Name;
         this.TaggedName = null;
         this.Active = SpriteAnimatedProperty.AnimStates.ACTIVE;
         this.mStarBitmapImg = null;
         this.mStarImg = aFirstImage;
         this.mSapList = new List<SpriteAnimatedProperty>();
      }
      /// <summary>
      /// Makes a still sprite whose bitmap is wrapped at once in a tagged Image, so Name and
      /// TaggedName are both that copy's name; for example, aName "star" with NextId reaching 7
      /// gives "star_7".
      /// </summary>
      public SpriteAnimatedSequenceImage(string aFirstImagePath, string aName)
      {
         this.mStarBitmapImg = WglUtility.BitmapImageFromSource(aFirstImagePath);
         this.mStarImg = SpriteAnimatedSequenceImage.CreatedTaggedImage(aName, mStarBitmapImg);
         this.TaggedName = mStarImg.Name;
         this.mStarImages = null;

         this.Name = mStarImg.Name;
         this.Active = SpriteAnimatedProperty.AnimStates.ACTIVE;
         this.mStarAnimation = null;
         this.mShape = null;
         this.mLabel = null;
         this.mSapList = new List<SpriteAnimatedProperty>();
      }
      /// <summary>
      /// Wraps a shape with no frame sequence; the canvas copy is made when AddAnimationToCanvas
      /// runs.
      /// </summary>
      public SpriteAnimatedSequenceImage(Shape aShape)
      {
         this.mLabel = null;
         this.mShape = aShape;
         this.Name = aShape.Name;
         this.TaggedName = null;
         this.Active = SpriteAnimatedProperty.AnimStates.ACTIVE;
         this.mStarBitmapImg = null;
         this.mStarImg = null;
         this.mStarImages = null;
         this.mStarAnimation = null;
         this.mSapList = new List<SpriteAnimatedProperty>();
      }
      public SpriteAnimatedSequenceImage(Label aLabel)
      {
         this.mShape = null;
         this.mLabel = aLabel;
         this.Name = aLabel.Name;
         this.Active = SpriteAnimatedProperty.AnimStates.ACTIVE;
         this.TaggedName = null;
         this.mStarBitmapImg = null;
         this.mStarImg = null;
         this.mStarImages = null;
         this.mStarAnimation = null;
         this.mSapList = new List<SpriteAnimatedProperty>();
      }
      /// <summary>
      /// Stores the callback for ActionOnEnding and also passes it straight to the frame animation
      /// if one exists.
      /// </summary>
      public void SetEnding(Action<object> aSeqEndAction, object aEndArg)
      {
         this.mSeqEndAction = aSeqEndAction;
         this.mSeqEndArg = aEndArg;

         if (this.mStarAnimation != null)
         {
            this.mStarAnimation.SetEnding(aSeqEndAction, aEndArg);
         }
      }

      /// <summary>
      /// Each property animation calls this when it completes, with its name ("double0", "double1",
      /// ...) as aCaller. SpriteAnimatedProperty drops to INACTIVE before calling back, so the
      /// count covers only the others. With two finite properties, the first ending sees 1 and does
      /// nothing, and the second sees 0 and ends the sprite. INFINITE properties are not counted,
      /// so they never hold back the end.
      /// </summary>
      public void ActionOnEnding(object aCaller)
      {
         string callerName = aCaller as string;
         int activeCount = this.GetActiveCount();
         logger.Debug("Sasi.ActionOnEnding: caller='" +
            (callerName == null ? "null" : callerName) + "', activeCount=" + activeCount);

         if (activeCount < 1)
         {
            // Ending every property here also removes INFINITE or HoldEnd animations still on the
            // target. Because the list is emptied, a later Begin starts nothing until new
            // animations are added.
            this.ClearSapList();
            this.Active = SpriteAnimatedProperty.AnimStates.INACTIVE;
            // Runs after Active is INACTIVE, so a list owner counting sprites already sees this
            // one as finished.
            mSeqEndAction?.Invoke(mSeqEndArg);
         }
      }

      private void ClearSapList()
      {
         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            sap.End();
         }

         this.mSapList.Clear();
      }

      /// <summary>
      /// Only ACTIVE entries count; INACTIVE and INFINITE ones are skipped.
      /// </summary>
      private int GetActiveCount()
      {
         int activeCount = 0;

         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            if (sap.Active == SpriteAnimatedProperty.AnimStates.ACTIVE)
            {
               activeCount++;
            }
         }
         return activeCount;
      }

      /// <summary>
      /// Only queues the animation; nothing runs until a BeginDoubleAnimation overload is called.
      /// The name is the list position when added, so the third animation added is "double2".
      /// </summary>
      public void AddDoubleAnimation(double aFrom, double aTo, TimeSpan aDur, bool aAutoReverse
         , int aCount, DependencyProperty aDp, FillBehavior aFill = FillBehavior.Stop)
      {
         var sap = new SpriteAnimatedProperty(aFrom, aTo, aDur, aAutoReverse, aCount, aDp, aFill);
         string aSapName = "double" + this.mSapList.Count;

         logger.Debug("AddDoubleAnimation: From=" + aFrom + ", To=" + aTo + ", name=" + aSapName);

         // Completed uses this to check all actions
         sap.SetEnding(ActionOnEnding, aSapName);
         this.mSapList.Add(sap);
      }

      /// <summary>
      /// Looks for the placed copy by TaggedName among shapes, then images, then lines, and starts
      /// every queued animation on the first match; when nothing matches, nothing starts and
      /// nothing is reported.
      /// </summary>
      public void BeginDoubleAnimation(RectCanvas gc)
      {
         Shape sh = gc.FindShape(this.TaggedName, true);
         if (sh != null)
         {
            logger.Debug("Sasi.BeginDoubleAnimation:2: sh=" + sh.Name + " start animation");
            this.BeginDoubleAnimation(sh);
            return;
         }

         Image im = gc.FindImage(this.TaggedName, true);
         if (im != null)
         {
            logger.Debug("Sasi.BeginDoubleAnimation:2: im=" + im.Name + " start animation");
            this.BeginDoubleAnimation(im);
            return;
         }

         System.Windows.Shapes.Line li = gc.FindLine(this.TaggedName, true);
         if (li != null)
         {
            logger.Debug("Sasi.BeginDoubleAnimation:2: li=" + li.Name + " start animation");
            this.BeginDoubleAnimation(li);
            return;
         }
      }

      /// <summary>
      /// Each queued animation records this image as its target, so a later End clears it there.
      /// </summary>
      public void BeginDoubleAnimation(Image rstar)
      {
         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            logger.Debug("BeginDoubleAnimation(Image):1: Active=" + sap.Active);
            sap.Begin(rstar);
         }
      }
      public void BeginDoubleAnimation(Shape aShape)
      {
         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            logger.Debug("BeginDoubleAnimation(Shape " + aShape.Name + "):1: Active=" + sap.Active);
            sap.Begin(aShape);
         }
      }

      /// <summary>
      /// Line derives from Shape, so each animation is begun through the Shape overload of Begin.
      /// </summary>
      public void BeginDoubleAnimation(System.Windows.Shapes.Line aLine)
      {
         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            logger.Debug("BeginDoubleAnimation(Line " + aLine.Name + "):1: Active=" + sap.Active);
            sap.Begin(aLine);
         }
      }

      /// <summary>
      /// Does the same clearing as ActionOnEnding but leaves Active untouched and invokes no
      /// callback.
      /// </summary>
      public void ClearDoubleAnimation()
      {
         foreach (SpriteAnimatedProperty sap in this.mSapList)
         {
            sap.End();
         }
         this.mSapList.Clear();
      }

      /// <summary>
      /// Replaces the frame list and animation without setting an ending on the new ImageAnimation;
      /// a BeginKeyFrameAnimation overload supplies one through InitAnimation. Always returns true.
      /// </summary>
      public bool SetKeyFrameAnimation(string aSheetPath
            , int aSheetRows, int aSheetCols, TimeSpan aTotalDuration, int aMsPerFrame, int aNumRepeats, bool aAutoReverse)
      {
         mStarImages = WglUtility.CreateImageList(aSheetPath, aSheetRows, aSheetCols);
         mStarAnimation = new ImageAnimation(mStarImages, aTotalDuration, aMsPerFrame, aNumRepeats, aAutoReverse);
         return true;
      }

      /// <summary>
      /// After this, mStarAnimation is null, so the BeginKeyFrameAnimation overloads need
      /// SetKeyFrameAnimation to be called again first.
      /// </summary>
      public void ClearKeyFrameAnimation()
      {
         if (mStarAnimation != null)
         {
            mStarAnimation.StopAnimation();
         }
         mStarImages = null;
         mStarAnimation = null;
      }

      /// <summary>
      /// Reports aEndAction after about one second by fading a 1 by 1 rectangle placed far off-screen
      /// at (-5000, -5000).
      /// </summary>
      public static void AllowDrawComplete(RectCanvas aCanvas, object aEndArg, Action<object> aEndAction)
      {
         var junkRect = new Rectangle { Height = 1, Width = 1 };
         var junkBeat = new SpriteAnimatedSequenceImage(junkRect);
         // One non-reversing iteration over one second. With Stop, the completion ends the
         // property, the count drops to 0, and the sprite invokes aEndAction with aEndArg.
         junkBeat.AddDoubleAnimation(1.0, 0.0, new TimeSpan(0, 0, 1), false, 1, Image.OpacityProperty, FillBehavior.Stop);
         string errmsg;
         // Placing the shape sets TaggedName to "junk_" plus the next id, and the lookup below
         // uses that name.
         junkBeat.AddShapeToCanvas(aCanvas, "junk", -5 * 1000, -5 * 1000, null, out errmsg);

         Shape jShape = aCanvas.FindShape(junkBeat.TaggedName, true);
         // The ending is set before starting, and the copy found on the canvas is animated rather
         // than junkRect itself.
         junkBeat.SetEnding(aEndAction, aEndArg);
         junkBeat.BeginDoubleAnimation(jShape);
      }
      /// <summary>
      /// Changes only the held shape, not a copy already on a canvas; mShape must be non-null.
      /// </summary>
      public void SetShapeImageSource(BitmapImage aBi)
      {
         ImageBrush newGridFill = new ImageBrush { ImageSource = aBi };
         mShape.Fill = newGridFill;
      }

      public void BeginKeyFrameAnimation(RectCanvas aCanvas, string aStartOfName)
      {
         // Looks up an image from aStartOfName instead of TaggedName, passing false where the
         // other overload passes true.
         Image im = aCanvas.FindImage(aStartOfName, false);
         if (im != null)
         {
            this.BeginKeyFrameAnimation(im);
         }
      }
      public void BeginKeyFrameAnimation(RectCanvas aCanvas)
      {
         Image im = aCanvas.FindImage(this.TaggedName, true);
         if (im != null)
         {
            this.BeginKeyFrameAnimation(im);
         }
      }
      /// <summary>
      /// Runs only while GetCount() is below 1, so once an image has been added, later calls do
      /// nothing. The sprite's ending goes to InitAnimation before the image is added and played.
      /// </summary>
      public void BeginKeyFrameAnimation(Image aSequence)
      {
         if (mStarAnimation.GetCount() < 1 && aSequence != null)
         {
            this.mStarAnimation.InitAnimation(this.mSeqEndAction, this.mSeqEndArg);
            mStarAnimation.AddImage(aSequence);
            mStarAnimation.PlayAnimation();
         }
      }

      public void BeginKeyFrameAnimations(List<System.Windows.Controls.Image> aSequence)
      {
         // Has the same guard as the single-image overload, and an empty list starts nothing.
         if (mStarAnimation.GetCount() < 1 && aSequence != null && aSequence.Count > 0)
         {
            this.mStarAnimation.InitAnimation(this.mSeqEndAction, this.mSeqEndArg);
            foreach (var v in aSequence)
            {
               mStarAnimation.AddImage(v);
            }
            mStarAnimation.PlayAnimation();
         }
      }

      /// <summary>
      /// Picks the source in the order bitmap or image, then shape, then label. Each path makes a
      /// tagged copy, sets TaggedName to it, removes any canvas item with that name, and adds the
      /// copy at (aX, aY) with the optional aZLevel.
      /// </summary>
      public bool AddAnimationToCanvas(RectCanvas gc, string aHeader, double aX, double aY, int? aZLevel, out string errmsg)
      {
         // If this.image, add to canvas
         if (this.mStarBitmapImg != null || this.mStarImg != null)
         {
            return this.AddImageToCanvas(gc, aHeader, aX, aY, aZLevel, out errmsg);
         }
         else
            if (this.mShape != null)
         {
            return this.AddShapeToCanvas(gc, aHeader, aX, aY, aZLevel, out errmsg);
         }
         else
            if (this.mLabel != null)
         {
            return this.AddLabelToCanvas(gc, aHeader, aX, aY, aZLevel, out errmsg);
         }
         errmsg = "No non-null image types";
         return false;
      }


      private bool AddShapeToCanvas(RectCanvas gc, string aHeader, double aX, double aY, int? aZLevel, out string errmsg)
      {
         // mShape must be a Line, Rectangle or Ellipse, because CreatedTaggedShape returns null
         // for any other kind.
         var shape = this.CreatedTaggedShape(aHeader, this.mShape);
         this.TaggedName = shape.Name;

         // if rect is already in canvas, remove it.
         Shape rr = gc.FindShape(TaggedName, true);
         if (rr != null)
         {
            gc.RemoveShape(rr);
         }

         return gc.AddShapeToCanvas(shape, aX, aY, aZLevel, out errmsg);
      }
      private bool AddLabelToCanvas(RectCanvas gc, string aHeader, double aX, double aY, int? aZLevel, out string errmsg)
      {
         var label = this.CreatedTaggedLabel(aHeader, this.mLabel);
         this.TaggedName = label.Name;

         // if label is already in canvas, remove it.
         Label rr = gc.FindLabel(aHeader, true);
         if (rr != null)
         {
            gc.RemoveLabel(rr);
         }

         return gc.AddLabelToCanvas(label, aX, aY, aZLevel, out errmsg);
      }

      private bool AddImageToCanvas(RectCanvas gc, string aHeader, double aX, double aY, int? aZLevel, out string errmsg)
      {
         // When both sources exist the bitmap is used, and the copy shares the source's image
         // rather than duplicating it.
         Image iml = this.mStarBitmapImg != null ?
            SpriteAnimatedSequenceImage.CreatedTaggedImage(aHeader, this.mStarBitmapImg)
            : SpriteAnimatedSequenceImage.CreatedTaggedImage(aHeader, this.mStarImg);

         this.TaggedName = iml.Name;
         if (this.mStarAnimation != null)
         {
            // The new copy is handed to the frame animation before it goes onto the canvas.
            this.mStarAnimation.AppendAnimation(iml);
         }

         // if Star is already in GameCanvas, remove it.
         Image rr = gc.FindImage(TaggedName, true);
         if (rr != null)
         {
            gc.RemoveImage(rr);
         }

         return gc.AddImageToCanvas(iml, aX, aY, aZLevel, out errmsg);
      }

      public Shape GetShape()
      {
         return mShape;
      }
      /// <summary>
      /// The name joins aName and the id with an underscore; for example, "star" and id 8 give
      /// "star_8".
      /// </summary>
      public static Image CreatedTaggedImage(string aName, BitmapImage aBitmapImage)
      {
         Image tagim = new Image
         {
            Source = aBitmapImage,
            Tag = ++SpriteAnimatedSequenceImage.NextId,
            Name = aName + "_" + SpriteAnimatedSequenceImage.NextId
         };
         return tagim;
      }


      /// <summary>
      /// Unlike the bitmap overload, this one adds no underscore, so "star" and id 8 give "star8";
      /// the copy shares aImage's source.
      /// </summary>
      public static Image CreatedTaggedImage(string aName, Image aImage)
      {
         Image tagim = new Image
         {
            Source = aImage.Source,
            Tag = ++SpriteAnimatedSequenceImage.NextId,
            Name = aName + SpriteAnimatedSequenceImage.NextId
         };
         return tagim;
      }

      /// <summary>
      /// Rebuilds a Line from its stroke, thickness and endpoints, clones a Rectangle through
      /// ShapeCloner and an Ellipse through RectCanvas.Clone, and stamps each with a fresh id and
      /// name; any other shape kind gives null.
      /// </summary>
      private Shape CreatedTaggedShape(string aHeader, Shape aShape)
      {
         var line = aShape as System.Windows.Shapes.Line;
         if (line != null)
         {
            return new System.Windows.Shapes.Line
            {
               Stroke = line.Stroke,
               Tag = ++SpriteAnimatedSequenceImage.NextId,
               Name = aHeader + "_" + SpriteAnimatedSequenceImage.NextId,
               X1 = line.X1,
               Y1 = line.Y1,
               X2 = line.X2,
               Y2 = line.Y2,
               StrokeThickness = line.StrokeThickness
            };
         }

         var srect = aShape as System.Windows.Shapes.Rectangle;
         if (srect != null)
         {
            var tagrect = ShapeCloner.CloneRectangle(srect);
            tagrect.Tag = ++SpriteAnimatedSequenceImage.NextId;
            tagrect.Name = aHeader + "_" + SpriteAnimatedSequenceImage.NextId;
            return tagrect;
         }

         var ellipse = aShape as System.Windows.Shapes.Ellipse;
         if (ellipse != null)
         {
            var rr = WpfGameLib.RectCanvas.Clone(ellipse);
            rr.Tag = ++SpriteAnimatedSequenceImage.NextId;
            rr.Name = aHeader + "_" + SpriteAnimatedSequenceImage.NextId;
            return rr;
         }
         return null;
      }

      /// <summary>
      /// The copy shares the original's content, fonts and brushes; only Tag and Name are new.
      /// </summary>
      private Label CreatedTaggedLabel(string aHeader, System.Windows.Controls.Label aLabel)
      {
         var label = aLabel as System.Windows.Controls.Label;
         if (label != null)
         {
            return new System.Windows.Controls.Label
            {
               Tag = ++SpriteAnimatedSequenceImage.NextId,
               Name = aHeader + "_" + SpriteAnimatedSequenceImage.NextId,
               Content = label.Content, FontFamily = label.FontFamily, FontSize = label.FontSize,
               FontWeight = label.FontWeight, FontStretch = label.FontStretch, FontStyle = label.FontStyle,
               Foreground = label.Foreground, Background = label.Background
            };
         }
         return null;
      }

      /// <summary>
      /// Resizes the held shape to the bitmap and fills it; Tag becomes a text note naming the
      /// file, so aBi must have a UriSource. Call UpdateCanvasFill to carry the change to the
      /// placed copy.
      /// </summary>
      public void SetFill(BitmapImage aBi)
      {
         if (this.mShape == null)
         {
            return;
         }

         var newGridFill = new ImageBrush { ImageSource = aBi };
         this.mShape.Tag = "SetOurFill() '" + System.IO.Path.GetFileName(aBi.UriSource.ToString()) + "'";
         this.mShape.Width = aBi.Width;
         this.mShape.Height = aBi.Height;
         this.mShape.Fill = newGridFill;
      }

      /// <summary>
      /// Copies the held shape's size and fill onto the canvas rectangle named TaggedName; it does
      /// nothing when there is no held shape or no such rectangle.
      /// </summary>
      public void UpdateCanvasFill(RectCanvas aCanvas)
      {
         if (this.mShape == null)
         {
            return;
         }

         // see if rect with this.TaggedName tag exists in aCanvas
         var rect = aCanvas.FindRectangle(this.TaggedName, true);
         if (rect == null)
         {
            return;
         }

         rect.Width = this.mShape.Width;
         rect.Height = this.mShape.Height;
         rect.Fill = this.mShape.Fill;
      }

      /// <summary>
      /// Null when the held shape is missing or is not a Rectangle.
      /// </summary>
      public Rectangle ToRectangle()
      {
         return this.mShape as System.Windows.Shapes.Rectangle;
      }

      /// <summary>
      /// Only a placed Rectangle is affected, and the new transform takes the place of any it had.
      /// </summary>
      public void SetRenderTransform(RectCanvas aCanvas, double aBackScaleFactor
         , double aBackOffsetX, double aBackOffsetY, bool aTranslateOnly)
      {
         Rectangle ourCtRect = aCanvas.FindRectangle(TaggedName, true);
         if (ourCtRect == null)
         {
            return;
         }
         ourCtRect.RenderTransform = WglUtility.CreateRenderTransform(ourCtRect, aBackScaleFactor, aBackOffsetX, aBackOffsetY, aTranslateOnly);
      }
   }

   public static class ShapeCloner
   {
      /// <summary>
      /// Brushes are shared, while the dash array and render transform are cloned so that edits to
      /// the copy's collections do not reach the original. Name, Tag and canvas position are not
      /// copied.
      /// </summary>
      public static System.Windows.Shapes.Rectangle CloneRectangle(System.Windows.Shapes.Rectangle original)
      {
         if (original == null) return null;
         var clone = new System.Windows.Shapes.Rectangle
         {
               RadiusX = original.RadiusX,
               RadiusY = original.RadiusY,
               Width = original.Width,
               Height = original.Height,
               Fill = original.Fill,
               Stroke = original.Stroke,
               StrokeThickness = original.StrokeThickness,
               StrokeDashArray = original.StrokeDashArray?.Clone() as DoubleCollection,
               StrokeDashOffset = original.StrokeDashOffset,
               StrokeStartLineCap = original.StrokeStartLineCap,
               StrokeEndLineCap = original.StrokeEndLineCap,
               StrokeLineJoin = original.StrokeLineJoin,
               StrokeMiterLimit = original.StrokeMiterLimit,
               Margin = original.Margin,
               HorizontalAlignment = original.HorizontalAlignment,
               VerticalAlignment = original.VerticalAlignment,
               RenderTransform = original.RenderTransform?.Clone(),
               RenderTransformOrigin = original.RenderTransformOrigin
         };
         return clone;
      }

      /// <summary>
      /// Builds an empty shape of the same kind with only its kind-specific values, such as
      /// rectangle corner radii or line endpoints, then copies the common settings. Types other
      /// than Rectangle, Ellipse and Line throw NotSupportedException.
      /// </summary>
      public static System.Windows.Shapes.Shape CloneShape(System.Windows.Shapes.Shape original)
      {
         if (original == null) return null;
         System.Windows.Shapes.Shape clone = null;

         // Create the appropriate type of clone
         switch (original)
         {
            case System.Windows.Shapes.Rectangle rect:
               clone = new System.Windows.Shapes.Rectangle
               {
                  RadiusX = rect.RadiusX,
                  RadiusY = rect.RadiusY
               };
               break;
            case System.Windows.Shapes.Ellipse ellipse:
               clone = new System.Windows.Shapes.Ellipse();
               break;
            case System.Windows.Shapes.Line line:
               clone = new System.Windows.Shapes.Line
               {
                  X1 = line.X1,
                  Y1 = line.Y1,
                  X2 = line.X2,
                  Y2 = line.Y2
               };
               break;
            default:
               throw new NotSupportedException($"Cloning for shape type {original.GetType().Name} is not supported.");
         }

         if (clone != null)
         {
            clone.Width = original.Width;
            clone.Height = original.Height;
            clone.Fill = original.Fill;
            clone.Stroke = original.Stroke;
            clone.StrokeThickness = original.StrokeThickness;
            clone.StrokeDashArray = original.StrokeDashArray?.Clone() as DoubleCollection;
            clone.StrokeDashOffset = original.StrokeDashOffset;
            clone.StrokeStartLineCap = original.StrokeStartLineCap;
            clone.StrokeEndLineCap = original.StrokeEndLineCap;
            clone.StrokeLineJoin = original.StrokeLineJoin;
            clone.StrokeMiterLimit = original.StrokeMiterLimit;
            clone.Margin = original.Margin;
            clone.HorizontalAlignment = original.HorizontalAlignment;
            clone.VerticalAlignment = original.VerticalAlignment;
            clone.RenderTransform = original.RenderTransform?.Clone();
            clone.RenderTransformOrigin = original.RenderTransformOrigin;
         }

         return clone;
      }
   }
}
