using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Security.Policy;
using HexPathLib;
using WpfGameLib;

using HexLib;

using NLog;
using static WpfGameLib.IdLibrary;

namespace OrcConquestLib
{
    /// <summary>
    /// Alliance array for serialization.
    /// </summary>
    [Serializable]
    public class AllianceList
    {
        public static String CLASS_NAME = typeof(AllianceList).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private List<Alliance> mAllList;
        // index to current item in other arrays.
        private int mCurIdx;

        public List<Alliance> AllList { get => mAllList; set => mAllList = value; }
        public int CurIdx { get => mCurIdx; set => mCurIdx = value; }

        public AllianceList()
        {
            Reset();
        }

        public AllianceList(AllianceList aList)
        {
            Set(aList);
        }

        /// <summary>
        /// Allocate arrays to empty and mCurIdx to no item.
        /// </summary>
        public void Reset()
        {
           // the list of alliances.
            mAllList = new List<Alliance>();
            // index to current item in other arrays.
            mCurIdx = -1;
        }

        /// <summary>
        /// To clone contents of another alliance object.
        /// </summary>
        /// <param name="from">Object to copy from.</param>
        public void Set(AllianceList from)
        {
            // Each alliance is copied through its copy constructor, so alliances are never shared
            // between the two lists. CurIdx is copied without checking it against the new count.
            mAllList = new List<Alliance>();
            for (int i = 0; i < from.mAllList.Count; i++)
            {
                mAllList.Add(new Alliance(from.mAllList[i]));
            }
            mCurIdx = from.mCurIdx;
        }

        /// <summary>
        /// Add item to array.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(Alliance item)
        {
            // Unlike Add, this does not check for a duplicate AllNum.
            mAllList.Add(item);
        }

        /// <summary>
        /// Get count of items in our list.
        /// </summary>
        /// <returns></returns>
        public int GetCount()
        {
            return mAllList.Count;
        }

        /// <summary>
        /// Get specified item index.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns>Item at idx or null if outside the array.</returns>
        public Alliance GetItem(int idx)
        {
            if (idx < 0 || idx >= mAllList.Count)
            {
                return null;
            }
            return mAllList[idx];
        }

        /// <summary>
        /// Remove the item at the specified index.
        /// </summary>
        /// <param name="idx">Valid value 0 to count-1.</param>
        /// <returns>False if specified idx is out of list range, true otherwise.</returns>
        public bool RemoveAt(int aIdx)
        {
            if(aIdx < 0 || aIdx >= mAllList.Count)
            {
                return false;
            }
            mAllList.RemoveAt(aIdx);
            return true;
        }

        /// <summary>
        /// Search for alliance number in list.
        /// </summary>
        /// <param name="aAlNum"></param>
        /// <returns>-1 for no match, nonnegative index number for match.</returns>
        public int FindAlNum(int aAlNum)
        {
            // Returns the first match, so if two alliances share an AllNum the later one is never
            // found here.
            for (int iap = 0; iap < mAllList.Count; iap++)
            {
                if (mAllList[iap].AllNum == aAlNum)
                {
                    return iap;
                }
            }
            return -1;
        }

        /// <summary>
        /// Display alliance item.
        /// </summary>
        /// <returns>String with representation of Alliance.</returns>
        public override string ToString()
        {
            String ostr = "AllianceList. CurIdx=" + mCurIdx.ToString() + ", item count="
               + mAllList.Count().ToString() + "\r\n";

            for (int i = 0; i < mAllList.Count(); i++)
            {
                ostr += "[" + i.ToString() + "]:" + mAllList[i].ToString() + "\r\n";
            }
            ostr += "End of AllianceList";

            return ostr;
        }

        /// <summary>
        /// Log the status of this instance.
        /// </summary>
        /// <param name="lvl">Log level for this output.</param>
        /// <param name="indent">Output line indent to use.</param>
        /// <param name="aHeader">Text to be printed before the formatted output.</param>
        public void Logit(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            String detail = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, detail);
        }

