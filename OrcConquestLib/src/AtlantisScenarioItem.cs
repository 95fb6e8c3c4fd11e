/**
 * File: AtlantisScenarioItem.cs
 * Desc: This is a sample class that has member vars and functions to read/write to XML.
 *
 * Use: To create a new instance and fill it with sample values, call
 *      *.BuildSample(1);
 *      So far, there are three possible values for the passed value (1 through 3)
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NLog;

using WpfGameLib;
using static WpfGameLib.IdLibrary;

namespace OrcConquestLib
{
   /// <summary>
   /// XmlSerializer uses the public parameterless constructor and the three Value properties. The
   /// private fields and the static CLASS_NAME are not written directly.
   /// </summary>
   [Serializable]
   public class AtlantisScenarioItem
   {
      // Class members
      static public string CLASS_NAME = typeof(AtlantisScenarioItem).ToString();

      /// <summary>Game number started when in the Created state</summary>
      private int mGameNumber;

      /// <summary>Not used member</summary>
      private int mTbd;

      /// <summary>Not used member</summary>
      private string mTbd2;

      /// <summary>Value property for game number started when created</summary>
      public int GameNumberValue { get => mGameNumber; set => mGameNumber = value; }

      /// <summary>Value property for unused member</summary>
      public int TbdValue { get => mTbd; set => mTbd = value; }

      /// <summary>Value property for unused member</summary>
      public string Tbd2Value { get => mTbd2; set => mTbd2 = value; }


      #region Constructors
      /// <summary>Default constructors</summary>
      public AtlantisScenarioItem() {
         // New items start at -1, -1, "unused", the same values BuildSample gives for an unknown
         // aValue.
         Reset();
      }

      /// <summary>Construct by giving a value for each field </summary>
      public AtlantisScenarioItem(int aGameNumber, int aTbd, string aTbd2) {
         Set(aGameNumber, aTbd, aTbd2);
      }

      /// <summary>Copy constructor that copies an instance</summary>
      public AtlantisScenarioItem(AtlantisScenarioItem aItem) {
         // aItem must be non-null, because Set reads its fields directly.
         Set(aItem);
      }
      #endregion Constructors


      #region Instance functions

      /// <summary>Reset all values</summary>
      public void Reset() {
         // -1 marks a game number that hasn't been set yet.
         mGameNumber = -1;
         mTbd = -1;
         mTbd2 = "unused";
      } // end Reset


      /// <summary>Set values to passed values (doesn't copy objects)</summary>
      public void Set(int aGameNumber, int aTbd, string aTbd2) {
         mGameNumber = aGameNumber;
         mTbd = aTbd;
         mTbd2 = aTbd2;
      } // end Set


      /// <summary>Set members to equal passed instance's values</summary>
      public void Set(AtlantisScenarioItem aFrom) {
         // aFrom must be non-null. Strings are immutable, so sharing mTbd2 with aFrom still leaves
         // the two items independent.
         mGameNumber = aFrom.mGameNumber;
         mTbd = aFrom.mTbd;
         mTbd2 = aFrom.mTbd2;
      } // end Set
      #endregion InstanceFunctions


      #region ToString stuff

      /// <summary>Convert this instance to a readable string</summary>
      public static string ToStringP(AtlantisScenarioItem aValue) {
         if (aValue == null) {
            return "null";
         }

         return (aValue.ToString());
      } // ToStringP


      /// <summary>Convert this instance to a readable string</summary>
      public override string ToString() {
         // For example: "mSettings= mGameNumber=1, mTbd=1, mTbd2='aaa'".
         return "mSettings= mGameNumber=" + mGameNumber +
                      ", mTbd=" + mTbd +
                      ", mTbd2='" + mTbd2 + "'";
      } // end ToString
      #endregion ToString stuff


      #region Logging functions

      /// <summary>Public function to log the members to the Logger's log file at the passed aLevel.</summary>
      /// <param name="aLevel">Log level to log to</param>.  
      /// <param name="aIndent">Any characters you want inserted before every line, like spaces </param>
      /// <param name="aHeader">Text put before the item's description, ie. the calling function's name</param>
      /// <param name="aDepth">How much detail to put in the logs</param>
      public void Logit(NLog.LogLevel aLevel,
                        string aIndent,
                        string aHeader,
                        LogDocDepth aDepth) {
         string LogitStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
         logger.Log(aLevel, LogitStr);
      } // end Logit


      /// <summary> Return a string with the members presented according to the passed level, indent, and depth. </summary>.  
      /// See Logit() for more documentation.
      public string LogitDetailToString(NLog.LogLevel aLevel,
                              string aIndent,
                              string aHeader,
                              LogDocDepth aDepth) {
         // Returns "" when the logger would drop aLevel, so nothing is built for disabled levels.
         if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) {
            return "";
         }

         StringBuilder sb = new StringBuilder();
         // The single-line form is one line with no trailing newline. Every other depth gives the
         // same three lines, each ending in a newline; aDepth only shows up in the header.
         if (aDepth == LogDocDepth.SingleLineNoLabel) {
            sb.Append(aIndent + aHeader + " " + this.ToString());
            return sb.ToString();
         }
         else {
            sb.AppendLine(aIndent + aHeader + " " + "AtlantisScenarioItem (" + aDepth.ToString() + "):");
            sb.AppendLine(aIndent + "    mGameNumber=" + mGameNumber +
                          ", mTbd=" + mTbd + ", mTbd2='" + mTbd2 + "'"
                         );
         }

         sb.AppendLine(aIndent + "    End of AtlantisScenarioItem");
         return sb.ToString(); 
      } // end LogitDetailToString
      #endregion Logging functions


      #region XML Functions
      /// <summary>Return this object as an XML string</summary>
      public string ToXML() {
         try {
            // The root element is this class, so a file written by AtlantisScenarioList.WriteFile
            // fails to deserialize here, and ReadFile returns false for it.
            XmlSerializer serializer = new XmlSerializer(typeof(AtlantisScenarioItem));

            using (StringWriter sww = new IdLibrary.Utf8StringWriter()) {
               serializer.Serialize(sww, this);
               return sww.ToString();
            }
         }
         catch (Exception e) {
            logger.Error("ToXML: Exception '" + e + "'");
            throw new Exception("ToXML", e);
         }
      } // end ToXML


      /// <summary>Returns an AtlantisScenarioItem object after parsing an XML string</summary>
      public AtlantisScenarioItem FromXML(string xml) {
         AtlantisScenarioItem result = null;
         // Null or empty text gives null; ReadFile then fails in Set and returns false.
         if (xml != null && xml.Length > 0) {
            try {
               XmlSerializer x = new XmlSerializer(typeof(AtlantisScenarioItem));
               // Returns a new object and leaves this instance untouched.
               result = (AtlantisScenarioItem)x.Deserialize(new StringReader(xml));
            }
            catch (Exception e) {
               logger.Error("FromXML: Got exception '" + e + "'");
               throw new Exception("FromXML", e);
            }
         }

         return result;
      } // end FromXML


      /// <summary>helper function to serialize an AtlantisScenarioItem object to a file. </summary>
      public bool WriteFile(string fileName) {
         try {
            // Creates the file or empties an existing one before ToXML runs. Any exception becomes
            // a false return.
            StreamWriter sw = new StreamWriter(fileName);
            sw.Write(ToXML());
            sw.Close();
         }
         catch (Exception e) {
            logger.Info("WriteFile: Got exception '" + e + "'");
            return false;
         }

         return true;
      } // end WriteFile


      /// <summary>helper function to read an AtlantisScenarioItem object from a file. Returns true and
      /// sets my members if the read was OK, or else returns false</summary>
      public bool ReadFile(string fileName) {
         try {
            StreamReader sr = new StreamReader(fileName);
            string xml = sr.ReadToEnd();
            sr.Close();

            // Members change only after FromXML returns an item; an exception or null before that
            // leaves them as they were.
            AtlantisScenarioItem fi = FromXML(xml);
            Set(fi);
         }
         catch (Exception e) {
            logger.Info("ReadFile: Got exception '" + e + "'");
            return false;
         }

         return true; // Made it this far, so success
      } // end ReadFile
      #endregion File functions


      /// <summary>test my functions. </summary>
      /// <returns>true if all tests passed</returns>
      public static bool Tester() {
         // This file name is shared with AtlantisScenarioList.Tester. Each tester writes before it
         // reads, so running them in turn works.
         string fileName = "testAtlantisScenario.xml";

         // Create an instance using all constructors and logit them
         logger.Info("");
         logger.Info("Tester:1:");
         AtlantisScenarioItem testAtlantisScenListSetup;
         AtlantisScenarioItem testAtlantisScenListSetup2;
         AtlantisScenarioItem testAtlantisScenListSetup3;
         try {
            testAtlantisScenListSetup = new AtlantisScenarioItem();
            testAtlantisScenListSetup2 = BuildSample(1);
            testAtlantisScenListSetup3 = new AtlantisScenarioItem(testAtlantisScenListSetup2); // Use Copy constructor
         }
         catch (Exception e) {
            logger.Error("Tester: Constructor test got ex: " + e);
            return false;
         }

         try {
            logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(testAtlantisScenListSetup2) + "]");
            logger.Info("");
            testAtlantisScenListSetup2.Logit(NLog.LogLevel.Info, "", "Tester: Logit without indent:", LogDocDepth.Full);
            testAtlantisScenListSetup3.Logit(NLog.LogLevel.Info, "   ", "Tester: Logit with indent:", LogDocDepth.SingleLineNoLabel);
         }
         catch (Exception e) {
            logger.Error("Tester: Logit test got ex: " + e);
            return false;
         }

         // Test read/write
         try {
            logger.Info("");
            if (!testAtlantisScenListSetup2.WriteFile(fileName)) {
               logger.Info("Tester: WriteFile(" + fileName + ") failed, returning false");
               return false;
            }

            // Reads (1, 1, "aaa"), written from BuildSample(1), into the default item, replacing
            // -1, -1, "unused".
            if (!testAtlantisScenListSetup.ReadFile(fileName)) {
               logger.Info("Tester: Read " + fileName + " failed, returning false");
               return false;
            }


            testAtlantisScenListSetup.Logit(NLog.LogLevel.Info, "", "Tester: Read " + fileName + ":", LogDocDepth.Full);
         }
         catch (Exception e) {
            logger.Error("Tester: Read/Write test got ex: " + e);
            return false;
         }

         logger.Info("Tester: tests completed successfully");
         return true;
      } // end Tester


      /// <summary>Build a sample instance with three different possible configurations</summary>
      public static AtlantisScenarioItem BuildSample(int aValue) {
         // Logs at Info on every call, so AtlantisScenarioList.BuildSample logs three times.
         logger.Info("BuildSample: aValue='" + aValue + "'");

         AtlantisScenarioItem fi;
         if (aValue == 1) {
            int gameNum = 1;
            int tbd = 1;
            string tbd2 = "aaa";
            fi = new AtlantisScenarioItem(gameNum, tbd, tbd2);
         }
         else if (aValue == 2) {
            int gameNum = 2;
            int tbd = 2;
            string tbd2 = "bbb";
            fi = new AtlantisScenarioItem(gameNum, tbd, tbd2);
         }
         else if (aValue == 3) {
            int gameNum = 3;
            int tbd = 3;
            string tbd2 = "ccc";
            fi = new AtlantisScenarioItem(gameNum, tbd, tbd2);
         }
         else { // unknown passed value sets the item to its default construction values
            // Same values as Reset.
            fi = new AtlantisScenarioItem(-1, -1, "unused");
         }

         return fi;
      } // end BuildSample


      /// <summary> Update sample instance on a partial basis - nothing to do </summary>
      public bool UpdateSample() {
         return true;
      } // end UpdateSample


      /// <summary>Create a sample instance with game number 1</summary>
      public static AtlantisScenarioItem CreateSample() {
         // Unlike Reset, Tbd2 is "" here, not "unused".
         AtlantisScenarioItem fi = new AtlantisScenarioItem(1, -1, "");
         return fi;
      } // end CreateSample

      /// <summary>
      /// One logger, named after the class, is shared by all instances.
      /// </summary>
      static private Logger logger = LogManager.GetCurrentClassLogger();
   } // end class
} // end namespace
