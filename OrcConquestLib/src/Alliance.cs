using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using HexPathLib;

using WpfGameLib;

using NLog;
using static WpfGameLib.IdLibrary;

namespace OrcConquestLib
{
    /// <summary>
    /// An alliance of players, serializable to XML.
    /// </summary>
    [Serializable]
    public class Alliance
    {
        public const int FED_ID = 1;
        public const int KLG_ID = 2;
        private String mName;
        private String mDisplayName;
        private int mAllNum;
        private int mKills;
        private int mScore;
        private int mDwellingsOwned;
        private PlayerList mPlList;
        private bool mHumanMember;

        public static String CLASS_NAME = typeof(Alliance).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public string Name { get => mName; set => mName = value; }
        public string DisplayName { get => mDisplayName; set => mDisplayName = value; }
        public int AllNum { get => mAllNum; set => mAllNum = value; }
        public int Kills { get => mKills; set => mKills = value; }
        public int Score { get => mScore; set => mScore = value; }
        public PlayerList PlList { get => mPlList; set => mPlList = value; }
        public bool HumanMember { get => mHumanMember; set => mHumanMember = value; }
        public int SysOwned { get => mDwellingsOwned; set => mDwellingsOwned = value; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances when loading.
        /// </summary>
        public Alliance()
        {
            Reset();
        }

        public Alliance(String aName, int aAllNum, int aKills, int aScore, PlayerList aPlList, bool aHumanMember)
        {
            Set(aName, aAllNum, aKills, aScore, aPlList, aHumanMember);
        }

        public Alliance(Alliance aItem)
        {
            Set(aItem);
        }

        /// <summary>
        /// AllNum starts at -1, and the player list starts empty rather than null, so calls that
        /// forward to PlList work on a new alliance.
        /// </summary>
        public void Reset()
        {
            mName = "";
            mAllNum = -1;
            mKills = 0;
            mScore = 0;
            mPlList = new PlayerList();
            mHumanMember = false;
        }


        /// <summary>
        /// The list is built fresh from aPlList instead of sharing its reference. A null aPlList
        /// leaves PlList null, and then every method here that forwards to PlList throws.
        /// </summary>
        public void Set(String aName, int aAllNum, int aKills, int aScore, PlayerList aPlList, bool aHumanMember)
        {
            mName = aName;
            mAllNum = aAllNum;
            mKills = aKills;
            mScore = aScore;
            if (aPlList != null)
            {
                mPlList = new PlayerList(aPlList);
            }
            else
            {
                mPlList = null;
            }

            mHumanMember = aHumanMember;
        }

        /// <summary>
        /// Same copy rule as the other Set: a separate PlayerList, or null when the source has
        /// none. from must not be null; the first line reads from it.
        /// </summary>
        public void Set(Alliance from)
        {
            mName = from.mName;
            mAllNum = from.mAllNum;
            mKills = from.mKills;
            mScore = from.mScore;
            mDisplayName = from.mDisplayName;
            mDwellingsOwned = from.mDwellingsOwned;
            if (from.mPlList != null)
            {
                mPlList = new PlayerList(from.mPlList);
            }
            else
            {
                mPlList = null;
            }

            mHumanMember = from.mHumanMember;
        }

        /// <summary>
        /// Get the side from PlayerList if human player is our alliance.
        /// </summary>
        /// <returns>Side or null</returns>
        public Utility.Side? GetHumanSide()
        {
            // PlList must not be null here, nor in the other methods that forward to it.
            return mPlList.GetHumanSide();
        }

        /// <summary>
        /// Display alliance item.
        /// </summary>
        /// <returns>String with representation of Alliance.</returns>
        public override string ToString()
        {
            String plstring = "null";
            if(mPlList != null)
            {
                plstring = "(Cnt=" + mPlList.GetCount().ToString() + ")";
            }
            return "Name=[" + mName + "], AllNum=" + mAllNum.ToString() + ", Kills=" + mKills.ToString()
                + ", Score=" + mScore.ToString() + ", HumanMember=" + mHumanMember.ToString()
                + ", PlList=" + plstring;
        }

        /// <summary>
        /// Print out our contents to the log file at the specified level using the standard
        /// header formatting.
        /// </summary>
        /// <param name="aLevel"></param>
        /// <param name="aIndent"></param>
        /// <param name="aHeader">Text to be printed before the formatted output.</param>
        /// <param name="aDepth">Formatting depth.</param>
        public void Logit(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            String detail = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, detail);
        }

        /// <summary>
        /// Print out our contents to the log file at the specified level using the standard
        /// header formatting.
        /// </summary>
        /// <param name="aLevel"></param>
        /// <param name="aIndent"></param>
        /// <param name="aHeader">Text to be printed before the formatted output.</param>
        /// <param name="aDepth">Formatting depth.</param>
        public String LogitDetailToString(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            // Returns an empty string when the level is filtered out, so the string is never
            // built.
            if (!WithinLoggerLevel(logger, aLevel))
            {
                return "";
            }
            StringBuilder oline = new StringBuilder();

            // VAR depth gives one line with no players and no trailing newline. Every other depth
            // gives a block that includes the player list at the same depth.
            if(aDepth == LogDocDepth.VAR)
            {
                oline.Append(aIndent + aHeader + " " + ToString());
                return oline.ToString();
            }

            oline.AppendLine(aIndent + aHeader + " Alliance (" + aDepth.ToString() + "):");
            oline.AppendLine(aIndent + "    Name=[" + mName + "], AllNum=" + mAllNum.ToString() + ", Kills=" + mKills.ToString()
                + ", Score=" + mScore.ToString());
            oline.AppendLine(aIndent + "     HumanMember=" + mHumanMember.ToString());
            if(mPlList != null)
            {
                oline.AppendLine(mPlList.LogitDetailToString(aLevel, aIndent + "    ", "PlList:", aDepth));
            }
            else
            {
                oline.AppendLine("    PlList: null");
            }
            oline.AppendLine(aIndent + "    End of Alliance");

            return oline.ToString();
        }

