/**
 * File: AtlantisScenarioList.cs
 * Desc: This class holds a List of AtlantisScenarioItem objects plus additional data members:
 *      CurrentSetup = the current scenario item
 *      mCurIdx = index of CurrentSetup in the List
 *      mDescription = a description of what's in the list
 *
 * Use: To create a new instance and fill it with two sample AtlantisScenarioItem objects,
 *      call AtlantisScenarioList.CreateSample();
 *
 *      To create the first sample AtlantisScenarioItem object, use AtlantisScenarioItem.BuildSample(1)
 *      and so on. Or to create a list with three of the first one in it, call
 *      AtlantisScenarioList.BuildSample(1).
 *
 *      To write this object to a XML file, call
 *          myObj.WriteFile(fileName);
 *
 *      To read from a XML file, call
 *          myObj.ReadFile(filename);
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using NLog;
using WpfGameLib;
using static WpfGameLib.IdLibrary;
// Example: https://docs.microsoft.com/en-us/dotnet/standard/serialization/examples-of-xml-serialization#serializing-objects-with-array-fields


namespace OrcConquestLib
{
   /// <summary>
   /// XmlSerializer needs the public parameterless constructor below. It writes CurrentSetup
   /// directly and reaches the private fields through the Value properties. Static members and the
   /// indexer are left out.
   /// </summary>
   [Serializable]
   public class AtlantisScenarioList
   {
      /// <summary>
      /// Public field so XmlSerializer writes it. Nothing ties it to mTheList or mCurIdx, so it can
      /// differ from the item at mCurIdx.
      /// </summary>
      public AtlantisScenarioItem CurrentSetup;
      private List<AtlantisScenarioItem> mTheList;
      /// <summary>
      /// Reset sets this to -1. Set and CurIdxValue store whatever they are given without checking
      /// it against the list size, so it can point past the end; Tester uses 2 with an empty list.
      /// </summary>
      private int mCurIdx;
      private string mDescription;


      /// <summary>Value property for mTheList data member</summary>
      public List<AtlantisScenarioItem> TheListValue { get => mTheList; set => mTheList = value; }


      /// <summary>Value property for data member that indexes the game to be starting the game </summary>
      public int CurIdxValue { get => mCurIdx; set => mCurIdx = value; }


      /// <summary>Value property for a description of what's in the listmember </summary>
      public string DescriptionValue { get => mDescription; set => mDescription = value; }


      /// <summary>Indexer into mTheList. Returns null for an invalid index, and ignores a set to an invalid index</summary>
      [XmlIgnore]
      public AtlantisScenarioItem this[int index] {
         // An out-of-range read gives null rather than throwing, so callers must check the result.
         get {
            if (index < 0 || index >= mTheList.Count) {
               return null;
            }

            return mTheList[index];
         }
         // Unlike AddItem, this stores the passed reference itself, not a copy. An out-of-range
         // index is dropped without notice.
         set {
            if (index < 0 || index >= mTheList.Count) {
               return;
            }

            mTheList[index] = value;
         }
      }

      #region Constructors
      /// <summary>Default constructor</summary>
      public AtlantisScenarioList()
      {
         // Reset makes mTheList non-null, which GetCount, AddItem and the logging code rely on.
         Reset();
      }


      /// <summary>Constructor to set values to passed values (doesn't copy objects)</summary>
      public AtlantisScenarioList(AtlantisScenarioItem aCurrentSetup,
                                  List<AtlantisScenarioItem> aTheList,
                                  int aCurIdx,
                                  string aDescription) {
         // Set copies CurrentSetup and every item through the item copy constructor, so later
         // changes to the passed objects don't reach this list.
         Set(aCurrentSetup, aTheList, aCurIdx, aDescription);
      }


      /// <summary>Copy constructor that copies an instance</summary>
      public AtlantisScenarioList(AtlantisScenarioList aItem) {
         Set(aItem);
      }
      #endregion Constructors


      #region Instance functions

      /// <summary>Reset all values</summary>
      public void Reset() {
         CurrentSetup = new AtlantisScenarioItem();
         mTheList = new List<AtlantisScenarioItem>();
         // -1 means no index has been chosen yet.
         mCurIdx = -1;
         mDescription = "unused";
      } // end Reset


      /// <summary>Set values to passed values (doesn't copy objects)</summary>
      public void Set(AtlantisScenarioItem aCurrentSetup,
                   List<AtlantisScenarioItem> aTheList,
                   int aCurIdx,
                   string aDescription) {
         // aCurrentSetup, aTheList and every entry of aTheList must be non-null, because the item
         // copy constructor reads their fields. Each item becomes a new object that this list
         // alone holds.
         CurrentSetup = new AtlantisScenarioItem(aCurrentSetup);
         mTheList = new List<AtlantisScenarioItem>();
         foreach (AtlantisScenarioItem i in aTheList) {
            mTheList.Add(new AtlantisScenarioItem(i));
         }

         mCurIdx = aCurIdx;
         mDescription = aDescription;
      } // end Set


      /// <summary>Set members to equal passed instance's values</summary>
      public void Set(AtlantisScenarioList aFrom) {
         // aFrom must be non-null. Items are copied one by one, so the two lists share no item
         // objects afterwards.
         CurrentSetup = new AtlantisScenarioItem(aFrom.CurrentSetup);
         mTheList = new List<AtlantisScenarioItem>();
         foreach (AtlantisScenarioItem i in aFrom.mTheList) {
            mTheList.Add(new AtlantisScenarioItem(i));
         }

         mCurIdx = aFrom.mCurIdx;
         mDescription = aFrom.mDescription;
      } // end Set


      /// <summary>Add an item to my list</summary>
      public void AddItem(AtlantisScenarioItem item) {
         // The list keeps a copy, so changing item after the call doesn't change the list. A null
         // item throws.
         AtlantisScenarioItem fi = new AtlantisScenarioItem(item);
         mTheList.Add(fi);
      } // end AddItem


      /// <summary>Return Count of items in list</summary>
      public int GetCount() {
         return mTheList.Count;
      }


      /// <summary>Return the item at list[idx]. If idx is outside the list,
      /// we return null</summary>
      public AtlantisScenarioItem GetItem(int idx) {
         if (idx < 0 || idx >= mTheList.Count) {
            return null;
         }

         return mTheList[idx];
      } // end GetItem


      /// <summary>remove item at aIdx if it's in mTheList</summary>
      /// <returns>true if aIdx was valid</returns>
      public bool RemoveAt(int aIdx) {
         // An invalid index returns false and leaves the list as it is. On success, later items
         // shift down by one while mCurIdx and CurrentSetup stay as they were, so mCurIdx may now
         // name another item.
         if (aIdx < 0 || aIdx >= mTheList.Count) {
            return false;
         }
         else {
            mTheList.RemoveAt(aIdx);
         }

         return true;
      }


      /// <summary>We want to do a foreach on the list</summary>
      /// <example>foreach(AtlantisScenarioItem as in myList) {
      ///             Debug.WriteLine("Var=" + as.memberVar;
      ///         }
      /// </example>
      public IEnumerator GetEnumerator() {
         // Yields the stored items, not copies, so changes made through them change the list.
         // Adding or removing items during the loop makes List throw InvalidOperationException.
         foreach (Object o in mTheList) {
            yield return o;
         }
      } // end GetEnumerator
      #endregion InstanceFunctions


      #region ToString stuff

      /// <summary>Convert this instance to a readable string</summary>
      public static string ToStringP(AtlantisScenarioList aValue) {
         if (aValue == null) {
            return "null";
         }

         return (aValue.ToString());
      } // ToStringP


      /// <summary>Convert this instance to a readable string</summary>
      public override string ToString() {
         // Shows only the item count, not CurrentSetup or the items, e.g. "mTheList= (Cnt=3),
         // mCurIdx=1, mDescription='aaa'".
         return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") +
                         ", mCurIdx=" + mCurIdx +
                         ", mDescription='" + mDescription + "'";
      } // end ToString
      #endregion ToString stuff


      #region Logging functions

      /// <summary>Public function to log the members to the Logger's log file at the passed aLevel.</summary>
      /// <param name="aLevel">Log level to log to</param>.  
      /// <param name="aIndent">Any characters you want inserted before every line, like spaces </param>
      /// <param name="aHeader">Text put before the list's description, ie. the calling function's name</param>
      /// <param name="aDepth">How much detail to put in the logs</param>
      public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth) {
         string LogitStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
         logger.Log(aLevel, LogitStr);
      } // end Logit


      /// <summary> Return a string with the members presented according to the passed level, indent, and depth. </summary>.  
      /// See Logit() for more documentation.
      public string LogitDetailToString(NLog.LogLevel aLevel,
                              string aIndent,
                              string aHeader,
                              LogDocDepth aDepth) {
         // When the logger would drop aLevel, nothing is built and "" comes back, so Logit costs
         // little at disabled levels.
         if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) {
            return "";
         }

         StringBuilder sb = new StringBuilder();
         // The single-line form lists no items, only the index and count, and ends without a
         // newline.
         if (aDepth == LogDocDepth.SingleLineNoLabel) {
            sb.Append(aIndent + aHeader + " " + "AtlantisLScenarioList. CurIdx=" + mCurIdx +
                      ", item count=" + mTheList.Count + ":"
                     );
            return sb.ToString();
         }
         else {
            sb.AppendLine();
            sb.AppendLine(aIndent + aHeader + " " + "AtlantisLScenarioList. CurIdx=" + mCurIdx +
                          ", item count=" + mTheList.Count +
                          " (" + aDepth.ToString() + "):"
                         );
         }

         // Each item is logged one step less detailed than the list: Full stays Full,
         // PartialDetails becomes OneLine, and OneLine becomes SingleLineNoLabel. Items are
         // indented four spaces past aIndent and headed "[i]:".
         for (int i = 0; i < mTheList.Count; i++) {
            string li;
            switch (aDepth) {
               case LogDocDepth.Full: {
                     li = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", aDepth);
                     break;
                  }
               case LogDocDepth.PartialDetails: {
                     li = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.OneLine);
                     break;
                  }
               case LogDocDepth.OneLine: {
                     li = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.SingleLineNoLabel);
                     break;
                  }
               default:
                  li = "unknown";
                  break;
            } // switch

            sb.AppendLine(li);
         } // endfor

         sb.AppendLine(aIndent + "        mDescription='" + mDescription + "'");
         sb.Append(aIndent + "    End of AtlantisScenarioList");
         return sb.ToString(); ;
      } // end LogitDetailToString
      #endregion Logging functions


      #region XML Functions
      /// <summary>Return this object as an XML string</summary>
      public string ToXML() {
         try {
            XmlSerializer serializer = new XmlSerializer(typeof(AtlantisScenarioList));

            using (StringWriter sww = new IdLibrary.Utf8StringWriter()) {
               // Any exception is logged and rethrown wrapped, with the original as
               // InnerException.
               serializer.Serialize(sww, this);
               return sww.ToString();
            }
         }
         catch (Exception e) {
            logger.Error("ToXML: Exception '" + e + "'");
            throw new Exception("ToXML", e);
         }
      } // end ToXML


      /// <summary>
      /// Returns an AtlantisScenarioList object after parsing an XML string
      /// </summary>
      /// <param name="xml">XML encoded string</param>
      /// <returns>AtlantisScenarioList object</returns>
      public AtlantisScenarioList FromXML(string xml) {
         AtlantisScenarioList result = null;
         // Null or empty text gives null, not an exception; ReadFile then fails in Set and returns
         // false.
         if (xml != null && xml.Length > 0) {
            try {
               XmlSerializer x = new XmlSerializer(typeof(AtlantisScenarioList));
               // Returns a new object and leaves this instance untouched.
               result = (AtlantisScenarioList)x.Deserialize(new StringReader(xml));
            }
            catch (Exception e) {
               logger.Error("FromXML: Got exception '" + e + "'");
               throw new Exception("FromXML", e);
            }
         }

         return result;
      } // end FromXML


      /// <summary>helper function to serialize an AtlantisScenarioList object to a file. </summary>
      public bool WriteFile(string fileName) {
         try {
            // StreamWriter creates the file or empties an existing one before ToXML runs. Any
            // exception, including one rethrown by ToXML, turns into a false return.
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


      /// <summary>helper function to read an AtlantisScenarioList object from a file. Returns true
      /// and sets my members if the read was OK, or else returns false</summary>
      public bool ReadFile(string fileName) {
         try {
            StreamReader sr = new StreamReader(fileName);
            string xml = sr.ReadToEnd();
            sr.Close();

            // An empty file makes FromXML return null, after which Set throws and the method
            // returns false. A failure before Set leaves this instance unchanged.
            AtlantisScenarioList fi = FromXML(xml);
            Set(fi);
         }
         catch (Exception e) {
            logger.Info("ReadFile: Got exception '" + e + "'");
            return false;
         }

         return true; // Made it this far, so success
      } // end ReadFile
      #endregion File functions


      /// <summary>test my functions</summary>
      /// <returns>true if all tests passed</returns>
      public static bool Tester() {
         // This file name in the working directory is shared with AtlantisScenarioItem.Tester.
         // Each tester writes before it reads, so running both in turn works.
         string fileName = "testAtlantisScenario.xml";

         // Create an AtlantisScenarioList with three sample instances of AtlantisScenarioItem and logit it
         AtlantisScenarioList testAtlantisScenarioList = null;
         // Definitely assigned after the first try, because its catch always returns.
         AtlantisScenarioList testAtlantisScenarioList2;
         AtlantisScenarioItem fi1;
         try {
            logger.Info("");
            // Worked case: list1 starts empty with CurIdx 2 and "bbb", then gets one item (game
            // 1). list2 copies it and adds games 2 and 3, giving three items.
            testAtlantisScenarioList = new AtlantisScenarioList(new AtlantisScenarioItem(),
                                                         new List<AtlantisScenarioItem>(), 2, "bbb"); // empty list with CurIdx=2
            fi1 = AtlantisScenarioItem.BuildSample(1);
            testAtlantisScenarioList.AddItem(fi1);
            logger.Info("Tester:2: 1 item list string=[" + testAtlantisScenarioList.ToString() + "]");

            testAtlantisScenarioList2 = new AtlantisScenarioList(testAtlantisScenarioList);
            AtlantisScenarioItem fi2 = AtlantisScenarioItem.BuildSample(2);
            testAtlantisScenarioList2.AddItem(fi2); // was 1 item, now 2
            AtlantisScenarioItem fi3 = AtlantisScenarioItem.BuildSample(3);
            testAtlantisScenarioList2.AddItem(fi3); // now it's 3
            testAtlantisScenarioList2.Logit(NLog.LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.Full);
         }
         catch (Exception e) {
            logger.Error("Tester: Build list section got ex: " + e);
            return false;
         }

         try {
            testAtlantisScenarioList2.Logit(NLog.LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.Full);
         }
         catch (Exception e) {
            logger.Error("Tester: Build list section got ex: " + e);
            return false;
         }

         // Test read/write: First write list2 to a file, read file into list
         try {
            if (!testAtlantisScenarioList2.WriteFile(fileName)) {
               logger.Info("Tester:7: list2 WriteFile(" + fileName + ") failed, returning false");
               return false;
            }

            // Reading list2's file replaces list1 entirely: afterwards it holds games 1, 2 and 3
            // with CurIdx 2 and description "bbb".
            if (!testAtlantisScenarioList.ReadFile(fileName)) {
               logger.Info("Tester:8: ReadFile(" + fileName + ") failed, returning false");
               return false;
            }


            testAtlantisScenarioList.Logit(NLog.LogLevel.Info, "", "Tester:9: Read " + fileName + ":", LogDocDepth.Full);
         }
         catch (Exception e) {
            logger.Error("Tester: Read/Write list section got ex: " + e);
            return false;
         }

         return true;
      }


      /// <summary>Build a sample instance that is a list with 3 elements in it and CurIdx is 1</summary>
      public static AtlantisScenarioList BuildSample(int aValue) {

         // For example, BuildSample(2) gives three separate items with game number 2, CurIdx 1 and
         // description "aaa".
         AtlantisScenarioList newList = new AtlantisScenarioList(new AtlantisScenarioItem(),
                               new List<AtlantisScenarioItem>(), 1, "aaa"); // 3 element list, CurIdx=1
         AtlantisScenarioItem fi;
         if (aValue == 1 || aValue == 2 || aValue == 3) {
            fi = AtlantisScenarioItem.BuildSample(aValue);
            newList.AddItem(fi);
            fi = AtlantisScenarioItem.BuildSample(aValue);
            newList.AddItem(fi);
            fi = AtlantisScenarioItem.BuildSample(aValue);
            newList.AddItem(fi);
         }
         else {
            // Any aValue other than 1 to 3 gives three items with the default values -1, -1,
            // "unused".
            fi = AtlantisScenarioItem.BuildSample(-1);
            newList.AddItem(fi);
            fi = AtlantisScenarioItem.BuildSample(-1);
            newList.AddItem(fi);
            fi = AtlantisScenarioItem.BuildSample(-1);
            newList.AddItem(fi);
         }

         return newList;
      } //


      /// <summary> Update sample instance on a partial basis </summary>
      public bool UpdateSample() {
         logger.Trace("UpdateSample:1:");
         // Stops at the first item that returns false; the items after it are not updated.
         foreach (AtlantisScenarioItem fi in mTheList) {
            if (!fi.UpdateSample()) {
               return false;
            }
         }

         return true;
      } // end UpdateSample


      /// <summary>Create a sample instance with two sample items in its list</summary>
      public static AtlantisScenarioList CreateSample() {
         AtlantisScenarioItem setup = new AtlantisScenarioItem();
         List<AtlantisScenarioItem> list = new List<AtlantisScenarioItem> {
            AtlantisScenarioItem.CreateSample(), AtlantisScenarioItem.CreateSample()
         };

         // The constructor copies setup and both items, so the local list is not shared with the
         // result. The result has two items (game 1, tbd -1, tbd2 ""), CurIdx 0.
         AtlantisScenarioList fl = new AtlantisScenarioList(setup, list, 0, "desc");

         return fl;
      } // end CreateSample

      // Class members
      static public string CLASS_NAME = typeof(AtlantisScenarioList).ToString();

      /// <summary>
      /// One logger, named after the class, is shared by all instances.
      /// </summary>
      static private Logger logger = LogManager.GetCurrentClassLogger();
   } // end class
} // end namespace