        /// <summary>
        /// Append the state for this instance to the string builder.
        /// </summary>
        /// <param name="lvl">Log level for this output.</param>
        /// <param name="indent">Output line indent to use.</param>
        /// <param name="aHeader">Text to be printed before the formatted output.</param>
        public String LogitDetailToString(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            if (!WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }
            StringBuilder oline = new StringBuilder();

            // VAR depth prints only the header line, with no alliances.
            if (aDepth == LogDocDepth.VAR)
            {
                oline.Append(aIndent + aHeader
                    + " AllianceList. CurIdx=" + mCurIdx.ToString() + ", item count="
                    + mAllList.Count.ToString() + ":");
                return oline.ToString();
            }
            oline.AppendLine();
            oline.AppendLine(aIndent + aHeader + " AllianceList. CurIdx=" + mCurIdx.ToString() + ", item count="
                + mAllList.Count.ToString() + " (" + aDepth.ToString() + "):");

            for (int i = 0; i < mAllList.Count; i++)
            {
                String aNextIndent = aIndent + "    ";

                String detail;
                // Each alliance is logged one step deeper than asked for. NO stays NO, SHORT
                // becomes LONG, and LONG becomes VAR, which is a single line per alliance. Any
                // other depth writes "unknown" for every entry.
                switch (aDepth)
                {
                    case LogDocDepth.NO:
                        detail = mAllList[i].LogitDetailToString(aLevel, aNextIndent, "[" + i.ToString() + "]:", aDepth);
                        break;
                    case LogDocDepth.SHORT:
                        detail = mAllList[i].LogitDetailToString(aLevel, aNextIndent, "[" + i.ToString() + "]:", LogDocDepth.LONG);
                        break;
                    case LogDocDepth.LONG:
                        detail = mAllList[i].LogitDetailToString(aLevel, aNextIndent, "[" + i.ToString() + "]:", LogDocDepth.VAR);
                        break;
                    default:
                        detail = "unknown";
                        break;
                }
                oline.AppendLine(detail);
            }
            oline.Append(aIndent + "    End of AllianceList");

            return oline.ToString();
        }


