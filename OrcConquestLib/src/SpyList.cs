/*
 * Keeps an ordered list of SpyItem units for one square, along with a current index. Most ways of
 * adding items (the constructors, Set and AddItem) store a new SpyItem built from each source
 * item, but TransferFrom moves the original objects. Callers look units up by index, id or name,
 * and can reorder them within the stack. Ally and enemy checks compare sides through the alliances
 * in Work.mAlliances. The whole list can be logged at several detail depths, or saved to and
 * loaded from an XML string or file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using static OrcConquestLib.Utility;
using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace OrcConquestLib {

	// SpyList has all the units which can be spied on in the square
	// If there're multiple armies and some of the units aren't visible, those can't be seen

	[Serializable]
	public class SpyList {
		private List<SpyItem>               mTheList;
		/// <summary>
		/// Set to -1 by Reset to mean no current item; GetCurrentItem returns null whenever this is
		/// outside the list's bounds.
		/// </summary>
		private int                         mCurIdx;

		public static string                CLASS_NAME = typeof(SpyList).ToString();

		private static NLog.Logger          logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Public read/write properties so XmlSerializer writes and restores both fields; unlike
		/// Set, this setter keeps the given list itself rather than copying its items.
		/// </summary>
		public List<SpyItem> TheListValue {
			get => mTheList;
			set => mTheList = value;
		}

		public int CurIdxValue {
			get => mCurIdx;
			set => mCurIdx = value;
		}

		/// <summary>
		/// Out-of-range reads return null and out-of-range writes are silently ignored instead of
		/// throwing.
		/// </summary>
		[XmlIgnore]
		public SpyItem this[int index] {

			// get public property
			get {
				if (0 > index || mTheList.Count <= index) {
					return null;
				} else {
					return mTheList[index];
				}
			}

			// set public property
			set {
				if (0 > index || mTheList.Count <= index) {
					return;
				} else {
					mTheList[index] = value;
				}
			}

		}

		// Explicit default constructor needed for xml serialization
		public SpyList() { Reset(); }

		/// <summary>
		/// aCurIdx is stored as given, without being checked against the list's length.
		/// </summary>
		public SpyList(List<SpyItem> aTheList, int aCurIdx) { Set(aTheList, aCurIdx); }

		// Copy Constructor
		public SpyList(SpyList aItem) { Set(aItem); }

		/// <summary>
		/// The current index starts at -1 here, because Reset runs before the items are added.
		/// </summary>
		public SpyList(List<SpyItem> members) {
			Reset();
			foreach (SpyItem spyItem in members) {
				mTheList.Add(new SpyItem(spyItem));
			}
		}

		public void Reset() {
			mTheList = new List<SpyItem>();
			mCurIdx = -1;
		}

		public void Set(List<SpyItem> aTheList, int aCurIdx) {
			mTheList = new List<SpyItem>();
			foreach (SpyItem spyItem in aTheList) {
				mTheList.Add(new SpyItem(spyItem));
			}

			mCurIdx = aCurIdx;
		}

		// Copy Constructor
		public void Set(SpyList aFrom) {
			mTheList = new List<SpyItem>();
			foreach (SpyItem spyItem in aFrom.mTheList) {
				mTheList.Add(new SpyItem(spyItem));
			}
			mCurIdx = aFrom.mCurIdx;
		}

		public void AddItem(SpyItem item) {
			// Copy Item
			SpyItem newItem = new SpyItem(item);
			mTheList.Add(newItem);
		}

		public int GetCount() { return mTheList.Count; }

		public SpyItem GetItem(int idx) {
			if (0 > idx || mTheList.Count <= idx) {
				return null;
			} else {
				return mTheList[idx];
			}
		}
		public bool RemoveAt(int aIdx) {
			if (0 > aIdx || mTheList.Count <= aIdx) {
				return false;
			} else {
				mTheList.RemoveAt(aIdx);
				return true;
			}
		}
		/// <summary>
		/// Lets callers use foreach over a SpyList; changing the list during that loop makes the
		/// underlying List enumerator throw.
		/// </summary>
		public IEnumerator GetEnumerator() {
			foreach (SpyItem item in mTheList) {
				yield return item;
			}
		}

		/// <summary>
		/// Returns the index of the first item with a matching id, or -1 if none match; GetId
		/// returns the item itself, or null.
		/// </summary>
		public int FindId(int aValue) {
			for (int i = 0; mTheList.Count > i; i++) {
				SpyItem item = mTheList[i];
				if (item.IdValue == aValue) {
					return i;
				}
			}
			return -1;
		}
		public SpyItem GetId(int aValue) {
			foreach (SpyItem item in mTheList) {
				if (item.IdValue == aValue) { return item; }
			}
			return null;
		}

		public int FindName(string aValue) {
			for (int i = 0; mTheList.Count > i; i++) {
				SpyItem item = mTheList[i];
				if (item.NameValue == aValue) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// List.Remove drops only the first entry that Equals matches, and does nothing if no entry
		/// matches.
		/// </summary>
		public void Remove(SpyItem aSelectedUnit) {
			mTheList.Remove(aSelectedUnit);
		}

		public SpyItem GetName(string aValue) {
			foreach (SpyItem item in mTheList) {
				if (item.NameValue == aValue) { return item; }
			}
			return null;
		}

		public SpyItem GetCurrentItem() {
			if (0 <= mCurIdx && mTheList.Count > mCurIdx) {
				return mTheList[mCurIdx];
			} else {
				return null;
			}
		}
		// Short form of ToString, which checks for null
		public static string ToStringP(SpyList aValue) {
			if (null == aValue) { return "null"; }
			return aValue.ToString();
		}

		public override string ToString() {
			return "mTheList= " + ((null == mTheList) ? "null" : "(Cnt=" + mTheList.Count.ToString() + ")") +
					", mCurIdx=" + mCurIdx.ToString()
					;
		}

		public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth) {
			string work = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
			logger.Log(aLevel, work);
		}

		public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth) {

			// Returns early so the string is never built when the logger would drop the message
			// anyway.
			if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) return "";

			StringBuilder log = new StringBuilder();

			if (aDepth == LogDocDepth.HEADER) {
				log.Append($"{aIndent+aHeader} SpyList. CurIdx={mCurIdx}, item count={mTheList.Count}:");
				return log.ToString();
			} else {

				// First stage: Get count:
				log.AppendLine();

				log.AppendLine($"{aIndent+aHeader} SpyList. CurIdx={mCurIdx}, item count={mTheList.Count} ({aDepth}):");

				for (int i = 0; i < mTheList.Count; i++) {
					string work;

					// Each item is logged one depth shallower than the list, except under
					// ALL_ONELINERS. For example, BRIEF_ONELINERS with two items gives a header
					// line, then "[0]:" and "[1]:" lines at SEMI_ONELINERS depth, indented four
					// more spaces.
					switch (aDepth) {
						case LogDocDepth.ALL_ONELINERS:
							work = mTheList[i].LogitDetailToString(aLevel, aIndent+"    ", "[" + i.ToString() + "]:", aDepth);
							break;
						case LogDocDepth.BRIEF_ONELINERS:
							// tempDepth is scoped to the whole switch block, which is why the
							// SEMI_ONELINERS case can assign it without declaring it again.
							var tempDepth = LogDocDepth.SEMI_ONELINERS;
							work = mTheList[i].LogitDetailToString(aLevel, aIndent+"    ", "[" + i.ToString() + "]:", tempDepth);
							break;
						case LogDocDepth.SEMI_ONELINERS:
							tempDepth = LogDocDepth.HEADER;
							work = mTheList[i].LogitDetailToString(aLevel, aIndent+"    ", "[" + i.ToString() + "]:", tempDepth);
							break;
						default:
							work = "unknown";
							break;
					}
					log.AppendLine(work);

				}
				log.Append(aIndent + "    End of SpyList");
				return log.ToString();
			}
		}

		// Serialization section -- serialize, deserialize to a file

		public string ToXML() {
			try {
				XmlSerializer serializer = new XmlSerializer(typeof(SpyList));
				using (StringWriter stringWriter = new Utf8StringWriter()) {
					serializer.Serialize(stringWriter, this);
					return stringWriter.ToString();
				}
			} catch (Exception e) {
				logger.Error("ToXML: Exception '" + e + "'");
				throw new Exception("ToXML", e);
			}
		}

		/// <summary>
		/// Does not change this instance; it returns a new SpyList, or null for a null or empty
		/// string. Parse errors are logged and rethrown wrapped in an Exception.
		/// </summary>
		public SpyList FromXML(string xml) {
			SpyList obj = null;

			if (null != xml && 0 < xml.Length) {
				try {
					XmlSerializer serializer = new XmlSerializer(typeof(SpyList));
					StringReader stringReader = new StringReader(xml);
					obj = (SpyList)serializer.Deserialize(stringReader);
				} catch (Exception e) {
					logger.Error("FromXML: Got exception '" + e + "'");
					throw new Exception("FromXML", e);
				}
			}
			// obj will already be null if xml is null or length <= 0
			return obj;
		}

		/// <summary>
		/// StreamWriter(string) overwrites any existing file; any failure is logged at Info level
		/// and reported as false.
		/// </summary>
		public bool WriteFile(string fileName) {
			try {
				// Create a new file 
				StreamWriter streamWriter = new StreamWriter(fileName);
				streamWriter.Write(ToXML());
				streamWriter.Close();
			} catch (Exception e) {
				logger.Info("WriteFile: Got exception '" + e + "'");
				return false;
			}
			return true;
		}

		public bool ReadFile(string fileName) {
			SpyList obj;

			try {
				StreamReader streamReader = new StreamReader(fileName);
				string xml = streamReader.ReadToEnd();
				streamReader.Close();

				// For an empty file FromXML returns null, so Set throws and ReadFile returns
				// false.
				obj = FromXML(xml);
				Set(obj);
			} catch (Exception e) {
				logger.Info("ReadFile: Got exception '" + e + "'");
				return false;
			}
			return true;
		}

		// Move units from spies to this list, which are in attackers and not empty
		public void TransferFrom(SpyList spies, List<SpyItem> attackers, bool aClearFirst = false) {
			if (aClearFirst) {
				mTheList.Clear();
			}
			// Go in reverse order so that removing units doesn't mess with the sequence
			for (int i = spies.TheListValue.Count - 1; i >= 0; i--) {
				SpyItem spyItem = spies.TheListValue[i];

				if (attackers.Find(x => x.IdValue == spyItem.IdValue) is SpyItem foundItemInAttackers &&
					0 < foundItemInAttackers.GetEffectiveHp()) {
					mTheList.Add(spyItem);
					spies.TheListValue.RemoveAt(i);
				}
			}
		}

		public void MovePositionInStack(int aNewIndex, SpyItem aUnit) {

			// A unit that is not found (-1) or is already at index 0 is left alone. After Remove,
			// Insert uses the shortened list, so moving C in [A,B,C] to index 0 gives [C,A,B].
			int origPosition = mTheList.FindIndex(x => x == aUnit);
			if (1 > origPosition) { return; }
			if (aNewIndex >= mTheList.Count) { return; }

			mTheList.Remove(aUnit);
			mTheList.Insert(aNewIndex, aUnit);
		}

		/// <summary>
		/// Returns true when aSide has no alliance, or when any unit's side has no alliance or
		/// belongs to a different alliance number. With an empty list and a known alliance, it
		/// returns false.
		/// </summary>
		public bool ContainsEnemyOf(Side aSide) {
			// Find the source alliance
			Alliance spyAlliance = Work.mAlliances.GetAllianceFromSide(aSide);

			if (null == spyAlliance) {
				// first spy, just return true
				return true;
			}
			foreach (SpyItem si in mTheList) {
				// find this alliance
				Alliance si2Alliance = Work.mAlliances.GetAllianceFromSide(si.SideValue);
				if (null == si2Alliance ||
					spyAlliance.AllNum != si2Alliance.AllNum) {
					// Found enemy unit(s)
					return true;
				}
			}

			// Reached the end, no enemy units
			return false;
		}

		/// <summary>
		/// Counts only units in the same alliance on a different side, so aSide's own units never
		/// count. The first unit with no alliance ends the search with false, even if allies come
		/// later.
		/// </summary>
		public bool ContainsAllyOf(Side aSide) {
			// Find the source alliance
			Alliance spyAlliance = Work.mAlliances.GetAllianceFromSide(aSide);

			if (null == spyAlliance) {
				// first spy, return false
				return false;
			}
			foreach (SpyItem si in mTheList) {
				// find this alliance
				Alliance si2Alliance = Work.mAlliances.GetAllianceFromSide(si.SideValue);
				if (null == si2Alliance) {
					// should never happen -- _all_ sides should have a valid alliance
					return false;
				}
				// Caution: Can't spy on myself (same alliance and same side, which is ">1")
				if (spyAlliance.AllNum == si2Alliance.AllNum &&
					aSide != si.SideValue) {
					// Found ally unit(s)
					return true;
				}
			}

			// Reached the end, no ally units
			return false;
		}

		public SpyItem GetSpyByName(string aName) {
			// Returns the first unit whose name matches, or null, just as GetName does.
			return mTheList.Find(x => x.NameValue == aName);
		}

		public bool ContainsUnitId(int idValue) {
			return null != mTheList.Find(x => x.IdValue == idValue);
		}

		internal OrcanomicUnitItem GetFirstOrcaUnit() {
			// Only the first ORCANOMIC unit is examined; if that object is not an
			// OrcanomicUnitItem, the result is null.
			if (mTheList.Find(x => x.UnType == SpyItem.UnitType.ORCANOMIC) is OrcanomicUnitItem ou) {
				return ou;
			} else {
				return null;
			}
		}

		public SpyItem GetSelectedUnit() {
			// Returns the first unit whose IsSelected is true, or null if none are selected.
			return mTheList.Find(x => x.IsSelected());
		}
	}
}
