using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

namespace OrcConquestLib
{
  /// <summary>
  /// The tech definitions of a game (WorkingValues.TechDefs). XmlSerializer writes this class
  /// through TheListValue and CurIdxValue.
  /// </summary>
  [Serializable]
  public class TechDefList
  {
    private List<TechDefItem> mTheList;
    private int mCurIdx;

    public List<TechDefItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
    public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }

    public TechDefList()
    {
      Reset();
    }

    public TechDefList(TechDefList aItem)
    {
      Set(aItem);
    }

    public void Reset()
    {
      mTheList = new List<TechDefItem>();
      mCurIdx = -1;
    }

    public void Set(TechDefList aFrom)
    {
      // Every item is copied, so the two lists share no definitions.
      mTheList = new List<TechDefItem>();
      foreach (TechDefItem item in aFrom.mTheList)
      {
        mTheList.Add(new TechDefItem(item));
      }
      mCurIdx = aFrom.mCurIdx;
    }

    /// <summary>Add a copy of the item to this list.</summary>
    public void AddItem(TechDefItem item)
    {
      TechDefItem tmp = new TechDefItem(item);
      mTheList.Add(tmp);
    } // AddItem

    // Implementation for the GetEnumerator method.
    public IEnumerator GetEnumerator()
    {
      foreach (var item in mTheList)
      {
        yield return item;
      }
    }

    /// <summary>
    /// Returns the stored definition of aValue (not a copy), or null when the game has none.
    /// </summary>
    public TechDefItem GetTechType(TechDefItem.TechType aValue)
    {
      foreach (TechDefItem item in mTheList)
      {
        if (item.TechTypeValue == aValue)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>Removes every definition whose type is not in aKeep.</summary>
    public void ClearAllTechsBesides(List<TechDefItem.TechType> aKeep)
    {
      mTheList.RemoveAll(x => !aKeep.Contains(x.TechTypeValue));
    } // ClearAllTechsBesides

    /// <summary>One of aOptions at random, or null when there is none.</summary>
    public TechDefItem SelectRandomTech(List<TechDefItem> aOptions)
    {
      if (aOptions == null || aOptions.Count < 1)
      {
        return null;
      }
      return aOptions[Utility.rnd.Next(aOptions.Count)];
    } // SelectRandomTech

    public override string ToString()
    {
      return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") +
             ", mCurIdx=" + mCurIdx.ToString();
    }

  }

} // namespace OrcConquestLib
