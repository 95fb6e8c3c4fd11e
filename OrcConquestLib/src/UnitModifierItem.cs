/*
 * Holds one modifier entry (an enum kind, a title, a title color and a description) and converts
 * it to and from log text, XML strings and XML files. Each constructor goes through Reset or one
 * of the two Set overloads, so those methods decide which properties an object starts with or
 * copies. WriteFile and ReadFile wrap ToXML and FromXML, which run XmlSerializer over the public
 * read/write properties; ReadFile then copies the deserialized object into this instance with Set.
 * The logging methods build text only when IdLibrary.WithinLoggerLevel accepts the requested
 * level, and they write through one static NLog logger that every instance shares. Tester and
 * BuildSample run this round trip on fixed sample data.
 */
using NLog;
using System;
using System.IO;
using System.Text;
using System.Windows.Media;
using WpfGameLib;

namespace OrcConquestLib
{
    /// <summary>
    /// UnitModifierItem: Combination of ...
    /// 
    /// Notes:
    /// 1) This is a [Serializable] object, which means that it can be written
    ///    out to an XML file or read in from such.
    /// </summary>

    //============================================================
    // Class UnitModifierItem
    //============================================================

    [Serializable]
    public class UnitModifierItem
    {
        /// <summary>
        /// Members take positional values, from DEFENDER = 0 through NONE = 18. XmlSerializer
        /// writes an enum as its member name, so renaming a member stops saved files from reading
        /// back, while reordering changes only the numeric values.
        /// </summary>
        public enum UnitModifier
        {
                                        // description refers to attack's benefit
                                        // for most, at most one can apply
            DEFENDER,
            RED_EXP,
            BRONZE_EXP,
            SILVER_EXP,
            GOLD_EXP,     
            WEAK_LONG_RANGE,
            MEDIUM_RANGE,
            MELEE_RANGE,               // opposite of long/medium
            MELEE_ADVERSE,             // opposite of flank bonus
            FIRST_ATTACKER,
            FLANKING,                  // two adjacent enemy units
            PREPARED_ATTACK,
            DUGIN,                     // attack from entrenchment
            ATTACKER,
            ARMORED,
            NOT_SOLDIER,
            MOBILE,
            ELEMENTS,                  // applies to every unit
            NONE
        };

        // ======================
        // Instance Data

        // [XmlElement] - means it will be an XML element (whatever that is)
        [System.Xml.Serialization.XmlElement("modifier")]
        public UnitModifier Modifier { get; set; }

        /// <summary>
        /// Reset sets this to an empty string rather than null. ToString and the log text
        /// concatenate it directly, so a null here prints as nothing.
        /// </summary>
        public string Title { get; set; }

        // TitleColor - used by client to draw modifier item
        public Color TitleColor { get; set; }

        /// <summary>
        /// Appears in ToString and in both log texts, quoted with single quotes, so embedded quotes
        /// are not escaped.
        /// </summary>
        public string Description { get; set; }

        // ======================
        // Static Data

        public static string CLASS_NAME = typeof(UnitModifierItem)
              .ToString(); // The class name (for error messsages)

        // logger reference for Nlog services
        private static Logger logger = LogManager.GetCurrentClassLogger();

        //============================================================
        #region Constructor UnitModifierItem()
        public UnitModifierItem()
        {
            // XmlSerializer needs this public parameterless constructor to build objects in
            // FromXML. Reset leaves TitleColor untouched, so a new item keeps the Color struct
            // default.
            Reset();
        }
        // Constructor UnitModifierItem(...)
        public UnitModifierItem(UnitModifier aModifier,string aTitle,Color aTitleColor, string aDescription)
        {
            // Stores the four arguments as given, so null strings stay null until Reset runs.
            Set(aModifier,aTitle,aTitleColor,aDescription);
        }