        public String ToXML()
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Alliance));
                StringWriter writer = new StringWriter();

                ser.Serialize(writer, this);
                return writer.ToString();
            }
            catch(Exception ex)
            {
                logger.Error("Alliance.ToXML: Exception '" + ex + "'");
                throw new Exception("Alliance_ToXML", ex); 
            }
        }

        /// <summary>
        /// Does not change this instance. It returns a new alliance, or null for null or empty
        /// text. Parse errors are logged and rethrown wrapped.
        /// </summary>
        public Alliance FromXML(String xml)
        {
            Alliance loc = null;

            if (xml != null && xml.Length > 0)
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(Alliance));
                    loc = (Alliance)ser.Deserialize(new StringReader(xml));
                }
                catch (Exception ex)
                {
                    logger.Error("Alliance.FromXML: Got exception '" + ex + "'");
                    throw new Exception("Alliance_FromXML", ex);
                }
            }
            return loc;
        }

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
        /// An empty file makes FromXML return null, so Set throws. The catch then returns false and
        /// this instance is left as it was.
        /// </summary>
        public bool ReadFile(String fileName, bool translateClear)
        {
            String cstr;
            try
            {
                StreamReader reader = new StreamReader(fileName);
                cstr = reader.ReadToEnd();
                reader.Close();

                Alliance loc = FromXML(cstr);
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
        /// Get a player item from a side.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns></returns>
        public PlayerItem GetSide(Utility.Side aSide)
        {
            return mPlList.GetSide(aSide);
        }

        /// <summary>
        /// Do a nasty linear search for side in our array.
        /// </summary>
        /// <param name="aSide"></param>
        /// <returns>index</returns>
        public int FindSide(Utility.Side aSide)
        {
            return mPlList.FindSide(aSide);
        }

        /// <summary>
        /// Add a player to our list.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="aCapR"></param>
        /// <param name="aCapC"></param>
        /// <param name="aAi"></param>
        /// <returns></returns>
        public PlayerItem AddPlayer(Utility.Side aSide, String name, int aCapR, int aCapC, PlayerItem.AiType aAi
              , int aFoodAmt, int aIndustryAmt, int aTradeAmt, int aScienceAmt, TechnologyList aTechList
              , String aMoraleKey, int aStartingExpLevel)
        {
            // Appends to the end of the list, so the new player comes after every existing one in
            // turn order.
            PlayerItem loc = new PlayerItem(aSide, name, aCapR, aCapC, aAi, aFoodAmt, aIndustryAmt, aTradeAmt, aScienceAmt, aTechList, aMoraleKey, aStartingExpLevel);
            mPlList.TheListValue.Add(loc);
            return loc;
        }

        /// <summary>
        /// Add a player to our list.
        /// </summary>
        /// <param name="aPlayer"></param>
        public void AddPlayer(PlayerItem aPlayer)
        {
            mPlList.TheListValue.Add(aPlayer);
        }

        /// <summary>
        /// Get current player's Side.
        /// </summary>
        /// <returns>Side of the current player.</returns>
        public Utility.Side GetCurPlayerSide()
        {
            return mPlList.GetCurrentSide();
        }

        /// <summary>
        /// Get current player based on CurIdx value.
        /// </summary>
        /// <returns>PlayerItem or null</returns>
        public PlayerItem GetCurPlayer()
        {
            return mPlList.GetCurrentItem();
        }

        /// <summary>
        /// Get the player with ai is 'human'.
        /// </summary>
        /// <returns>Null or PlayerItem with Ai is 'Human'.</returns>
        public PlayerItem GetHumanPlayer()
        {
            return mPlList.GetHumanPlayer();
        }

        /// <summary>
        /// In our alliance list generate a new player.
        /// </summary>
        /// <param name="aSide"></param>
        public void CreateGeneratedPlayer(Utility.Side aSide, TechnologyList tl, MapGeneratorData aData)
        {
            String pname = Utility.mAllSettings.GetPlayerName(aSide);

            PlayerItem.AiType ait = aData.GetSideAi(aSide);

            int ael = aData.GetStartingLevel(aSide);
            AddPlayer(aSide, pname, -1, -1, ait, 200, 0, 100, 0, tl, "normal", ael);
        }

        /// <summary>
        /// Set the CurIdx to match the passed side.
        /// </summary>
        /// <param name="aSide"></param>
        public void SetCurrentSide(Utility.Side aSide)
        {
            // Whatever FindSide returns is stored without a check. AllianceList.SetCurrentSide
            // only calls this after finding the side in this alliance.
            int si = FindSide(aSide);
            mPlList.CurIdxValue = si;
        }

        /// <summary>
        /// Remove the player from our list.
        /// </summary>
        /// <param name="fromP"></param>
        public void RemovePlayer(PlayerItem fromP)
        {
            // Removes by reference. A player that is not in the list leaves it unchanged.
            mPlList.TheListValue.Remove(fromP);
        }
    }



}
