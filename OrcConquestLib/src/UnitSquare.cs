using System;

namespace OrcConquestLib
{
  /// <summary>
  /// One fighting unit of a BattleItem: the unit's id and the square (row, column) it fights
  /// from. XmlSerializer writes it through its public read/write properties.
  /// </summary>
  [Serializable]
  public class UnitSquare
  {
    /// <summary>
    /// Battle status of the unit; BattleItem designates losers Defeated and retreaters
    /// Retreating.
    /// </summary>
    public enum UStatus { NORMAL, RETREATING, DEFEATED }

    private MyTupleIntInt mSqRc;
    private int mUnitId;
    private UStatus mStatus;

    public MyTupleIntInt SqRc { get { return mSqRc; } set { mSqRc = value; } }
    public int UnitId { get { return mUnitId; } set { mUnitId = value; } }
    public UStatus Status { get { return mStatus; } set { mStatus = value; } }

    public UnitSquare()
    {
      Reset();
    }

    public UnitSquare(MyTupleIntInt aSqRc, int aUnitId, UStatus aStatus)
    {
      Set(aSqRc, aUnitId, aStatus);
    }

    /// <summary>
    /// A null square and id -1 mark an unset entry.
    /// </summary>
    public void Reset()
    {
      mSqRc = null;
      mUnitId = -1;
      mStatus = UStatus.NORMAL;
    }

    public void Set(MyTupleIntInt aSqRc, int aUnitId, UStatus aStatus)
    {
      mSqRc = aSqRc;
      mUnitId = aUnitId;
      mStatus = aStatus;
    }

    public override string ToString()
    {
      return "mSqRc=" + (mSqRc == null ? "null" : mSqRc.ToString()) +
             ", mUnitId=" + mUnitId.ToString() +
             ", mStatus=" + mStatus.ToString();
    }
  }
}