        // Constructor UnitModifierItem(UnitModifierItem)
        public UnitModifierItem(UnitModifierItem aItem)
        {
            // Passing null reaches Set(UnitModifierItem), which dereferences it and throws
            // NullReferenceException.
            Set(aItem);
        }
        #endregion see also Set(...) functions
        //============================================================
        #region Reset() function
        //============================================================
        // Function Reset()
        public void Reset()
        {
            // NONE marks an item with no modifier. BuildSample also returns this state for any
            // sample number other than 1, 2 or 3.
            Modifier = UnitModifier.NONE;
            Title = "";
            Description = "";
        } // end of Reset()
        // Function Set(...)
        public void Set(UnitModifier aModifier,string aTitle,Color aTitleColor,string aDescription)
        {
            // Assigns all four properties, including TitleColor, which Reset does not touch.
            Modifier = aModifier;
            Title = aTitle;
            TitleColor = aTitleColor;
            Description = aDescription;
        } // end of Set(...)
        // Function Set(UnitModifierItem)
        public void Set(UnitModifierItem aFrom)
        {
            // Copies field by field. The strings are immutable and Color is a struct, so later
            // changes to aFrom do not reach this object.
            Modifier = aFrom.Modifier;
            Title = aFrom.Title;
            TitleColor = aFrom.TitleColor;
            Description = aFrom.Description;
        } // end of Set(UnitModifierItem)
        #endregion

        //============================================================
        #region ToStringP()/ToString/LogitToString() Support functions
        //============================================================

        // Function ToStringP(UnitModifierItem)
        public static string ToStringP(UnitModifierItem aValue)
        {
            // Lets callers log an item that may be null without checking first; a null item gives
            // the text "null".
            if(aValue == null) return("null");
            return(aValue.ToString());
        } // end of ToStringP(UnitModifierItem)

        // Function ToString()
        public override string ToString()
        {
            string msg;
            // For BuildSample(1), this starts "Modifier=SILVER_EXP, Title='ttt', TColor='"
            // followed by Color.ToString() of Colors.Brown, and ends "Description='aaa'".
            msg = "Modifier=" + this.Modifier.ToString() + ", "
                + "Title='" + this.Title + "', "
                + "TColor='" + this.TitleColor.ToString() + "', "
                + "Description='" + this.Description + "'";

            return(msg);
        } // end of ToString()

        // Function Logit(...)
        public void Logit(LogLevel aLevel,string aIndent,string aHeader)
        {
            // When the level check fails, outs is empty and the logger is still called, with an
            // empty message.
            string outs = LogitToString(aLevel,aIndent,aHeader);
            logger.Log(aLevel,outs);
        } // end of Logit(...)
        // Function LogitL(...)
        public void LogitL(LogLevel aLevel,string aIndent,string aHeader)
        {
            // Uses the same flow as Logit but goes through LogitLToString, which currently builds
            // identical text.
            string outs = LogitLToString(aLevel,aIndent,aHeader);
            logger.Log(aLevel,outs);
        } // end of LogitL(...)

        // Function LogitToString(...)
        public string LogitToString(LogLevel aLevel,string aIndent,string aHeader)
        {
            string outs = "";
            // Returning early skips building the string when the level is not accepted. Callers
            // get "" rather than null.
            if(!IdLibrary.WithinLoggerLevel(logger,aLevel))
                return(outs);

            StringBuilder sb = new StringBuilder();

            // aIndent prefixes every line, and the inner lines add four or eight more spaces. With
            // aIndent "   " the Modifier line begins with eleven spaces. TitleColor is not
            // included in this text.
            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    UnitModifierItem:");
            sb.AppendLine(aIndent + "        Modifier=" + this.Modifier.ToString()
                        + ", Title='" + this.Title + "'");
            sb.AppendLine(aIndent + "        mDescription='"
                                  + this.Description + "'");
            // Append rather than AppendLine, so the text has no trailing newline and the logger
            // adds no blank line.
            sb.Append(aIndent + "    End of UnitModifierItem");
            outs = sb.ToString();
            return(outs);
        } // end of LogitToString(...)

