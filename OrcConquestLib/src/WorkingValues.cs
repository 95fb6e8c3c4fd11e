/*
 * Holds the whole game state (board, alliances, tech, events, victory goals and turn counters) and
 * saves or loads it as XML. Instances start empty or are copied through Set. ReadFile parses text
 * with FromXML and copies the result into this object through Set, and WriteFile goes the other
 * way through ToXML. XmlSerializer stores only public fields and properties, so anything kept
 * elsewhere is not saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using static WpfGameLib.IdLibrary;
using NLog;

namespace OrcConquestLib
{
    public class WorkingValues
    {
        // logger options are Trace, Debug, Info, Warn, Error, Fatal.
        static ILogger logger = LogManager.GetCurrentClassLogger();

        public GameBoard Board;
        public TechDefList TechDefs;
        public List<Utility.Side> ComputerPlayersThisTurnL;
        public AllianceList mAlliances;
        public List<VictoryCondition> mVictoryConditions;
        public List<TurnExplainLine> mExplainLines;
        /// <summary>
        /// Starts at -1; VictoryCondition's SURVIVEUNTIL check compares it with a copy of mLastTurn
        /// taken when the goals were built.
        /// </summary>
        public int mTurn;
        public int mLastTurn;

        public bool IsOrcanomics { get; set; }

        /// <summary>
        /// Last id handed out; GetNextId increments it before returning.
        /// </summary>
        public int mNextId;
        public int mEvacuated;
        public bool mGameOver;
        public string mScenarioName;
        public EventList mEvents;
        public List<string> mEventLog;

        public WorkingValues()
        {
            SetInitialValues();
            return;
        }

        public WorkingValues(WorkingValues aWv)
        {
            if (null == aWv)
            {
                SetInitialValues();
                return;
            }
            Set(aWv);
        }

        /// <summary>
        /// Keeps the passed lists rather than copying them and starts an empty board.
        /// mVictoryConditions, mEventLog and ComputerPlayersThisTurnL stay null, and mEvacuated
        /// stays zero.
        /// </summary>
        public WorkingValues(int aTurn, int aLastTurn, List<TurnExplainLine> aExplainLines, TechDefList aTechDefs,
            AllianceList aAlliances, string aScenarioName, int aNextId, bool isOrcanomics, EventList aEvents)
        {
            Board = new GameBoard();
            mTurn = aTurn;
            mLastTurn = aLastTurn;
            mExplainLines = aExplainLines;
            mAlliances = aAlliances;
            mGameOver = true;
            mScenarioName = aScenarioName;
            mNextId = aNextId;
            IsOrcanomics = isOrcanomics;
            TechDefs = aTechDefs;
            mEvents = aEvents;

            return;
        }

        /// <summary>
        /// New state starts with mGameOver true and both turns at -1; ids start at 1, so the first
        /// GetNextId gives 2.
        /// </summary>
        private void SetInitialValues()
        {
            Board = new GameBoard();
            mVictoryConditions = new List<VictoryCondition>();
            mExplainLines = new List<TurnExplainLine>();
            TechDefs = new TechDefList();
            mEvents = new EventList();

            mAlliances = new AllianceList();
            mNextId = 1;
            mEventLog = new List<string>();

            mTurn = -1;
            mLastTurn = -1;
            mEvacuated = 0;
            mGameOver = true;
            mScenarioName = "";
            IsOrcanomics = false;

        }

        /// <summary>
        /// Copies aFrom into this object. mVictoryConditions and mExplainLines become new lists
        /// holding the same elements; the other collections go through their copy constructors.
        /// ComputerPlayersThisTurnL is not copied, and a null aFrom throws on its Board before
        /// anything is assigned.
        /// </summary>
        public void Set(WorkingValues aFrom)
        {
            Board = new GameBoard(aFrom.Board);
            mVictoryConditions = (null != aFrom.mVictoryConditions) 
                ? new List<VictoryCondition>(aFrom.mVictoryConditions) 
                : new List<VictoryCondition>();
            mExplainLines = (aFrom.mExplainLines != null) 
                ? new List<TurnExplainLine>(aFrom.mExplainLines) 
                : new List<TurnExplainLine>();
            mAlliances = ((null != aFrom.mAlliances) 
                ? new AllianceList(aFrom.mAlliances) 
                : new AllianceList());
            TechDefs = ((null != aFrom.TechDefs) 
                ? new TechDefList(aFrom.TechDefs) 
                : new TechDefList());
            mEvents = ((null != aFrom.mEvents) 
                ? new EventList(aFrom.mEvents) 
                : new EventList());

            mNextId = aFrom.mNextId;

            // Assigned by reference, so log entries added through either object appear in both.
            mEventLog = aFrom.mEventLog;

            mTurn = aFrom.mTurn;
            mLastTurn = aFrom.mLastTurn;
            mEvacuated = aFrom.mEvacuated;
            mGameOver = aFrom.mGameOver;
            mScenarioName = aFrom.mScenarioName;
            IsOrcanomics = aFrom.IsOrcanomics;
        }

        /// <summary>
        /// Errors are logged, then rethrown wrapped in an exception with message ToXML.
        /// </summary>
        public string ToXML()
        {
            try
            {
                var xmlS = new XmlSerializer(typeof(WorkingValues));
                using (var strW = new Utf8StringWriter())
                {
                    xmlS.Serialize(strW, this);
                    return strW.ToString();
                }

            }
            catch (Exception exp)
            {
                logger.Error("ToXML: Exception '" + exp?.ToString() + "'");
                throw new System.Exception("ToXML", exp);
            }
        }

        /// <summary>
        /// Does not touch this object: it returns a new instance, or null for a null or empty
        /// string.
        /// </summary>
        public WorkingValues FromXML(string xml)
        {
            WorkingValues myWork = null;
            if (null != xml && xml.Length > 0)
            {
                try
                {
                    var xmlS = new XmlSerializer(typeof(WorkingValues));
                    myWork = (WorkingValues)(xmlS.Deserialize(new StringReader(xml)));
                }
                catch (Exception exp)
                {
                    logger.Error("FromXML: Got exception '" + exp?.ToString() + "'");
                    throw new Exception("FromXML", exp);
                }
            }

            return myWork;
        }

        public bool WriteFile(string fileName)
        {
            try
            {
                // A bare file name gives an empty directory, which is the current one and needs
                // no creating.
                string directoryFromPath = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(directoryFromPath) && !Directory.Exists(directoryFromPath))
                {
                    Directory.CreateDirectory(directoryFromPath);
                }

                StreamWriter txtw = new StreamWriter(fileName);

                txtw.Write(ToXML());

                txtw.Close();

            }
            catch (Exception exp)
            {
                // Any failure, including an exception from ToXML, is logged at Info level and
                // turned into false rather than thrown.
                logger.Info("WriteFile: Got exception '" + exp?.ToString() + "'");
                return false;
            }

            return true;
        }

        public bool ReadFile(string fileName, bool aRandomizeGame)
        {
            try
            {
                StreamReader txtr = new StreamReader(fileName);
                var str = txtr.ReadToEnd();

                txtr.Close();

                var myWork = FromXML(str);

                // An empty file makes FromXML return null; Set then throws on it and the catch
                // reports false, leaving this object unchanged.
                Set(myWork);
            }
            catch (Exception exp)
            {
                logger.Info("ReadFile: Got exception '" + exp?.ToString() + "'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pre-increment: with mNextId at 1 the first call stores and returns 2.
        /// </summary>
        public int GetNextId()
        {
            return ++mNextId;
        }

        /// <summary>
        /// Returns the same file name whatever mScenarioName holds.
        /// </summary>
        public string ScenarioToFile()
        {
            return "settings.xml";
        }

    }
}