        /// <summary>
        /// To serialize to an xml string.
        /// </summary>
        /// <returns>The xml resulting string.</returns>
        public String ToXML()
        {
            try
            {
                MemoryStream mems = new MemoryStream();
                XmlSerializer ser = new XmlSerializer(typeof(AllianceList));
                // Written as indented UTF-8 into memory, with two spaces per level, then decoded
                // back to a string.
                XmlTextWriter writer = new XmlTextWriter(mems, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                writer.Indentation = 2;
            
                ser.Serialize(writer, this);
                byte[] utf8arr = ((MemoryStream)writer.BaseStream).ToArray();
                return UTF8ByteArrayToString(utf8arr);
            }
            catch (Exception ex)
            {
                logger.Error(CLASS_NAME + ".ToXML: Exception '" + ex + "'");
                throw new Exception(CLASS_NAME + ".ToXML", ex);
            }
        }

        private static string UTF8ByteArrayToString(byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        /// <summary>
        /// Deserialize from XML string. 
        /// </summary>
        /// <param name="xml">XML representation of this object.</param>
        /// <returns>The object that results after deserializing.</returns>
        public AllianceList FromXML(String xml)
        {
            AllianceList loc = null;

            // Null or empty text returns null without parsing. ReadFile relies on this: Set(null)
            // throws, and ReadFile then returns false.
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(AllianceList));
                    loc = (AllianceList)ser.Deserialize(new StringReader(xml));
                }
                catch (Exception ex)
                {
                    logger.Error(CLASS_NAME + ".FromXML: Got exception '" + ex + "'");
                    throw new Exception(CLASS_NAME + ".FromXML", ex);
                }
            }
            return loc;
        }

        /// <summary>
        /// Write to file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true(ok) or false(fail).</returns>
        public bool WriteFile(String fileName)
        {
            String ostr;
            try
            {
                StreamWriter writer = new StreamWriter(fileName);

                ostr = ToXML();
                writer.Write(ostr);
                writer.Close();
            }
            catch (Exception ex)
            {
                logger.Error(CLASS_NAME + ".WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Read from file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true(ok) or false(fail).</returns>
        public bool ReadFile(String fileName)
        {
            String cstr;
            try
            {
                StreamReader reader = new StreamReader(fileName);
                cstr = reader.ReadToEnd();
                reader.Close();

                AllianceList loc = FromXML(cstr);
                Set(loc);
            }
            catch (Exception ex)
            {
                logger.Error(CLASS_NAME + ".ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Log our variable depth representation.
        /// </summary>
        /// <param name="aLevel"></param>
        /// <param name="aIndent"></param>
        /// <param name="aHeader"></param>
        public void VariableLogit(LogLevel aLevel, String aIndent, String aHeader)
        {
            String detail = VariableLogitDetailToString(aLevel, aIndent, aHeader);
            logger.Log(aLevel, detail);
        }

        /// <summary>
        /// Append the contents of this instance to the string buidler using the
        /// variable depth format.
        /// </summary>
        /// <param name="aLevel"></param>
        /// <param name="aIndent"></param>
        /// <param name="aHeader"></param>
        /// <returns></returns>
        public String VariableLogitDetailToString(LogLevel aLevel, String aIndent, String aHeader)
        {
            if (!WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }
            StringBuilder oline = new StringBuilder();

            oline.AppendLine();
            oline.AppendLine(aIndent + aHeader + " AllianceList. CurIdx=" + mCurIdx.ToString() + ", item count="
                + mAllList.Count.ToString() + " (variable):");

            for (int i = 0; i < mAllList.Count; i++)
            {
                // Every alliance is logged at SHORT depth, whatever depth the caller uses
                // elsewhere.
                String plstr = mAllList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i.ToString() + "]:", LogDocDepth.SHORT);
                oline.AppendLine(plstr);
            }
            oline.Append(aIndent + "    End of AllianceList");

            return oline.ToString();
        }

        /// <summary>
        /// Get the current alliance.
        /// </summary>
        /// <returns>null if invalid CurIdx or the alliance at the mCurIdx.</returns>
        public Alliance GetCurAlliance()
        {
            // A negative CurIdx, such as -1 after Reset, also gives null, through GetItem's range
            // check.
            if (mCurIdx >= mAllList.Count)
            {
                return null;
            }
            return GetItem(mCurIdx);
        }

        /// <summary>
        /// Get the currently indexed player.
        /// </summary>
        /// <returns></returns>
        public PlayerItem GetCurPlayer()
        {
            Alliance cur = GetCurAlliance();
            if (cur == null)
            {
                return null;
            }
            return cur.GetCurPlayer();
        }

        /// <summary>
        /// Add an alliance into the list.
        /// </summary>
        /// <param name="name">Alliance name.</param>
        /// <param name="allnum">Alliance number used for 'side % 2' for alliance Index.</param>
        /// <returns>added alliance or null if fail.</returns>
        public Alliance Add(String name, int allnum)
        {
            Alliance loc;
            PlayerList pl = new PlayerList();

            // This keeps AllNum unique among alliances created here, so the lookups by AllNum find
            // one alliance.
            if (FindAlNum(allnum) != -1)
            {
                logger.Error("Alliance:add: allnum " + allnum.ToString() + " is already in use!");
                return null;
            }

            loc = new Alliance(name, allnum, 0, 0, pl, false);
            if (loc == null)
            {
                return null;
            }

            mAllList.Add(loc);
            return loc;
        }

        /// <summary>
        /// Get the alliance from its identifier.
        /// </summary>
        /// <param name="aAllNum"></param>
        /// <returns>found one or null</returns>
        public Alliance GetAllianceFromAllNum(int aAllNum)
        {
            // Returns the first alliance with that number, or null if there is none.
            Alliance result = mAllList.Find(x => x.AllNum == aAllNum);
            return result;
        }

        /// <summary>
        /// Get the alliance containing the side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns>[null] or reference to the alliance.</returns>
        public Alliance GetAllianceFromSide(Utility.Side aSide)
        {
            // A side is looked for in list order, and the first alliance holding it wins.
            for (int i = 0; i < mAllList.Count; i++)
            {
                Alliance al = mAllList[i];
                if (al.GetSide(aSide) != null)
                {
                    return al;
                }
            }
            return null;
        }

        /// <summary>
        /// Get alliance index from side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns></returns>
        public int GetAllianceIndexFromSide(Utility.Side aSide)
        {
            for (int i = 0; i < mAllList.Count; i++)
            {
                if (mAllList[i].GetSide(aSide) != null)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Search for alliance containing the side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns>[-1] or alliance number (not index) containing the side.</returns>
        public int GetAllianceNumFromSide(Utility.Side aSide)
        {
            for (int i = 0; i < mAllList.Count; i++)
            {
                Alliance al = mAllList[i];
                if (al.GetSide(aSide) != null)
                {
                    return al.AllNum;
                }
            }
            return -1;
        }

        /// <summary>
        /// get the player from side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns>playerItem if found, null otherwise</returns>
        public PlayerItem GetPlayerFromSide(Utility.Side aSide)
        {
            for (int i = 0; i < mAllList.Count; i++)
            {
                PlayerItem pi = mAllList[i].GetSide(aSide);
                if (pi != null)
                {
                    return pi;
                }
            }
            return null;
        }

        /// <summary>
        /// search through the alliance and PlayerItems for the first human player.
        /// </summary>
        /// <returns>Side or null if none.</returns>
        public Utility.Side? GetHumanSide()
        {
            // If several alliances have a human player, the earliest alliance in the list decides.
            for(int i = 0; i < mAllList.Count; i++)
            {
                Utility.Side? result = mAllList[i].GetHumanSide();
                if(result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Increment the current item to the next player.
        /// </summary>
        /// <returns>false(ok) or true(wrapped around).</returns>
        public bool NextPlayer()
        {
            // Example with two alliances of 3 and 2 players. At alliance 0, player 2: the player
            // index reaches 3, is reset to 0, the alliance index becomes 1, and false is returned.
            // At alliance 1, player 1: the player index reaches 2 and is reset to 0, the alliance
            // index reaches 2 and wraps to 0, and true is returned.
            PlayerList pl = Utility.Work.mAlliances.GetCurAlliance().PlList;

            pl.CurIdxValue++;
            if (pl.CurIdxValue < pl.GetCount())
            {
                return false;
            }
            // This resets the index of the alliance being left, so each alliance starts at its
            // first player the next time its turn comes round.
            pl.CurIdxValue = 0;

            Utility.Work.mAlliances.CurIdx++;
            if (Utility.Work.mAlliances.CurIdx < Utility.Work.mAlliances.GetCount())
            {
                return false;
            }
            Utility.Work.mAlliances.CurIdx = 0;
            return true;
        }

        /// <summary>
        /// Get the capital square for the passed side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns>Square or null</returns>
        public Square GetPlayerCapital(Utility.Side aSide)
        {
            PlayerItem pi = GetPlayerFromSide(aSide);
            if(pi == null)
            {
                return null;
            }
            // Returns whatever Board.GetSquare gives for the stored row and column.
            return Utility.Work.Board.GetSquare(pi.CapitalRow, pi.CapitalCol);
        }

        /// <summary>
        /// Search through the Alliances creating a list of all the capitals and also determine if one side
        /// owns all of the capitals.
        /// </summary>
        /// <param name="allSameOwner">true if all capitals have same owner; false otherwise</param>
        /// <returns>List of capital squares. May have empty list if no capitals are in game.</returns>
        public List<Square> GetAllCapitals(out bool allSameOwner)
        {
            // With no capital squares the list is empty, and allSameOwner stays true.
            allSameOwner = true;
            Utility.Side? side = null;
            List<Square> result = new List<Square>();
            foreach (PlayerItem pi in GetAllPlayers())
            {
                Square sq = Utility.Work.Board.GetSquare(pi.CapitalRow, pi.CapitalCol);
                // Players whose stored capital gives no square are skipped. They count neither
                // toward the list nor toward the owner check.
                if(sq != null)
                {
                    result.Add(sq);
                    Utility.Side owner = sq.Owner;
                    // The first capital's owner becomes the reference, and any later owner that
                    // differs clears the flag.
                    if(side == null)
                    {
                        side = owner;
                    }
                    if(side != owner)
                    {
                        allSameOwner = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the capitals for an alliance.
        /// </summary>
        /// <param name="aAllNum"></param>
        /// <returns>List of capitals or empty list if no capitals in game for that alliance.</returns>
        public List<Square> GetAllCapitalsForAlliance(int aAllNum)
        {
             // Capitals are filtered by who owns each one now, not by which player founded it.
             List<Square> result = GetAllCapitals(out bool same);
            // remove all the squares whose side is not in the selected alliance.
            for(int i = result.Count - 1; i >= 0; i--)
            {
                // Uses the shared Utility.Work.mAlliances. Every owner must belong to some
                // alliance there, otherwise the lookup returns null and this throws.
                if(Utility.Work.mAlliances.GetAllianceFromSide(result[i].Owner).AllNum != aAllNum)
                {
                    result.RemoveAt(i);
                }
            }
            return result;
        }

        /// <summary>
        /// To get a list of all players.
        /// </summary>
        /// <returns></returns>
        public List<PlayerItem> GetAllPlayers()
        {
            List<PlayerItem> loc = new List<PlayerItem>();

            // Players come in alliance order, then in each alliance's list order.
            foreach (Alliance al in mAllList)
            {
                foreach (PlayerItem pi in al.PlList)
                {
                    loc.Add(pi);
                }
            }
            return loc;
        }

        /// <summary>
        /// Get the player with ai is 'human'.
        /// </summary>
        /// <returns>Null or PlayerItem with ai == 'human'</returns>
        public PlayerItem GetHumanPlayer()
        {
            for (int i = 0; i < mAllList.Count; i++)
            {
                PlayerItem pi = mAllList[i].GetHumanPlayer();
                if (pi != null)
                {
                    return pi;
                }
            }
            return null;
        }

        public bool CreateGeneratedPlayer(int aAllNum, Utility.Side aSide, TechnologyList tl, MapGeneratorData aData)
        {
            Alliance al = GetAllianceFromAllNum(aAllNum);
            if (al == null)
            {
                logger.Error("AllL: CreateGeneratedPlayer: can't find AllNum " + aAllNum.ToString());
                return false;
            }
            al.CreateGeneratedPlayer(aSide, tl, aData);
            return true;
        }

        public bool AddPlayer(int aAllNum, PlayerItem pi)
        {
            Alliance al = GetAllianceFromAllNum(aAllNum);
            if (al == null)
            {
                logger.Error("AllL: AddPlayer: can't find AllNum " + aAllNum.ToString());
                return false;
            }
            // Unlike Alliance.AddPlayer, this goes through PlayerList.AddItem.
            al.PlList.AddItem(pi);
            return true;
        }

        /// <summary>
        /// To make a side the current side and alliance.
        /// </summary>
        /// <param name="aSide"></param>
        public void SetCurrentSide(Utility.Side aSide)
        {
            // The side must be in some alliance; otherwise nothing changes. On success both
            // indexes are set, the alliance's and the player's within it.
            int ai = GetAllianceIndexFromSide(aSide);
            if(ai < 0)
            {
                logger.Error("SetCurrentSide: can't find alliance for side " + aSide.ToString());
                return;
            }
            CurIdx = ai;
            mAllList[ai].SetCurrentSide(aSide);
        }

        /// <summary>
        /// To be able to visualize what sides are within computer control.
        /// </summary>
        /// <returns>Array of sides that are controlled by the computer</returns>
        public List<Utility.Side> GetComputerSides()
        {
            List<Utility.Side> loc = new List<Utility.Side>();
            foreach (PlayerItem pi in GetAllPlayers())
            {
                if(pi.Ai != PlayerItem.AiType.HUMAN)
                {
                    loc.Add(pi.SideValue);
                }
            }
            return loc;
        }

        /// <summary>
        /// Get the side that is currently selected.
        /// </summary>
        /// <returns>UNKNOWN or Side</returns>
        public Utility.Side GetCurrentSide()
        {
            // CurIdx must be below the alliance count here; only negative values are caught. A
            // null entry in the list also gives UNKNOWN.
            if(CurIdx < 0)
            {
                return Utility.Side.UNKNOWN;
            }

            Utility.Side s = mAllList[CurIdx]?.GetCurPlayerSide() ?? Utility.Side.UNKNOWN;
            if(s == Utility.Side.UNKNOWN)
            {
                return Utility.Side.UNKNOWN;
            }
            return s;
        }

        /// <summary>
        /// To transfer a player from one alliance to another alliance.
        /// </summary>
        /// <param name="aFromSide">The player to transfer.</param>
        /// <param name="aToAlliance">The new home for this player.</param>
        /// <returns></returns>
        public bool TransferSide(Utility.Side aFromSide, Alliance aToAlliance)
        {
            // find the from side
            Alliance fromAl = Utility.Work.mAlliances.GetAllianceFromSide(aFromSide);
            // invalid arguments
            if (fromAl == null || aToAlliance == null)
            {
                logger.Error("TransferSide: invalid arguments");
                return false;
            }

            // Alliances are compared by AllNum. A transfer within the same alliance succeeds
            // without changing anything.
            if(fromAl.AllNum == aToAlliance.AllNum)
            {
                return true;
            }

            // get the player 
            PlayerItem pi = fromAl.GetSide(aFromSide);

            // remove from its original alliance
            fromAl.RemovePlayer(pi);

            // add to target alliance
            aToAlliance.AddPlayer(pi);

            return true;
        }

        /// <summary>
        /// To make sure we are in the same alliance as the board is requesting.
        /// </summary>
        /// <param name="aSide"></param>
        /// <param name="aOwner"></param>
        /// <returns></returns>
        public bool IsSameAlliance(Utility.Side aSide, Utility.Side aOwner)
        {
            // find the from side
            Alliance sideAl = Utility.Work.mAlliances.GetAllianceFromSide(aSide);
            Alliance ownAl = Utility.Work.mAlliances.GetAllianceFromSide(aOwner);
            // invalid arguments
            if (sideAl == null || ownAl == null)
            {
                return false;
            }

            return sideAl.AllNum == ownAl.AllNum;
        }
    }
}