        // Function LogitLToString(...)
        public string LogitLToString(LogLevel aLevel,string aIndent,string aHeader)
        {
            string outs = "";
            // Same level gate as LogitToString; the two builders currently produce identical text.
            if(!IdLibrary.WithinLoggerLevel(logger,aLevel))
                return(outs);

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(aIndent + aHeader);
            sb.AppendLine(aIndent + "    UnitModifierItem:");
            sb.AppendLine(aIndent + "        Modifier=" + this.Modifier.ToString()
                        + ", Title='" + this.Title + "'");
            sb.AppendLine(aIndent + "        mDescription='"
                                  + this.Description + "'");
            sb.Append(aIndent + "    End of UnitModifierItem");
            outs = sb.ToString();
            return(outs);
        } // end of LogitLToString(...)

        #endregion
        //============================================================
        #region ToXML()/FromXML()/Read,Write File Support functions
        //============================================================

        // Function ToXML()
        public string ToXML()
        {
            try
            {
                // Builds a new serializer on each call. Properties become elements: Modifier is
                // named "modifier" by its attribute, and the others keep their property names.
                System.Xml.Serialization.XmlSerializer xs
               = new System.Xml.Serialization.XmlSerializer(typeof(UnitModifierItem));
                // Writes through IdLibrary's StringWriter subclass, and the using block disposes
                // it after the string is taken.
                using (StringWriter textWriter = new IdLibrary.Utf8StringWriter())
                {
                    xs.Serialize(textWriter,this);
                    return textWriter.ToString();
                }
            }
            catch(Exception ex)
            {
                // Logs the full exception, then rethrows it wrapped with message "ToXML" so
                // callers can still inspect the inner exception.
                logger.Error("ToXML: Exception '" + ex + "'");
                string msg = "ToXML";
                throw new Exception(msg,ex);
            }
        } // end of ToXML()

        // Function FromXML()
        public UnitModifierItem FromXML(string xml)
        {
            // Reads no state from this object and returns a new instance, so callers must copy the
            // result in themselves, as ReadFile does with Set.
            UnitModifierItem retVal = null;

            // A null or empty string skips parsing and returns null. Malformed XML makes
            // Deserialize throw, and that exception is rethrown wrapped with message "FromXML".
            if(xml != null && xml.Length > 0)
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer serializer
                      = new System.Xml.Serialization.XmlSerializer(typeof(UnitModifierItem));
                    retVal = (UnitModifierItem)serializer.Deserialize(new StringReader(xml));
                }
                catch(Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    string msg = "FromXML";
                    throw new Exception(msg,ex);
                }
            }

