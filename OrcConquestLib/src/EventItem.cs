using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using static WpfGameLib.IdLibrary;
using NLog;

namespace OrcConquestLib
{
    /////////////////////////////////////////////////////////////////////
    //
    //          Class EventItem
    //
    /// <summary>
    /// Action item between two sides.
    /// </summary>
    [Serializable]
    public class EventItem {
        /// <summary>
        /// Full type name, e.g. "OrcConquestLib.EventItem".
        /// </summary>
        public static string CLASS_NAME = typeof(EventItem).ToString();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public enum EType { ADDSPY, ADDOBJECTIVE, CHANGE_MORALE, MOVE_LINE, UNKNOWN };
        #region Properties
        private EType mEType;
        public EType ETypeValue {
            get { return mEType; }
            set { mEType = value; } }

        private Utility.Side mESide;
        private string mParentEvent;
        public string ParentEventValue {
            get { return mParentEvent; }
            set { mParentEvent = value; }
        }
        public Utility.Side ESideValue {
            get { return mESide; }
            set { mESide = value; } }

        private Boolean mCompleted;
        public Boolean CompletedValue {
            get { return mCompleted; }
            set { mCompleted = value; } }

        private int mTurn;
        public int TurnValue {
            get { return mTurn; }
            set { mTurn = value; } }

        private String mStringArg1;
        public string StringArg1Value {
            get { return mStringArg1; }
            set { mStringArg1 = value; } }

        private String mStringArg2;
        public string StringArg2Value {
            get { return mStringArg2; }
            set { mStringArg2 = value; } }

        private int mIntArg2;
        public int IntArg2Value {
            get { return mIntArg2; }
            set { mIntArg2 = value; } }

        private SpyItem mSpy;
        public SpyItem SpyValue {
            get { return mSpy; }
            set { mSpy = value; } }

        private String mText;
        public String TextValue {
            get { return mText; }
            set { mText = value; } }
        #endregion
        /// <summary>
        /// constructor initialized to empty
        /// </summary>
        public EventItem() {
            // XmlSerializer needs this public parameterless constructor to rebuild an item in
            // FromXML.
            Reset();
        }   // EventItem - constructor


        /// <summary>
        /// set all with parameters
        /// </summary>
        /// <param name="aEType"></param>
        /// <param name="aESide"></param>
        /// <param name="aCompleted"></param>
        /// <param name="aTurn"></param>
        /// <param name="aStringArg1"></param>
        /// <param name="aStringArg2"></param>
        /// <param name="aIntArg2"></param>
        /// <param name="aSpy"></param>
        /// <param name="aText"></param>
        /// <param name="aParentEvent"></param>
        public EventItem(EType aEType, Utility.Side aESide, Boolean aCompleted, int aTurn, String aStringArg1, String aStringArg2, int aIntArg2,
            SpyItem aSpy, String aText, String aParentEvent) {

            Set( aEType, aESide, aCompleted, aTurn, aStringArg1, aStringArg2, aIntArg2, aSpy, aText, aParentEvent);
        }   // EventItem - constructor



        /// <summary>
        /// copy since there are class refs
        /// </summary>
        /// <param name="aItem"></param>
        public EventItem(EventItem aItem) {
            // Copies every field, including a fresh copy of the spy, so the new item can be
            // changed without touching aItem.
            Set( aItem);
        }   // EventItem - constructor


        /// <summary>
        /// reset to empty
        /// </summary>
        public void Reset() {
            mEType = EType.UNKNOWN;
            mESide = Utility.Side.OTHER;
            mCompleted = false;
            // -1 marks a turn not yet set; real turns are expected to be zero or more.
            mTurn = -1;
            mStringArg1 = "unused";
            mStringArg2 = "unused";
            mIntArg2 = -1;
            // The spy starts as an empty SpyItem rather than null, so a reset item still has a spy
            // to copy.
            mSpy = new SpyItem();
            mText = "unused";
            // The parent event starts empty, while the other strings start as "unused".
            mParentEvent = "";
        }   // Reset


        /// <summary>
        /// set with data
        /// </summary>
        /// <param name="aEType"></param>
        /// <param name="aESide"></param>
        /// <param name="aCompleted"></param>
        /// <param name="aStringArg1"></param>
        /// <param name="aStringArg2"></param>
        /// <param name="aIntArg2"></param>
        /// <param name="aSpy"></param>
        /// <param name="aText"></param>
        /// <param name="aParentEvent"></param>
        public void Set(EType aEType, Utility.Side aESide, Boolean aCompleted, int aTurn, String aStringArg1, String aStringArg2, int aIntArg2,
            SpyItem aSpy, String aText,String aParentEvent) {

            mEType = aEType;
            mESide = aESide;
            mCompleted = aCompleted; 
            mTurn = aTurn;
            mStringArg1 = aStringArg1; 
            mStringArg2 = aStringArg2; 
            mIntArg2 = aIntArg2;
            // A null spy stays null; any other spy is copied rather than shared with the caller.
            mSpy = ( aSpy!= null ? new SpyItem(aSpy) : null); 
            mText = aText;
            mParentEvent = aParentEvent;
        }   // Set


        /// <summary>
        /// set from 
        /// </summary>
        /// <param name="aFrom"></param>
        public void Set( EventItem aFrom) {
            mEType = aFrom.mEType;
            mESide = aFrom.mESide;
            mCompleted = aFrom.mCompleted;
            mTurn = aFrom.mTurn;
            mStringArg1 = aFrom.mStringArg1;
            mStringArg2 = aFrom.mStringArg2;
            mIntArg2 = aFrom.mIntArg2;
            // Copies the spy so this item and aFrom never share one SpyItem and a change to one
            // spy can't reach the other.
            mSpy = new SpyItem(aFrom.mSpy);
            mText = aFrom.mText;
            mParentEvent = aFrom.mParentEvent;
        }   // Set


