using CommonLib;
using HexLib;
using HexPathLib;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using WpfGameLib;

namespace OrcConquestLib {
/// <summary>
/// This class maintains a list of game events that fire on a given turn for a given side.
/// </summary>
[Serializable()]
public class EventList {
  public static string CLASS_NAME = typeof(EventList).ToString();
  private static Logger logger = LogManager.GetCurrentClassLogger();

  private List<EventItem> mTheList;
  private int mCurIdx;

  /// <summary>Inner class, a number of units and a modifier for their type</summary>
  public class NumberModifier {
    public int Number { get; set; }
    public int Modifier { get; set; }

    /// <summary>Constructor</summary>
    public NumberModifier() {
      Number = 0;
      Modifier = 0;
    }  // end of constructor

    /// <summary>Constructor, another</summary>
    public NumberModifier(int aNumber, int aModifier) {
      Number = aNumber;
      Modifier = aModifier;
    }  // end of constructor

    /// <summary>ToString</summary>
    public override string ToString() {
      StringBuilder dbg = new StringBuilder();
      dbg.Append("Number=" + Number.ToString());
      dbg.Append(", Modifier=" + Modifier.ToString());
      return dbg.ToString();
    }  // end of ToString

    /// <summary>Factory to create a set of number+modifier</summary>
    public static List<NumberModifier> CreateNumberModifiers() {
      // Twenty-three entries, indexed 0 to 22 by CreateChargeEvents. Number never falls as the
      // index rises.
      return new List<NumberModifier>() {
        new NumberModifier(1, 0),
        new NumberModifier(1, 1),
        new NumberModifier(2, 0),

        new NumberModifier(2, 1),
        new NumberModifier(2, 2),
        new NumberModifier(3, 0),

        new NumberModifier(3, 1),
        new NumberModifier(3, 2),
        new NumberModifier(4, 1),

        new NumberModifier(4, 4),
        new NumberModifier(4, 3),
        new NumberModifier(5, 2),

        new NumberModifier(5, 3),
        new NumberModifier(5, 4),
        new NumberModifier(6, 2),

        new NumberModifier(6, 3),
        new NumberModifier(6, 4),
        new NumberModifier(6, 5),

        new NumberModifier(7, 5),
        new NumberModifier(7, 6),
        new NumberModifier(7, 7),
        new NumberModifier(7, 8),
        new NumberModifier(8, 8)
      };
    }  // end of CreateNumberModifiers

  }  // end of class NumberModifier

  /// <summary>Inner class, a unit type and its level</summary>
  public class UnitTypeLevel {
    public SpyItem.UnitType UType { get; set; }
    public int Level { get; set; }

    /// <summary>Constructor</summary>
    public UnitTypeLevel() {
      UType = SpyItem.UnitType.LHT_INF;
      Level = 0;
    }  // end of constructor

    /// <summary>Constructor, another</summary>
    public UnitTypeLevel(SpyItem.UnitType aUType, int aLevel) {
      UType = aUType;
      Level = aLevel;
    }  // end of constructor

    /// <summary>ToString</summary>
    public override string ToString() {
      StringBuilder dbg = new StringBuilder();
      dbg.Append("UType=" + UType.ToString());
      dbg.Append(", Level=" + Level.ToString());
      return dbg.ToString();
    }  // end of ToString

