/*
 * Keeps the ordered players of a game together with a current-player index and a header string.
 * Items are stored as new PlayerItem objects built from the ones passed in, rather than the
 * caller's own objects. Lookups find players by position, by side or by AI type, and capital
 * lookups resolve coordinates against the shared board in Utility.Work.Board. The whole list can
 * be turned into XML text or a file and read back. ReadFile chains file text through FromXML into
 * Set, so a successful read replaces this instance's list, index and header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NLog;
using WpfGameLib;
using Utility = OrcConquestLib.Utility;

namespace OrcConquestLib
{
    // ----------------------------------------------------------
    [Serializable]
    public class PlayerList
    {
        /// <summary>
        /// Full type name of this class, available as a static string.
        /// </summary>
        public static string CLASS_NAME = typeof(PlayerList).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// List order defines every index used here: by mCurIdx, the indexer, GetItem, RemoveAt and
        /// FindSide.
        /// </summary>
        private List<PlayerItem> mTheList;
        /// <summary>
        /// A value of -1, or any value outside the list, means no current player: GetCurrentItem
        /// then returns null and GetCurrentSide returns UNKNOWN.
        /// </summary>
        private int mCurIdx;
        private string mHeader;

        // ==================== Properties:
        public List<PlayerItem> TheListValue { get => mTheList; set => mTheList = value; }
        /// <summary>
        /// The setter takes any value without a range check; bad values only surface as null or
        /// UNKNOWN from the current-player getters.
        /// </summary>
        public int CurIdxValue { get => mCurIdx; set => mCurIdx = value; }
        public string HeaderValue { get => mHeader; set => mHeader = value; }
        /// <summary>
        /// Out-of-range reads return null and out-of-range writes are ignored without error, so a
        /// null result doesn't tell a missing slot from a stored null.
        /// </summary>
        [XmlIgnore]
        public PlayerItem this[int index]
        {
            get
            {
                if (index < 0 || index >=  mTheList.Count)
                {
                    return null;
                }
                else
                {
                    return mTheList[index];
                }
            }
            set
            {
                if (index < 0 || index >= mTheList.Count)
                {
                    return;
                }
                else
                {
                    mTheList[index] = value;
                }
            }
        }
        // ==================== Methods:
        public PlayerList()
        {
            // Starts empty, with no current player and header "unused".
            Reset();
        }
        public PlayerList(List<PlayerItem> aTheList, int aCurIdx, string aHeader)
        {
            Set(aTheList, aCurIdx, aHeader);
        }
        public PlayerList(PlayerList aItem)
        {
            Set(aItem);
        }
        public void Reset()
        {
            mTheList = new List<PlayerItem>();
            mCurIdx = -1;
            mHeader = "unused";
        }
        public void Set(List<PlayerItem> aTheList, int aCurIdx, string aHeader)
        {
            // A fresh list is built, so later adds or removes on the caller's list don't change
            // this one; each element goes through PlayerItem's constructor.
            mTheList = new List<PlayerItem>();
            foreach (PlayerItem xit in aTheList)
            {
                mTheList.Add(new PlayerItem (xit));
            }
            // The index is stored as given and is not checked against the new count.
            mCurIdx = aCurIdx;
            mHeader = aHeader;
        }
        public void Set(PlayerList aFrom)
        {
            mTheList = new List<PlayerItem>();
            // A null aFrom throws NullReferenceException here; ReadFile relies on this to report a
            // failed or empty read as false.
            foreach (PlayerItem xit in aFrom.mTheList)
            {
                mTheList.Add(new PlayerItem (xit));
            }
            mCurIdx = aFrom.mCurIdx;
            mHeader = aFrom.mHeader;
        }
        public void AddItem(PlayerItem item)
        {
            // A new PlayerItem built from item is stored, not item itself.
            PlayerItem xic = new PlayerItem(item);
            mTheList.Add(xic);
        }
        public int GetCount()
        {
            return mTheList.Count;
        }
        public PlayerItem GetItem(int idx)
        {
            if (idx < 0 || idx >= mTheList.Count)
            {
                return null;
            }
            return mTheList[idx];
        }
        public bool RemoveAt(int aIdx)
        {
            if (aIdx < 0 || aIdx >= mTheList.Count)
            {
                return false;
            }
            // mCurIdx is not adjusted: with mCurIdx 2, removing index 0 makes it refer to the item
            // that was at index 3.
            mTheList.RemoveAt(aIdx);
            return true;
        }
        /// <summary>
        /// Lets foreach run over a PlayerList directly; yields the stored items themselves, in list
        /// order.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            foreach (PlayerItem xit in mTheList)
            {
                yield return xit;
            }
        }
        public int FindSide(Utility.Side aValue)
        {
            // Returns the first matching index, so with duplicate sides later entries are never
            // found; -1 when none match.
            for (int ii = 0; ii < mTheList.Count; ii++)
            {
                if (mTheList[ii].SideValue == aValue)
                {
                    return ii;
                }
            }
            return -1;
        }
        public PlayerItem GetSide(Utility.Side aValue)
        {
            // Same first-match rule as FindSide, but returns the item or null.
            foreach (PlayerItem xpi in mTheList)
            {
                if (xpi.SideValue == aValue)
                {
                    return xpi;
                }
            }
            return null;
        }
        public PlayerItem GetCurrentItem()
        {
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
            {
                return null;
            }
            return mTheList[mCurIdx];
        }
        public static string ToStringP (PlayerList aValue)
        {
            // Null-tolerant wrapper for building log text from a possibly null list.
            if (aValue == null)
            {
                return "null";
            }
            return aValue.ToString();
        }
        public override string ToString()
        {
            // Reports only the item count, not the items.
            return "mTheList= " +
                (mTheList == null ? "null" : "(Cnt=" + mTheList.Count.ToString () + ")") +
                ", mCurIdx=" + mCurIdx.ToString () +
                ", mHeader='" + mHeader + "'";
        }
        /// <summary>
        /// Send to log file.
        /// </summary>
        public void Logit(LogLevel aLevel, string aIndent, string aHeader,
            IdLibrary.LogDocDepth aDepth)
        {
            string xstr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, xstr);
        }
        public string LogitDetailToString(LogLevel aLevel,
            string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth)
        {
            // When the level isn't enabled, returns an empty string and skips building the text.
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }
            StringBuilder xsb = new StringBuilder();
            // At DEEP this list yields only one summary line and none of its items.
            if (aDepth == IdLibrary.LogDocDepth.DEEP)
            {
                xsb.Append(
                    $"{aIndent}{aHeader} PlayerList. CurIdx={mCurIdx}, item count={mTheList.Count}:");
                return xsb.ToString();
            }
            xsb.AppendLine();
            xsb.AppendLine(
                $"{aIndent}{aHeader} PlayerList. CurIdx={mCurIdx}, item count={mTheList.Count} ({aDepth.ToString()}):");
            for (int ii = 0; ii < mTheList.Count; ii++)
            {
                string xsd;
                // Each depth hands a different depth to the items: SHALLOW stays SHALLOW, MEDIUM
                // becomes LIST and LIST becomes DEEP; any other value writes "unknown" for every
                // item.
                switch (aDepth)
                {
                    case IdLibrary.LogDocDepth.SHALLOW:
                        xsd = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", 
                                                               $"[{ii}]:", aDepth);
                        break;
                    case IdLibrary.LogDocDepth.MEDIUM:
                        xsd = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ",
                                                               $"[{ii}]:", IdLibrary.LogDocDepth.LIST);
                        break;
                    case IdLibrary.LogDocDepth.LIST:
                        xsd = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ",
                                                               $"[{ii}]:", IdLibrary.LogDocDepth.DEEP);
                        break;
                    default:
                        xsd = "unknown";
                        break;
                }
                xsb.AppendLine(xsd);
            }
            // The header is written after the items, before the closing line.
            xsb.AppendLine($"{aIndent}        mHeader='{mHeader}'");
            xsb.Append($"{aIndent}    End of PlayerList");
            return xsb.ToString();
        }
        public string ToXML()
        {
            try
            {
                XmlSerializer xser = new XmlSerializer(typeof(PlayerList));
                using (StringWriter sw = new IdLibrary.Utf8StringWriter())
                {
                    xser.Serialize(sw, this);
                    return sw.ToString();
                }
            }
            catch (Exception xe)
            {
                logger.Error($"ToXML: Exception '{xe}'");
                // Wrapped in a new exception whose message is "ToXML" and whose inner exception is
                // the original error.
                throw new Exception("ToXML", xe);
            }
        }
        /// <summary>
        /// Does not use this instance; it returns a new PlayerList, or null without throwing when
        /// xml is null or empty.
        /// </summary>
        public PlayerList FromXML(string xml)
        {
            PlayerList xresult = null;
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer xser = new XmlSerializer(typeof(PlayerList));
                    StringReader sread = new StringReader(xml);
                    xresult = (PlayerList)xser.Deserialize(sread);
                }
                catch (Exception xe)
                {
                    logger.Error($"FromXML: Got exception '{xe}'");
                    // Parse failures are wrapped the same way as in ToXML, with the original as
                    // the inner exception.
                    throw new Exception("FromXML", xe);
                }
            }
            return xresult;
        }
        // ==================================================
        public bool WriteFile(string fileName)
        {
            try
            {
                // Any failure, including one thrown by ToXML, is logged at Info level and reported
                // as false rather than thrown.
                StreamWriter sw = new StreamWriter(fileName);
                sw.Write(ToXML());
                sw.Close();
            }
            catch (Exception xe)
            {
                logger.Info($"WriteFile: Got exception '{xe}'");
                return false;
            }
            return true;
        }
        // ==================================================
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader sr = new StreamReader(fileName);
                string xstr = sr.ReadToEnd();
                sr.Close();
                // An empty file makes FromXML return null, so Set throws and ReadFile returns
                // false, leaving this instance unchanged.
                PlayerList xlo = FromXML(xstr);
                Set(xlo);
            }
            catch (Exception xe)
            {
                logger.Info($"ReadFile: Got exception '{xe}'");
                return false;
            }
            return true;
        }
        // ------------------------------------------
        public Utility.Side GetCurrentSide()
        {
            // Same range check as GetCurrentItem, so the call below never sees null.
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
            {
                return Utility.Side.UNKNOWN;
            }
            return GetCurrentItem().SideValue;
        }
        // ------------------------------------------
        public void SetCurrentSide(Utility.Side aSide)
        {
            // FindIndex gives -1 when no player has aSide, which clears the current player.
            int xiidx = mTheList.FindIndex((x) => x.SideValue == aSide);
            mCurIdx = xiidx;
        }

        // -----------------------------------------------------------
        public Utility.Side? GetHumanSide()
        {
            // Only the first HUMAN player counts; null means no player is HUMAN.
            var xpi = mTheList.Find(x => x.Ai == PlayerItem.AiType.HUMAN);
            return (xpi == null ? (Utility.Side?)null : xpi.SideValue);
        }
        // -----------------------------------------
        public PlayerItem GetHumanPlayer()
        {
            return mTheList.Find(x => x.Ai == PlayerItem.AiType.HUMAN);
        }
        // -----------------------------------------
        public List<Utility.Side> GetComputerSides()
        {
            var xlst = new List<Utility.Side>();
            foreach (PlayerItem xpi in mTheList)
            {
                // Every non-HUMAN entry is included, whatever its other AI type, in list order.
                if (xpi.Ai != PlayerItem.AiType.HUMAN)
                {
                    xlst.Add(xpi.SideValue);
                }
            }
            return xlst;
        }
        // -----------------------------------------
        internal List<Square> GetAllCapitals(out bool allSameOwner)
        {
            // Starts true, so an empty list, or one where no capital resolves to a square, returns
            // true with an empty result.
            allSameOwner = true;
            Utility.Side? lastOwner = null;
            List<Square> xres = new List<Square>();
            foreach (PlayerItem xpi in mTheList)
            {
                // Players whose capital coordinates give no square are skipped and don't affect
                // allSameOwner.
                Square xsq = Utility.Work.Board.GetSquare(xpi.CapitalRow, xpi.CapitalCol);
                if (xsq != null)
                {
                    xres.Add(xsq);
                    Utility.Side xcso = xsq.Owner;
                    // The first found owner is the baseline: owners A, A, B give false; A, A give
                    // true.
                    if (lastOwner == null)
                    {
                        lastOwner = xcso;
                    }
                    if (lastOwner != xcso)
                    {
                        allSameOwner = false;
                    }
                }
            }
            return xres;
        }
        // -----------------------------------------
        public void CreateGeneratedPlayer(Utility.Side aSide, TechnologyList tl, MapGeneratorData aData)
        {
            // The name comes from the global settings; AI type and starting level come from the
            // generator data for this side.
            string xsh = Utility.mAllSettings.GetPlayerName(aSide);
            PlayerItem.AiType xat = aData.GetSideAi(aSide);
            int xlvl = aData.GetStartingLevel(aSide);
            // The capital row and column start at -1; the other values are passed as written.
            PlayerItem xpi = new PlayerItem(aSide, xsh, -1, -1, xat, 200, 0, 100, 0, tl, "normal", xlvl);
            // Appended directly, without the copy step that AddItem uses.
            mTheList.Add(xpi);
        }
        public Square GetPlayerCapital(Utility.Side aSide)
        {
            PlayerItem xpi = GetSide(aSide);
            if (xpi == null)
            {
                return null;
            }
            Square xsq = Utility.Work.Board.GetSquare(xpi.CapitalRow, xpi.CapitalCol);
            if (xsq == null)
            {
                return null;
            }
            // Null from this method covers three cases: no player for the side, no square at the
            // capital coordinates, or a square that isn't a dwelling.
            if (!xsq.IsDwelling())
            {
                return null;
            }
            return xsq;
        }
    } // end class PlayerList
} // end namespace OrcConquestLib