        /// <summary>
        /// ToString with null check
        /// </summary>
        public static String ToStringP(EventItem aValue) {
            // Lets callers log an item that may be null without checking first.
            if (aValue == null) {
                return "null";
            }
            return aValue.ToString();
        }   // ToStringP


        /// <summary>
        /// don't serialize the pieces
        /// </summary>
        /// <returns></returns>
        override public String ToString() {
            String lResult;
            // The spy and parent event are left out, so two items with different spies can print
            // the same.
            lResult = "mEType=" + mEType.ToString() + ", mESide=" + mESide.ToString() + ", mCompleted=" + mCompleted.ToString() + 
                        ", mTurn=" + mTurn.ToString() + ", mStringArg1='" + mStringArg1 + "', mStringArg2='" + mStringArg2 + "', " +
                        "mIntArg2=" + mIntArg2.ToString() + ", mText='" + mText + "'";

            return lResult;
        }   // ToString



        /// <summary>
        /// logit at level at selected depth
        /// </summary>
        /// <param name="aLevel"></param>
        /// <param name="aIndent"></param>
        /// <param name="aHeader"></param>
        /// <param name="aDepth"></param>
        public void Logit(LogLevel aLevel, string aIndent, String aHeader, LogDocDepth aDepth) {
            string lText = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, lText);
        }


        /// <summary>
        /// Logs information about the current instance of the class.
        /// </summary>
        /// <param name="aLevel">The desired log level.</param>
        /// <param name="aIndent">Whitespace prepended to the logged string.</param>
        /// <param name="aHeader">Optional header to be included.</param>
        /// <param name="aDepth">This parameter is used to pass recursion depth
        ///  for objects with multiple nested levels, when called from a member 
        ///  function. Use the default value when calling from elsewhere. 
        ///  </param>
        /// <returns>Message to be logged.</returns>
        public string LogitDetailToString(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth) {
            // When the level is off, no text is built and an empty string comes back, so callers
            // must accept "".
            if(!WithinLoggerLevel( logger, aLevel)){
                return "";
            }

            StringBuilder lResult = new StringBuilder();
            // SINGLELINE gives one line with no trailing newline; any other depth gives the
            // multi-line block ending with "End of EventItem".
            if (aDepth == LogDocDepth.SINGLELINE) {
                lResult.Append(aIndent + aHeader + " " + ToString());
            }
            else {
                lResult.AppendLine(aIndent + aHeader + " EventItem (" + aDepth.ToString() + "):");
                lResult.AppendLine(aIndent + "    mEType=" + mEType.ToString() + ", mESide=" + mESide.ToString() + ", mCompleted=" + mCompleted.ToString());
                lResult.AppendLine(aIndent + "    mTurn=" + mTurn.ToString() + ", mStringArg1='" + mStringArg1 + "', mStringArg2='" + mStringArg2 +
                            "', mText='" + mText + "'");
                lResult.AppendLine(aIndent + "    End of EventItem");
            }
            return (lResult.ToString());
        }   // LogitDetailToString


        /// <summary>
        /// data to an xml string
        /// </summary>
        /// <returns></returns>
        public String ToXML() {
            try {
                // XmlSerializer writes only the public read/write properties, so the m fields
                // travel through the Value properties, and static CLASS_NAME is never written.
                XmlSerializer lXml = new XmlSerializer(typeof(EventItem));

                using (var sww = new Utf8StringWriter()) {
                    lXml.Serialize(sww, this);
                    return sww.ToString();
                }
            }
            catch (Exception e) {
                logger.Error("ToXML: Exception '" + e + "'");
                // Logs and rethrows wrapped in a new exception; the original is kept as the inner
                // exception.
                throw new Exception("ToXML", e);
            }
        }   // ToXML


        /// <summary>
        /// from data
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public EventItem FromXML(String xml) {
            // This builds and returns a new item and leaves the instance it is called on
            // unchanged; ReadFile copies the result in with Set.
            EventItem lResult = null;
            // Null or empty input returns null without an exception; only malformed XML throws.
            if (xml != null && xml.Length > 0) {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(EventItem));
                    StringReader rdr = new StringReader(xml);
                    lResult = (EventItem)serializer.Deserialize(rdr);
                }
                catch (Exception lEx) {
                    logger.Error("FromXML: Got exception '" + lEx + "'");
                    throw new Exception("FromXML", lEx);
                }
            }
            return (lResult);
        }   // FromXML




        public Boolean WriteFile(String fileName) {
            try {
                // StreamWriter replaces any existing file at fileName.
                StreamWriter lWriter = new StreamWriter(fileName);
                lWriter.Write(ToXML());
                lWriter.Close();
            }
            catch (Exception e) {
                // Any failure, including a ToXML exception, is logged at Info and reported as
                // false, never thrown.
                logger.Info("WriteFile: Got exception '" + e + "'");
                return false;
            }
            return true;
        }   // WriteFile



        public Boolean ReadFile(String fileName) {
            try {
                StreamReader sr = new StreamReader(fileName);
                String line = sr.ReadToEnd();
                sr.Close();
                EventItem lTemp = FromXML(line);
                // An empty file makes FromXML return null, so Set throws here and the catch below
                // reports false instead of leaving a half-read item.
                Set(lTemp);
            }
            catch (Exception e) {
                logger.Info("ReadFile: Got exception '" + e + "'");
                return false;
            }
            return true;
        }   // ReadFile

    }  // EventItem
}
