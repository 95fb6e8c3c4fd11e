/*
 * Groups several sprites so their endings are reported as one. Each sprite added has its ending
 * routed to ActionOnEnding, which counts the sprites still ACTIVE and invokes the list's own
 * callback once none remain. The Begin methods start every sprite's double or frame animations on
 * a canvas, and RemoveImages takes the placed image copies off it.
 */
namespace WpfGameLib
{
   using System;
   using System.Collections.Generic;
   using NLog;
   using System.Windows.Controls;

   public class SpriteAnimatedSequenceList
   {
      private static Logger logger = LogManager.GetCurrentClassLogger();

      private List<SpriteAnimatedSequenceImage> Items { get; set; }

      public int Count
      {
         get { return this.Items.Count; }
      }

      private object mSeqEndArg;
      private Action<object> mSeqEndAction;
      /// <summary>
      /// SetEnding and Clear reset it, so the callback can fire again after either call.
      /// </summary>
      private bool mSeqEnded;

      public SpriteAnimatedSequenceList()
      {
         this.Items = new List<SpriteAnimatedSequenceImage>();
         this.SetEnding(null, null);
      }

      public SpriteAnimatedSequenceList(Action<object> aSeqEndAction, object aSeqEndArg)
      {
         this.Items = new List<SpriteAnimatedSequenceImage>();
         this.SetEnding(aSeqEndAction, aSeqEndArg);
      }

      public void SetEnding(Action<object> aSeqEndAction, object aEndArg)
      {
         this.mSeqEndAction = aSeqEndAction;
         this.mSeqEndArg = aEndArg;
         this.mSeqEnded = false;
      }

      /// <summary>
      /// aActive decides whether the list waits on the sprite, because INACTIVE or INFINITE sprites
      /// are never counted. The sprite's ending is overwritten to point here, tagged with its
      /// position, such as "sasi0".
      /// </summary>
      public void AddToItems(SpriteAnimatedSequenceImage aSasi, SpriteAnimatedProperty.AnimStates aActive)
      {
         aSasi.Active = aActive;

         string aSasName = "sasi" + this.Items.Count;
         logger.Debug("AddToItems:" +
            " name=" + aSasName + " " + aActive.ToString() + " (sasi: " + aSasi.Name + ")");

         // Completed uses this to check all actions
         aSasi.SetEnding(this.ActionOnEnding, aSasName);
         this.Items.Add(aSasi);
      }

      public void Clear()
      {
         // The callback stays, and removed sprites still report their endings here.
         this.Items.Clear();
         this.mSeqEnded = false;
      }

      public void ActionOnEnding(object aCaller)
      {
         string callerName = aCaller as string;
         // When a sprite's property animations finish, it sets itself INACTIVE before calling
         // here, so with three ACTIVE sprites the callback fires as the third one ends.
         int activeCount = this.GetActiveCount();
         logger.Debug("SasL.ActionOnEnding: caller='" +
            (callerName == null ? "null" : callerName) + "', activeCount=" + activeCount);

         // This runs once, the first time a sprite ends with none still active.
         if (activeCount < 1 && !this.mSeqEnded)
         {
            this.mSeqEnded = true;
            this.mSeqEndAction?.Invoke(mSeqEndArg);
         }
      }

      /// <summary>
      /// Only ACTIVE sprites count.
      /// </summary>
      private int GetActiveCount()
      {
         int activeCount = 0;
         foreach (SpriteAnimatedSequenceImage sasi in this.Items)
         {
            if (sasi.Active == SpriteAnimatedProperty.AnimStates.ACTIVE)
            {
               activeCount++;
            }
         }
         return activeCount;
      }

      public void BeginDoubleAnimations(RectCanvas gc)
      {
         gc.Logit(LogLevel.Debug, "", "BeginDoubleAnimations: ");
         foreach (var v in this.Items)
         {
            v.BeginDoubleAnimation(gc);
         }
      }
      public void BeginKeyFrameAnimations(RectCanvas gc)
      {
         gc.Logit(LogLevel.Debug, "", "BeginKeyFrameAnimations: ");
         foreach (var v in this.Items)
         {
            v.BeginKeyFrameAnimation(gc);
         }
      }

      /// <summary>
      /// Only image copies are removed; shapes and labels placed by sprites stay on the canvas.
      /// </summary>
      public void RemoveImages(RectCanvas gc)
      {
         for (int i = 0; i < this.Items.Count; i++)
         {
            SpriteAnimatedSequenceImage sasi = this.Items[i];
            // The placed copy is named TaggedName; Name is the sprite's own, unplaced image.
            Image rr = gc.FindImage(sasi.TaggedName, true);
            if (rr != null)
            {
               gc.RemoveImage(rr);
            }
         }
      }
   }
}