            return(retVal);
        } // end of FromXML(...)

        // Function WriteFile(...)
        public bool WriteFile(string fileName)
        {
            try
            {
                // StreamWriter creates the file or overwrites an existing one. ToXML runs inside
                // the try, so a serialization failure also ends in false.
                StreamWriter outputFile = new StreamWriter(fileName);
                outputFile.Write(ToXML());
                outputFile.Close();
            }
            catch(Exception ex)
            {
                // Failures are logged at Info, not Error, and reported only through the false
                // return.
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return(false);
            }
            return(true);
        } // end of WriteFile(...)

        // Function ReadFile(...)
        public bool ReadFile(string fileName)
        {
            try
            {
                StreamReader inputFile = new StreamReader(fileName);
                // Reads the whole file into one string before parsing.
                string xml = inputFile.ReadToEnd(); //Reads from current position, to end
                inputFile.Close();

                // An empty file gives "", FromXML returns null, and Set(null) throws
                // NullReferenceException. The catch turns that into false and leaves this object
                // unchanged.
                UnitModifierItem fi2 = FromXML(xml);
                // Copying into this object is what gives ReadFile its effect, since FromXML itself
                // returns a separate instance.
                this.Set(fi2);
            }
            catch(Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return(false);
            }
            return(true);
        } // end of ReadFile(...)

        #endregion
        //============================================================
        #region Tester functions
        // ============================================================

        // Function Tester(): Tests public members, Logit, Read/Write file
        public static bool Tester()
        {
            // The file path is relative, so the file lands in the process's current directory, and
            // each run overwrites it.
            string fname      = "testUnitModifier.xml"; // for Read/Write tests
            string id         = System.Guid.NewGuid().ToString();

            logger.Info("");
            logger.Info("Tester:1:");
            UnitModifierItem fi1,fi2,fi3;
            try
            {
                // fi1 starts in the Reset state so that the later ReadFile can show the file's
                // values replacing it. fi3 is a copy of fi2 and checks the copy constructor.
                fi1 = new UnitModifierItem();
                fi2 = UnitModifierItem.BuildSample(1);
                fi3 = new UnitModifierItem(fi2);
            }
            catch(Exception ex)
            {
                logger.Error("Tester: Constructor test got ex: " + ex);
                return(false);
            }

            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + UnitModifierItem.ToStringP(fi2) + "]");
                logger.Info("");
                // Logs the same sample twice: fi2 with no indent through Logit, and fi3 with a
                // three-space indent through LogitL.
                fi2.Logit(LogLevel.Info,"","Tester: Logit without indent:");
                fi3.LogitL(LogLevel.Info,"   ","Tester: LogitL with indent:");
            }
            catch(Exception ex)
            {
                logger.Error("Tester: Logit test got ex: " + ex);
                return(false);
            }

            try
            {
                logger.Info("");
                // Each stage returns false at its first failure, so a true result means
                // construction, logging, writing and reading all finished.
                if(!fi2.WriteFile(fname))
                {
                    logger.Info("Tester: WriteFile(" + fname + ") failed, returning false");
                    return(false);
                }

                // On success fi1 holds fi2's values: SILVER_EXP, "ttt", Colors.Brown and "aaa".
                if(!fi1.ReadFile(fname))
                {
                    logger.Info("Tester: Read " + fname + " failed, returning false");
                    return(false);
                }

                fi1.Logit(LogLevel.Info,"","Tester: Read " + fname + ":");
            }
            catch(Exception ex)
            {
                logger.Error("Tester: Read/Write test got ex: " + ex);
                return(false);
            }

            logger.Info("Tester: tests completed successfully");
            return(true);
        } // end of Tester()

        #endregion
        //============================================================
        #region Sample Object functions
        // ============================================================

        // Function BuildSample(...)
        // Note:
        // 1) Builds the samples used for testing
        public static UnitModifierItem BuildSample(int aValue)
        {
            logger.Info("BuildSample: aValue='" + aValue.ToString() + "'");
            
            UnitModifierItem fi2;
            UnitModifier modifier;
            string        title, description;
            // Every sample shares this title color, so only Modifier, Title and Description differ
            // between samples 1 to 3.
            Color         tColor = Colors.Brown;
            string        id     = System.Guid.NewGuid().ToString();

            // Sample numbers 1, 2 and 3 choose SILVER_EXP, GOLD_EXP and WEAK_LONG_RANGE. Any other
            // value, such as 0 or 4, falls through to a Reset item.
            if(aValue == 1)
            {
                modifier    = UnitModifier.SILVER_EXP;
                title       = "ttt";
                description = "aaa";
                fi2 = new UnitModifierItem(modifier,title,tColor,description);
            }
            else if(aValue == 2)
            {
                modifier    = UnitModifier.GOLD_EXP;
                title       = "ttt2";
                description = "bbb";
                fi2 = new UnitModifierItem(modifier,title,tColor,description);
            }
            else if(aValue == 3)
            {
                modifier    = UnitModifier.WEAK_LONG_RANGE;
                title       = "ttt3";
                description = "ccc";
                fi2 = new UnitModifierItem(modifier,title,tColor,description);
            }
            else
            {
                fi2 = new UnitModifierItem();
            }

            return(fi2);
        } // end of BuildSample(...)

        // Function UpdateSample()
        public bool UpdateSample()
        {
            logger.Info("UpdateSample:1: mModifier = 2");
            // Changes only Modifier, to MEDIUM_RANGE, and always returns true.
            this.Modifier = UnitModifier.MEDIUM_RANGE;

            return(true);
        } // end of UpdateSample()

        #endregion
    } // end of UnitModifierItem

} // end of namespace