    /// <summary>Factory to create the set of unit type levels</summary>
    public static List<UnitTypeLevel> CreateUnitTypeLevels() {
      // Twenty-nine entries ordered by level 1, 2, 3, so a higher index never gives a lower level.
      return new List<UnitTypeLevel>() {
        new UnitTypeLevel(SpyItem.UnitType.LHT_INF, 1),
        new UnitTypeLevel(SpyItem.UnitType.LHT_CAV, 1),
        new UnitTypeLevel(SpyItem.UnitType.LHT_BOW, 1),

        new UnitTypeLevel(SpyItem.UnitType.MED_INF, 1),
        new UnitTypeLevel(SpyItem.UnitType.MED_CAV, 1),
        new UnitTypeLevel(SpyItem.UnitType.MED_BOW, 1),

        new UnitTypeLevel(SpyItem.UnitType.HVY_INF, 1),
        new UnitTypeLevel(SpyItem.UnitType.HVY_CAV, 1),
        new UnitTypeLevel(SpyItem.UnitType.HVY_BOW, 1),

        new UnitTypeLevel(SpyItem.UnitType.LHT_INF, 2),
        new UnitTypeLevel(SpyItem.UnitType.LHT_CAV, 2),
        new UnitTypeLevel(SpyItem.UnitType.LHT_BOW, 2),

        new UnitTypeLevel(SpyItem.UnitType.MED_INF, 2),
        new UnitTypeLevel(SpyItem.UnitType.MED_CAV, 2),
        new UnitTypeLevel(SpyItem.UnitType.MED_BOW, 2),

        new UnitTypeLevel(SpyItem.UnitType.HVY_INF, 2),
        new UnitTypeLevel(SpyItem.UnitType.HVY_CAV, 2),
        new UnitTypeLevel(SpyItem.UnitType.HVY_BOW, 2),

        new UnitTypeLevel(SpyItem.UnitType.GRD_INF, 2),

        new UnitTypeLevel(SpyItem.UnitType.LHT_INF, 3),
        new UnitTypeLevel(SpyItem.UnitType.LHT_CAV, 3),
        new UnitTypeLevel(SpyItem.UnitType.LHT_BOW, 3),

        new UnitTypeLevel(SpyItem.UnitType.MED_INF, 3),
        new UnitTypeLevel(SpyItem.UnitType.MED_CAV, 3),
        new UnitTypeLevel(SpyItem.UnitType.MED_BOW, 3),

        new UnitTypeLevel(SpyItem.UnitType.HVY_INF, 3),
        new UnitTypeLevel(SpyItem.UnitType.HVY_CAV, 3),
        new UnitTypeLevel(SpyItem.UnitType.HVY_BOW, 3),

        new UnitTypeLevel(SpyItem.UnitType.GRD_INF, 3)
      };
    }  // end of CreateUnitTypeLevels

  }  // end of class UnitTypeLevel

  /// <summary>Constructor</summary>
  public EventList() {
    // XmlSerializer creates instances through this constructor.
    Reset();
  }  // end of constructor

  /// <summary>Constructor, another</summary>
  public EventList(List<EventItem> aTheList, int aCurIdx) {
    Set(aTheList, aCurIdx);
  }  // end of constructor()

  /// <summary>Constructor, another</summary>
  public EventList(EventList aItem) {
    Set(aItem);
  }  // end of constructor

  /// <summary>Properties</summary>
  public List<EventItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
  /// <summary>
  /// These are the members XmlSerializer writes and reads. Renaming them changes the XML element
  /// names.
  /// </summary>
  public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }

  /// <summary>Indexer</summary>
  [XmlIgnore]
  public EventItem this[int index] {
    /// <summary>Getter</summary>
    get {
      // Out-of-range reads return null rather than throwing.
      if (index < 0 || index >= mTheList.Count) {
        return null;
      }
      return mTheList[index];
    }
    /// <summary>Setter</summary>
    set {
      // Out-of-range writes are ignored silently.
      if (index < 0 || index >= mTheList.Count) {
        return;
      }
      mTheList[index]=value;
    }
  }  // end of indexer

  /// <summary>reset function</summary>
  public void Reset() {
    mTheList = new List<EventItem>();
    // A value of -1 means no current item, so GetCurrentItem returns null.
    mCurIdx = -1;
  }  // end of reset()

  public void Set(List<EventItem> aTheList, int aCurIdx) {
    // This is a new list holding the same item references, so items are shared with the source.
    mTheList = new List<EventItem>(aTheList);
    mCurIdx = aCurIdx;
  }  // end of Set()

  public void Set(EventList aFrom) {
    // The list itself is copied, but its items are shared with aFrom. A null aFrom throws.
    mTheList = new List<EventItem>(aFrom.mTheList);
    mCurIdx = aFrom.mCurIdx;
  }  // end of Set()

  /// <summary>Add an item to the end of the current list</summary>
  public void AddItem(EventItem item) {
    // A new EventItem built from the argument is stored, not the argument itself.
    EventItem my_item = new EventItem(item);
    mTheList.Add(my_item);
  }  // end of AddItem

  /// <summary>Returns the item count</summary>
  public int GetCount() { return mTheList.Count; }

