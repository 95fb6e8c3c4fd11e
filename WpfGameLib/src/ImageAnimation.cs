namespace WpfGameLib
{
   using System;
   using System.Collections.Generic;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media.Animation;
   using System.Windows.Media.Imaging;
   using NLog;

   /// <summary>
   /// A frame sequence: shows a list of bitmaps one after another in the Source of every image
   /// added to it, and reports its end through an optional action.
   /// </summary>
   public class ImageAnimation
   {
      private static readonly Logger logger = LogManager.GetCurrentClassLogger();

      private List<Image> mImages;
      private ObjectAnimationUsingKeyFrames mAnimation;
      // One clock drives every image, so the images stay in step and the end is reported once.
      private AnimationClock mClock;

      private object mSeqEndArg;
      private Action<object> mSeqEndAction;

      /// <summary>
      /// Frames are aMsPerFrame apart, and one run lasts aTotalDuration: frames past it are not
      /// shown, and a longer run holds the last frame. A negative aNumRepeats repeats forever;
      /// zero or above plays the run that many times.
      /// </summary>
      public ImageAnimation(List<BitmapImage> aFrames, TimeSpan aTotalDuration, int aMsPerFrame, int aNumRepeats, bool aAutoReverse)
      {
         this.mImages = new List<Image>();
         this.mClock = null;
         this.mSeqEndArg = null;
         this.mSeqEndAction = null;

         this.mAnimation = new ObjectAnimationUsingKeyFrames()
         {
            Duration = aTotalDuration,
            AutoReverse = aAutoReverse,
            // Once over, each image shows its own Source again.
            FillBehavior = FillBehavior.Stop
         };

         for (int i = 0; i < aFrames.Count; i++)
         {
            TimeSpan keyTime = TimeSpan.FromMilliseconds((double)i * aMsPerFrame);
            this.mAnimation.KeyFrames.Add(new DiscreteObjectKeyFrame(aFrames[i], KeyTime.FromTimeSpan(keyTime)));
         }

         if (aNumRepeats < 0)
         {
            this.mAnimation.RepeatBehavior = RepeatBehavior.Forever;
         }
         else
         {
            this.mAnimation.RepeatBehavior = new RepeatBehavior(aNumRepeats);
         }
      }

      public void SetEnding(Action<object> aSeqEndAction, object aEndArg)
      {
         this.mSeqEndAction = aSeqEndAction;
         this.mSeqEndArg = aEndArg;
      }

      /// <summary>
      /// Stops any run, forgets the images and sets the ending, ready for AddImage and
      /// PlayAnimation.
      /// </summary>
      public void InitAnimation(Action<object> aSeqEndAction, object aEndArg)
      {
         this.StopAnimation();
         this.SetEnding(aSeqEndAction, aEndArg);
      }

      /// <summary>
      /// The number of images the sequence plays on; it is 0 until an image is added, and again once
      /// the run has ended or stopped.
      /// </summary>
      public int GetCount()
      {
         return this.mImages.Count;
      }

      public void AddImage(Image aImage)
      {
         this.mImages.Add(aImage);
      }

      /// <summary>
      /// An image placed while the sequence plays joins it in step with the others. Before
      /// PlayAnimation there is nothing to join, so the image is not kept.
      /// </summary>
      public void AppendAnimation(Image aImage)
      {
         if (this.mClock == null)
         {
            return;
         }

         this.mImages.Add(aImage);
         aImage.ApplyAnimationClock(Image.SourceProperty, this.mClock);
      }

      public void PlayAnimation()
      {
         this.mClock = this.mAnimation.CreateClock();
         this.mClock.Completed += this.SequenceCompleted;
         logger.Debug("PlayAnimation: frames=" + this.mAnimation.KeyFrames.Count + ", images=" + this.mImages.Count);

         foreach (Image im in this.mImages)
         {
            im.ApplyAnimationClock(Image.SourceProperty, this.mClock);
         }
      }

      /// <summary>
      /// Ends a run early without calling the ending action.
      /// </summary>
      public void StopAnimation()
      {
         if (this.mClock != null)
         {
            this.mClock.Completed -= this.SequenceCompleted;
            this.mClock.Controller.Stop();
         }
         this.Release();
      }

      private void SequenceCompleted(object sender, EventArgs e)
      {
         // Released first, so the ending action may start the sequence again.
         this.Release();
         this.mSeqEndAction?.Invoke(this.mSeqEndArg);
      }

      private void Release()
      {
         foreach (Image im in this.mImages)
         {
            im.ApplyAnimationClock(Image.SourceProperty, null);
         }
         this.mImages.Clear();
         this.mClock = null;
      }
   }
}
