/*
 * Wraps one WPF DoubleAnimation of a single dependency property so it can run on an Image or a
 * Shape, track whether a finite run is still going, and report completion through a callback. The
 * constructor builds the animation and hooks its completion. SetEnding stores the callback, and
 * Begin records the target and starts the animation. On completion, Active is updated, the
 * animation is cleared unless it holds its end value, and then the callback runs. The owning
 * sprite reads Active to count how many of its properties are still running.
 */
namespace WpfGameLib
{
   using System;
   using System.Windows;
   using System.Windows.Media.Animation;
   using System.Windows.Controls;
   using System.Windows.Shapes;

   public class SpriteAnimatedProperty
   {
      /// <summary>
      /// Only one of mCanvasImage and mShape is set at a time, because each Begin nulls the other,
      /// so End clears just the target last started.
      /// </summary>
      private Image mCanvasImage;
      private Shape mShape;
      private DependencyProperty mDp;
      private DoubleAnimation mAnimation;

      private object mSeqEndArg;
      private Action<object> mSeqEndAction;

      /// <summary>
      /// INFINITE marks a forever-repeating animation; Begin, End and the completion handler only
      /// ever move between ACTIVE and INACTIVE, so INFINITE is never counted as ACTIVE.
      /// </summary>
      public enum AnimStates { ACTIVE, INACTIVE, INFINITE };
      public AnimStates Active;

      public SpriteAnimatedProperty()
      {
         this.mCanvasImage = null;
         this.mShape = null;
         this.mDp = null;
         this.mAnimation = null;

         this.mSeqEndArg = null;
         this.mSeqEndAction = null;
         this.Active = AnimStates.INACTIVE;
      }

      /// <summary>
      /// A negative aCount repeats forever; otherwise it is the iteration count, and with
      /// aAutoReverse each iteration plays forward then back, so aCount 2 with a one-second
      /// duration runs four seconds.
      /// </summary>
      public SpriteAnimatedProperty(double aFrom, double aTo, Duration aDur, bool aAutoReverse, int aCount, DependencyProperty aDp, FillBehavior aFill = FillBehavior.Stop)
      {
         this.mCanvasImage = null;
         this.mShape = null;
         this.mDp = aDp;

         this.mSeqEndArg = null;
         this.mSeqEndAction = null;

         this.mAnimation = new DoubleAnimation()
         {
            From = aFrom,   // aka 0.0,
            To = aTo,       // aka 1.0,
            Duration = aDur,
            // "AutoReverse" Sets a value that indicates whether the timeline plays in reverse after it completes a forward iteration.
            AutoReverse = aAutoReverse,
            FillBehavior = aFill  // Stop  The timeline produces no animation effect once it's over.
                                  // HoldEnd  Remains alive at value becoming base value when done.
         };

         // Hooked once here, so each completion ends the run and then calls the ending action.
         this.mAnimation.Completed += this.SequenceImageCompleted;
         if (aCount < 0)
         {
            this.Active = AnimStates.INFINITE;
            this.mAnimation.RepeatBehavior = RepeatBehavior.Forever;
         }
         else
         {
            this.Active = AnimStates.INACTIVE;
            this.mAnimation.RepeatBehavior = new RepeatBehavior(aCount);
         }
      }

      public void SetEnding(Action<object> aSeqEndAction, object aEndArg)
      {
         this.mSeqEndAction = aSeqEndAction;
         this.mSeqEndArg = aEndArg;
      }

      public void Begin(Image aCanvasImage)
      {
         if (aCanvasImage == null)
         {
            return;
         }

         this.mShape = null;
         this.mCanvasImage = aCanvasImage;
         // A Forever timeline never raises Completed, so marking it ACTIVE would keep the owner's
         // active count above zero for good.
         if (this.mAnimation.RepeatBehavior != RepeatBehavior.Forever)
         {
            this.Active = AnimStates.ACTIVE;
         }
         // "Opacity" and "RenderTransform.Children[1].Angle" "OffsetX"
         this.mCanvasImage.BeginAnimation(mDp, this.mAnimation);
      }

      /// <summary>
      /// Expects a non-null shape, which it animates directly.
      /// </summary>
      public void Begin(Shape aShape)
      {
         this.mShape = aShape;
         this.mCanvasImage = null;

         if (this.mAnimation.RepeatBehavior != RepeatBehavior.Forever)
         {
            this.Active = AnimStates.ACTIVE;
         }
         this.mShape.BeginAnimation(mDp, this.mAnimation);
      }

      /// <summary>
      /// With HoldEnd the animation stays on the target and keeps its final value; with Stop, End
      /// removes it and the property returns to its base value. Active is updated first, so the
      /// owner's count already excludes this property when the callback runs.
      /// </summary>
      void SequenceImageCompleted(object sender, EventArgs e)
      {
         if (this.mAnimation.FillBehavior == FillBehavior.HoldEnd)
         {
            if (Active == AnimStates.ACTIVE)
            {
               this.Active = AnimStates.INACTIVE;
            }
         }
         else
         {
            this.End();
         }
         mSeqEndAction?.Invoke(mSeqEndArg);
      }

      public void End()
      {
         if (Active == AnimStates.ACTIVE) {  // Can't set Infinite as inactive
            this.Active = AnimStates.INACTIVE;
         }

         if (mCanvasImage != null)
         {
            // A null timeline removes the animation from that property on the target.
            mCanvasImage.BeginAnimation(mDp, null);
         }

         if (mShape != null)
         {
            mShape.BeginAnimation(mDp, null);
         }
      }
   }
}