  /// <summary>Returns the item at idx, null if out of range</summary>
  public EventItem GetItem(int idx) {
    if (idx < 0 || idx >= mTheList.Count) {
      return null;
    }
    return mTheList[idx];
  }  // end of GetItem()

  public bool RemoveAt(int aIdx) {
    if (aIdx < 0 || aIdx >= mTheList.Count) { return false; }
    mTheList.RemoveAt(aIdx);
    return true;
  }  // end of RemoveAt


  /// <summary>Generator for iterating through my state</summary>
  public IEnumerator GetEnumerator() {
    // This yields the live items. Changing the list during a foreach makes the List enumerator
    // throw.
    foreach (var my_curr in mTheList) {
      yield return my_curr;
    }
  }  // end of Get get Enumerator

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindEType(EventItem.EType aValue) {
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].ETypeValue != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindEType()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetEType(EventItem.EType aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.ETypeValue != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetEType()

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindESide(Utility.Side aValue) {
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].ESideValue != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindESide()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetESide(Utility.Side aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.ESideValue != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetESide()

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindCompleted(bool aValue) {
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].CompletedValue != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindCompleted()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetCompleted(bool aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.CompletedValue != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetCompleted()

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindTurn(int aValue) {
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].TurnValue != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindTurn()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetTurn(int aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.TurnValue != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetTurn()

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindStringArg1(string aValue) {
    // The string != is an ordinal, case-sensitive comparison, and a null aValue matches items
    // whose value is null.
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].StringArg1Value != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindStringArg1()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetStringArg1(string aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.StringArg1Value != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetStringArg1()

  /// <summary>Find a instance of this value, first instance returned, -1 on failure</summary>
  public int FindText(string aValue) {
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      if (mTheList[my_i].TextValue != aValue) { continue; }
      return my_i;
    }
    return -1;
  }  // end of FindText()

  /// <summary>Find a instance of this value, first instance returned, null on failure</summary>
  public EventItem GetText(string aValue) {
    foreach (var my_item in mTheList) {
      if (my_item.TextValue != aValue) { continue; }
      return my_item;
    }
    return null;
  }  // end of GetText()

  /// <summary>Get the EventItem at the current index, null if none or nothing</summary>
  public EventItem GetCurrentItem() {
    if (mCurIdx < 0 || mCurIdx >= mTheList.Count) {
      return null;
    }
    return mTheList[mCurIdx];
  }  // end of GetCurrentItem

  /// <summary>ToStringP</summary>
  public static string ToStringP(EventList aValue) {
    // Null-safe form of ToString.
    if (aValue == null) return "null"; return aValue.ToString();
  }

  /// <summary>ToString() this class</summary>
  public override string ToString() {
    return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count.ToString() + ")") +
        ", mCurIdx=" + mCurIdx.ToString();
  }  // end of ToString()

  /// <summary>Add event messages to the log</summary>
  public void Logit(LogLevel aLevel, string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth) {
    string my_msg = this.LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
    logger.Log(aLevel, my_msg);
  }  // end of LogIt


  public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader,
      IdLibrary.LogDocDepth aDepth) {
    // Nothing is built when aLevel is below the logger threshold.
    if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) { return ""; }

    StringBuilder sb = new StringBuilder();
    // ONELINE gives only the header and count and skips the items.
    if (aDepth == IdLibrary.LogDocDepth.ONELINE) {
      sb.Append(aIndent + aHeader + " EventList. CurIdx=" + mCurIdx.ToString() + ", " +
          "item count=" + mTheList.Count.ToString() + ":");
      return sb.ToString();
    }

    sb.AppendLine();
    sb.AppendLine(aIndent + aHeader + " EventList. CurIdx=" + mCurIdx.ToString() + ", " +
        "item count=" + mTheList.Count.ToString() + " (" + aDepth.ToString() + "):");
    for (int my_i = 0; my_i < mTheList.Count; my_i++) {
      sb.AppendLine(mTheList[my_i].LogitDetailToString(aLevel, aIndent + "    ", "[" + my_i.ToString() + "]:",
          aDepth));
    }

    sb.Append(aIndent + "    End of EventList"); return sb.ToString();
  }  // end of LogitDetailToString

  /// <summary>Convert to xml string</summary>
  public string ToXML() {
    try {
      // XmlSerializer needs the parameterless constructor and the public read-write TheListValue
      // and CurIdxValue properties to round-trip the state.
      XmlSerializer serializer = new XmlSerializer(typeof(EventList));
      using (var my_utf8_sw = new IdLibrary.Utf8StringWriter()) {
        serializer.Serialize(my_utf8_sw, this);
        return my_utf8_sw.ToString(); }
    } catch (Exception ouch) {
      logger.Error("ToXML: Exception '" + ouch + "'");
      // The error is logged, then rethrown wrapped, so callers see an outer exception named ToXML.
      throw new Exception("ToXML", ouch);
    }
  }  // end of ToXML

  /// <summary>Read values from xml file, handle exceptions</summary>
  public EventList FromXML(string xml) {
    EventList my_vals = null;
    // Null or empty text returns null without an exception. This instance is never changed; the
    // caller gets a new object.
    if (xml != null && xml.Length > 0) {
      try {
        XmlSerializer serializer = new XmlSerializer(typeof(EventList));
        using (var my_reader = new StringReader(xml)) {
          my_vals = (EventList)serializer.Deserialize(my_reader); }
      } catch (Exception ouch) {
        logger.Error("FromXML: Got exception '" + ouch + "'");
        throw new Exception("FromXML", ouch);
      }
    }
    return my_vals;
  }  // end of FromXML

  /// <summary>Write an xml to file, handle exceptions</summary>
  public bool WriteFile(string fileName) {
    try {
      // An existing file of that name is overwritten.
      StreamWriter my_file = new StreamWriter(fileName);
      my_file.Write(ToXML());
      my_file.Close();
    } catch (Exception ouch) {
      // Failures are logged at Info and reported only through the false return.
      logger.Info("WriteFile: Got exception '" + ouch + "'");
      return false;
    }
    return true;
  }  // end of WriteFile()

  /// <summary>Read the event list from an xml file, handle exceptions</summary>
  public bool ReadFile(string fileName) {
    try {
      StreamReader my_file = new StreamReader(fileName);
      string my_xml = my_file.ReadToEnd();
      my_file.Close();

      EventList my_evl = FromXML(my_xml);
      // FromXML returns null for an empty file, and Set then throws before changing anything. The
      // catch below returns false with the list untouched.
      Set(my_evl);
    } catch (Exception ouch) {
      logger.Info("ReadFile: Got exception '" + ouch + "'");
      return false;
    }
    return true;
  }  // end of ReadFile()

  /// <summary>Create all of the wave events for Charge:</summary>
  public static EventList CreateChargeEvents(int aStartingLineCol, out int endTurn) {
    EventList my_evl = new EventList();

    int my_idx;
    // The step is added before use, so the first wave arrives on turn 2 or 3. Fourteen waves end
    // between turn 28 and 42.
    int my_cur_turn = 0;
    List<NumberModifier> nmlist = NumberModifier.CreateNumberModifiers();
    List<UnitTypeLevel> utypeLevels = UnitTypeLevel.CreateUnitTypeLevels();

    // Add buildup waves
    int my_last_idx = 13;
    for (my_idx = 0; my_idx <= my_last_idx; my_idx++) {
      // Next(100) returns 0 to 99, so a step of 3 turns comes up for 29 of 100 values, otherwise
      // 2.
      int my_add = Utility.rnd.Next(100) > 70 ? 3 : 2;
      int my_extra_blur = (my_add == 3 ? 1 : 0);
      if (my_idx == 0 || my_idx == 3) {
        my_extra_blur += 9;
      }

      my_cur_turn += my_add;
      // Example: wave 5 with a step of 3 gives blur 1; with a random 2 the index is 5+1+2 = 8,
      // which is nmlist[8] = (4,1). Waves 0 and 3 land 9 entries further on, e.g. 9 to 13.
      int my_raw_idx = my_idx + my_extra_blur + Utility.rnd.Next(4);
      // The last two waves are pushed further up the table. Wave 13 gives an index of 20 to 24,
      // clamped to 22, which is (8,8).
      if (my_idx == (my_last_idx - 1)) {
        my_raw_idx += 4;
      } else if (my_idx == my_last_idx) {
        my_raw_idx += 7;
      }
      // The index is clamped to the 23 entries of nmlist, 0 to 22.
      int my_nidx = Utility.Clamp<int>(my_raw_idx, 0, nmlist.Count - 1);

      NumberModifier my_nm = nmlist[my_nidx];

      // Generate events for the wave arrival
      AddWave(my_evl, utypeLevels, my_idx, my_nm, my_cur_turn, my_last_idx, Utility.Side.GREEN);
    }

    // Insert a morale change
    AddMoraleEvent(my_evl, Utility.Side.GREEN, my_cur_turn + 5, "lethargic",
        "The Orcs are considering easier prey.");
    // Both follow the last green wave: e.g. last wave on turn 30 gives lethargic on 35 and endTurn
    // 38.
    endTurn = my_cur_turn + 8;

    AddMoraleEvent(my_evl, Utility.Side.WHITE, 3, "grim", null);
    AddMoraleEvent(my_evl, Utility.Side.WHITE, 9, "resolute", null);
    // WHITE waves are one event each, with modifiers 3 to 5, 7 to 9 and 10 to 12. A maxWave of -1
    // never equals a wave number, though GetWaveMessage returns the generic text for non-GREEN
    // sides anyway.
    AddWave(my_evl, utypeLevels, 4, new NumberModifier(1, 3 + Utility.rnd.Next(3)), 4, -1,
        Utility.Side.WHITE);
    AddWave(my_evl, utypeLevels, 7, new NumberModifier(1, 7 + Utility.rnd.Next(3)), 7, -1,
        Utility.Side.WHITE);
    AddWave(my_evl, utypeLevels, 9, new NumberModifier(1, 10 + Utility.rnd.Next(3)), 9, -1,
        Utility.Side.WHITE);

    // Add the barrier movement events (always)
    int my_col = aStartingLineCol;
    for (my_idx = 0; my_idx < 5; my_idx++) {
      // The line moves on turns 3, 6, 9, 12 and 15, from aStartingLineCol to aStartingLineCol+5,
      // one column per event.
      AddLineMoveEvent(my_evl, Utility.Side.GREEN, 3 + my_idx * 3, my_col, my_col + 1);
      my_col++;
    }
    return my_evl;
  }  // end of CreateChargeEvents

  /// <summary>Add a barrier movement event</summary>
  private static void AddLineMoveEvent(EventList evl, Utility.Side aSide, int aTurn,
      int aFromCol, int aToCol) {
    // Generate events for the line movement
    EventItem my_ei = new EventItem(EventItem.EType.MOVE_LINE, aSide, false,
        aTurn, aFromCol.ToString(), null, aToCol, null,
        aSide.ToString() + " barrier column changes to " + aToCol.ToString(), "");
    evl.AddItem(my_ei);
  }  // end AddLineMoveEvent()

  /// <summary>Add a morale change event</summary>
  private static void AddMoraleEvent(EventList evl, Utility.Side aSide, int aTurn,
      string aKey, string aMsg) {
    string my_msg = aMsg == null ? (aSide.ToString() + " morale changes to " + aKey) : aMsg;
    EventItem my_ei = new EventItem(EventItem.EType.CHANGE_MORALE, aSide, false,
        aTurn, aKey, null, 0, null, my_msg, "");
    evl.AddItem(my_ei);
  }  // end of AddMoraleEvent()

  /// <summary>Add the spy events of one wave to EventList</summary>
  private static void AddWave(EventList evl, List<UnitTypeLevel> utypeLevels,
                int wave, NumberModifier aNumMod,
                int aTurn, int maxWave, Utility.Side aSide) {

      // First event always gets message, subsequent events are empty msgs
      string my_msg = GetWaveMessage(aSide, wave, maxWave);
      SpyItem.IdentificationLevel my_ident = SpyItem.IdentificationLevel.FULLY;
    logger.Info("AddWave:1: aTurn=" + aTurn.ToString() + ", msg='" +
        my_msg + "', maxWave=" + maxWave.ToString() +
        ", aSide=" + aSide.ToString() + ", aNumMod=" + (aNumMod == null ? "" : aNumMod.ToString()));

      // Add copies of the unit defined by the randomizers
      for (int my_c = 0; my_c < aNumMod.Number; my_c++) {
      // Get a randomized unittype and level
      int my_idx = wave + aNumMod.Modifier + Utility.rnd.Next(2) - 1;
      // The index is wave + Modifier - 1 or wave + Modifier, clamped to the 29 entries, 0 to 28.
      // Example: wave 5 with (4,1) gives 5 or 6.
      my_idx = Utility.Clamp<int>(my_idx, 0, utypeLevels.Count - 1);
      UnitTypeLevel my_utl = utypeLevels[my_idx];
      logger.Info("AddWave:2: ulIdx=" + my_idx.ToString() + ", utypeLvl=" + (my_utl == null ? "" : my_utl.ToString()) + "\r\n");

      // Only the first event per wave has the msg attached (others are empty)
      if (my_c != 0) { my_msg = ""; }

      // Each event gets its own id-based name, and GetNextId advances the shared counter.
      string my_name = "rein_" + Utility.Work.GetNextId().ToString();
      AddSpyEvent(null, evl, aTurn, my_name, my_name, aSide, my_utl.Level, my_utl.UType,
          SpyItem.MissionType.NONE, my_ident, my_msg, "");
    }  // end of copies loop

  }  // end of AddWave()

  /// <summary>Get the message for this wave type</summary>
  private static string GetWaveMessage(Utility.Side aSide, int wave, int maxWave) {
    // Don't send wave numbers for the enemy
    if (aSide != Utility.Side.GREEN) { return "Reinforcements have arrived."; }
    // Waves are numbered from 0 internally but shown from 1.
    if (wave != maxWave) { return "Wave " + (wave + 1).ToString() + " arrived!"; }
    return "The Final Wave arrived!";
  }  // end of GetWaveMessage()

  /// <summary>Add a spy event to EventList</summary>
  public static void AddSpyEvent(Square aSq, EventList aEvents, int startTurn, string aSpyName, string aSpyPublicName,
      Utility.Side aSide, int aExpLevel, SpyItem.UnitType aUnType, SpyItem.MissionType aSpecialty,
      SpyItem.IdentificationLevel aIdent, string aDesc, string aParentEvent) {
    SpyItem my_spy = GameBoard.CreateImageLessSpy(aSpyName, aSpyPublicName, aSide, aSpecialty, aExpLevel,
        aUnType, aIdent, new Point( 0, 0));
    // The handler picks the square itself when the event fires and reads neither StringArg1 nor
    // IntArg2. The spy is built with position (0, 0).
    EventItem ei = new EventItem(EventItem.EType.ADDSPY, aSide /* event side */, false /* completed flag */,
        startTurn /* TurnValue */,
        "aLocName",  /* StringArg1Value (location who name) */
        "",    /* StringArg2Value */
        startTurn /* IntArg2Value (turn number */, my_spy /* SpyValue */,
        aDesc /* Text */, aParentEvent /* parentEvent */);
    aEvents.AddItem(ei);
  }  // end of AddSpyEvent()

  /// <summary>Run the uncompleted events of the current turn for the current side</summary>
  public void CheckEvents(RectCanvas aCanvas, List<ResultLine> aMessages, Window aWindow, Utility.Side curSide) {
    // The count is read once, so events added while handlers run are not visited until a later
    // call. An event is skipped when its Completed flag is set, so calling this again in the same
    // turn does not repeat it.
    int my_i; int my_ct = mTheList.Count;
    for (my_i = 0; my_i < my_ct; my_i++) {
      EventItem ei = mTheList[my_i];
      if (ei.CompletedValue) { continue; }
      // The turn must match exactly. An event whose turn has already passed without a call for its
      // side never runs.
      if (Utility.Work.mTurn != ei.TurnValue) { continue; }
      // Events are on one or both sides, but do not get executed until the event "currSide" is active
      if (curSide != ei.ESideValue) { continue; }
      if (!ProcessGameEvent(ei, aCanvas, aWindow, aMessages, Utility.Work.mTurn)) { continue; }
      // An event is marked completed only when its handler returns true. Every handler shown
      // returns true, including on a bad column string or an unknown type.
      ei.CompletedValue = true;
    }
  }  // end of CheckEvents()

  private bool ProcessGameEvent(EventItem ei, RectCanvas aCanvas, Window aWindow, List<ResultLine> 
      aSummaryMsgs, int aCurTurn) {
    switch (ei.ETypeValue) {
      case EventItem.EType.ADDSPY: return HandleRandomSpyEvent(ei, aCanvas, aSummaryMsgs);
      case EventItem.EType.CHANGE_MORALE: return HandleChangeMoraleEvent(ei, aCanvas, aSummaryMsgs);
      case EventItem.EType.MOVE_LINE: return HandleMoveLineEvent(ei, aCanvas, aSummaryMsgs);
      default: ResultBox.ShowError("ProcessGameEvent: Type " + ei.ETypeValue.ToString() +
            " unrecognized");
        // Returning true marks an unknown event completed, so its error is shown once and not on
        // every later call in that turn.
        return true;
    }
  }  // end of ProcessGameEvent()


  /// <summary>Event:Spy: When triggered drop the player spy in the appropriate location</summary>
  private bool HandleRandomSpyEvent(EventItem ei, RectCanvas aCanvas, List<ResultLine>  aSummaryMsgs) {
    // Find the launch location
    PlayerItem my_orc_player = Utility.Work.mAlliances.GetPlayerFromSide(ei.SpyValue.SideValue);
    // The column next to the capital must hold at least one valid square. With none, indexing the
    // empty list throws.
    int my_count;

    // Get all valid locations on the column next to the capital
    var my_sq_list = Utility.Work.Board.GetAllValidSquaresAtColumn(my_orc_player.CapitalCol + 1);

    // Select a random row
    Square my_sq = my_sq_list[Utility.rnd.Next(my_sq_list.Count)];

    // Add copies of the event spy to the square
    SpyItem my_si = ei.SpyValue;
    // Each event places three fresh copies with new ids, not the stored spy. A wave of Number n
    // therefore puts 3n units on one random square of that column.
    for (my_count = 0; my_count < 3; my_count++) {
      string my_name = "rein_" + Utility.Work.GetNextId().ToString(); string my_public = my_name;
      SpyItem my_spy = GameBoard.CreateImageLessSpy(my_name, my_public, my_si.SideValue,
          my_si.Specialty, my_si.ExpLevel, my_si.UnType, my_si.IdentLevel, new Point(0, 0));
      my_sq.Spies.TheListValue.Add(my_spy); }  // end of count loop

    // Add a message to the moves list
    aSummaryMsgs.Add(new ResultLine(ei.TextValue, ResultBox.CenterState.OFF));
    return true;
  }  // end of HandleRandomSpyEvent()


  /// <summary>Event:ChangeMorale: When triggered replace the player's morale</summary>
  private bool HandleChangeMoraleEvent(EventItem ei, RectCanvas aCanvas, List<ResultLine> aSummaryMsgs) {
    PlayerItem my_player = Utility.Work.mAlliances.GetPlayerFromSide(ei.ESideValue);
    // The key is replaced outright. With two events on one turn, the later one in the list wins.
    my_player.MoraleKey = ei.StringArg1Value;

    // Add a message to the moves list
    aSummaryMsgs.Add(new ResultLine(ei.TextValue, ResultBox.CenterState.OFF));
    return true;
  }  // end of HandleChangeMoraleEvent()

  /// <summary>Event:Movement: When triggered reset the source and destination column ownerships</summary>
  private bool HandleMoveLineEvent(EventItem ei, RectCanvas aCanvas, List<ResultLine> aSummaryMsgs) {
    int my_from;
    if (!Int32.TryParse(ei.StringArg1Value, out my_from)) {
      logger.Error("HandleMoveLineEvent: Can't convert '" + ei.StringArg1Value + "'");
      // Returning true marks the event completed, so an unparseable column is logged once and
      // never retried.
      return true;
    }

    int my_to = ei.IntArg2Value;
    // The from column is cleared before the to column is set. If both are equal, the column ends
    // up GREEN. The to column always goes to GREEN, whatever the event side.
    Utility.Work.Board.SideOnlyColumn(Utility.Side.UNKNOWN, my_from);
    Utility.Work.Board.SideOnlyColumn(Utility.Side.GREEN, my_to);

    // Add a message to the moves list
    aSummaryMsgs.Add(new ResultLine(ei.TextValue, ResultBox.CenterState.OFF));
    return true;
  }  // end of HandleMoveLineEvent()


}  // end of class EventList
}  // end of namespace OrcConquestLib
