/*
 * Keeps the catalogue of unit modifiers that the unit information window explains. CreateList
 * fills it once, and GetModifier looks entries up in it. Each entry is stored as a new
 * UnitModifierItem built from the one passed in, both by AddItem and by Set, so the list never
 * holds the caller's own object. Entries stay in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Media;

namespace OrcConquestLib
{
  /// <summary>
  /// The catalogue of unit modifiers that the unit information window explains. XmlSerializer
  /// writes this class through TheListValue and CurIdxValue.
  /// </summary>
  [Serializable]
  public class UnitModifierList
  {
    /// <summary>
    /// GetModifier returns the first match, so if the same modifier is added twice, the later entry
    /// is never found.
    /// </summary>
    private List<UnitModifierItem> mTheList;
    private int mCurIdx;

    /// <summary>
    /// XmlSerializer needs this public setter. It stores the given list as it is, unlike Set, which
    /// copies each entry.
    /// </summary>
    public List<UnitModifierItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
    public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }

    public UnitModifierList()
    {
      // Starting with an empty list rather than null lets AddItem and GetModifier work on a new
      // instance straight away.
      Reset();
    }

    public UnitModifierList(UnitModifierList aItem)
    {
      // aItem must not be null, because Set reads aFrom.mTheList and would throw.
      Set(aItem);
    }

    public void Reset()
    {
      mTheList = new List<UnitModifierItem>();
      mCurIdx = -1;
    }

    public void Set(UnitModifierList aFrom)
    {
      // A fresh list is built, so adding to this list later does not change aFrom.
      mTheList = new List<UnitModifierItem>();
      foreach (UnitModifierItem item in aFrom.mTheList)
      {
        mTheList.Add(new UnitModifierItem(item));
      }
      mCurIdx = aFrom.mCurIdx;
    }

    /// <summary>Add a copy of the item to this list.</summary>
    public void AddItem(UnitModifierItem item)
    {
      UnitModifierItem tmp = new UnitModifierItem(item);
      mTheList.Add(tmp);
    } // AddItem

    /// <summary>The first item for aModifier, or null when the catalogue has none.</summary>
    public UnitModifierItem GetModifier(UnitModifierItem.UnitModifier aModifier)
    {
      // This is a linear search in insertion order. For example, ELEMENTS is the 13th and last
      // entry that CreateList adds, so finding it takes 13 comparisons.
      foreach (UnitModifierItem item in mTheList)
      {
        if (item.Modifier == aModifier)
        {
          return item;
        }
      }
      return null;
    } // GetModifier

    /// <summary>
    /// One entry for each modifier the unit information window can show, with the battle rule it
    /// stands for.
    /// </summary>
    public static UnitModifierList CreateList()
    {
      // The parameterless constructor gives an empty list, and the order of the AddItem calls
      // below becomes the catalogue order.
      UnitModifierList tList = new UnitModifierList();

      // Battle roles
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.FIRST_ATTACKER, "Shock Troops", Colors.DarkRed,
        "Leads the attack from the first attacking hex, and moves in when the hex is taken."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.DUGIN, "Dug In", Colors.DarkGreen,
        "Defends without having moved this turn."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.DEFENDER, "Defender", Colors.DarkGreen,
        "Defends the hex under attack, and is protected by its terrain."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.ATTACKER, "Attacker", Colors.DarkRed,
        "Attacks an enemy hex. Every attacker but the first strikes the flank, with half again as many shots."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.PREPARED_ATTACK, "Prepared Attack", Colors.DarkRed,
        "Attacks without having moved this turn, with half again as many shots."));

      // Experience: better at shrugging off morale damage
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.RED_EXP, "Raw Recruit", Colors.Red,
        "No battle experience: saving rolls against morale damage are 30 worse."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.BRONZE_EXP, "Experienced", Colors.Sienna,
        "Saving rolls against morale damage are 10 better."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.SILVER_EXP, "Veteran", Colors.SlateGray,
        "Saving rolls against morale damage are 20 better."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.GOLD_EXP, "Elite", Colors.DarkGoldenrod,
        "Saving rolls against morale damage are 30 better."));

      // Kind of unit
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.ARMORED, "Armored", Colors.DarkBlue,
        "Protected by armor."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.NOT_SOLDIER, "Not a Soldier", Colors.DarkBlue,
        "Not a fighting soldier."));
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.MOBILE, "Mobile", Colors.DarkBlue,
        "Moves quickly."));

      // Every unit
      tList.AddItem(new UnitModifierItem(UnitModifierItem.UnitModifier.ELEMENTS, "Elements", Colors.Black,
        "Every shot is a roll, shifted by each side's morale and by the terrain of the defended hex."));
      return tList;
    } // CreateList

    public override string ToString()
    {
      // The check is needed because the TheListValue setter can store null.
      return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") +
             ", mCurIdx=" + mCurIdx.ToString();
    }

  }

} // namespace OrcConquestLib
