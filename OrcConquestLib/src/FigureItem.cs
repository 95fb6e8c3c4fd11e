/*
 * Holds seven strings: a name, a gender and five values whose names end in File. The class can
 * copy itself, format itself for NLog, and turn itself into XML and back with XmlSerializer. To
 * save, WriteFile calls ToXML and writes the text to disk. To load, ReadFile reads the whole file,
 * FromXML builds a new instance from it, and Set(FigureItem) copies that instance's fields into
 * this one. Tester and the sample helpers run these steps in that order through a scratch file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using WpfGameLib;
using static WpfGameLib.IdLibrary;
using NLog;

namespace OrcConquestLib
{
    /// <summary>
    /// XmlSerializer writes the public read/write properties, not the private fields behind them.
    /// So the seven *Value properties define the XML element names, and renaming one changes the
    /// file format.
    /// </summary>
    [Serializable]
    public class FigureItem
    {
        private string mName;
        private string mGender;
        private string mUsFile;
        private string mNatoFile;
        private string mSovFile;
        private string mWpFile;
        private string mOtherFile;
        public string NameValue
        {
            get { return mName; }
            set { mName = value; }
        }
        public string GenderValue
        {
            get { return mGender; }
            set { mGender = value; }
        }
        public string UsFileValue
        {
            get { return mUsFile; }
            set { mUsFile = value; }
        }
        public string NatoFileValue
        {
            get { return mNatoFile; }
            set { mNatoFile = value; }
        }
        public string SovFileValue
        {
            get { return mSovFile; }
            set { mSovFile = value; }
        }
        public string WpFileValue
        {
            get { return mWpFile; }
            set { mWpFile = value; }
        }
        public string OtherFileValue
        {
            get { return mOtherFile; }
            set { mOtherFile = value; }
        }
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor when FromXML rebuilds an
        /// object. Reset leaves every field as an empty string, not null.
        /// </summary>
        public FigureItem()
        {
            Reset();
        }
        /// <summary>
        /// Construct with given values. 
        /// </summary>
        public FigureItem(string aName, string aGender, string aUsFile, string aNatoFile, string aSovFile, string aWpFile, string aOtherFile)
        {
            // The values are stored as given, with no checks, so null arguments are kept as null.
            Set(aName, aGender, aUsFile, aNatoFile, aSovFile, aWpFile, aOtherFile);
        }
        /// <summary>
        /// Construct from another item
        /// </summary>
        public FigureItem(FigureItem aItem)
        {
            // Reads aItem's private fields directly, so a null aItem throws NullReferenceException
            // before any field is changed.
            Set(aItem);
        }
        /// <summary>
        /// Reset member variables to initial state.
        /// </summary>
        public void Reset()
        {
            mName    = "";
            mGender  = "";
            mUsFile  = "";
            mNatoFile = "";
            mSovFile = "";
            mWpFile  = "";
            mOtherFile = "";
        } /* Reset() */
        /// <summary>
        /// Set our fields from given values
        /// </summary>
        public void Set(string aName, string aGender, string aUsFile, string aNatoFile, string aSovFile, string aWpFile, string aOtherFile)
        {
            mName     = aName;
            mGender   = aGender;
            mUsFile   = aUsFile;
            mNatoFile = aNatoFile;
            mSovFile  = aSovFile;
            mWpFile   = aWpFile;
            mOtherFile = aOtherFile;
        }
        /// <summary>
        /// Copy given item to our fields
        /// </summary>
        public void Set(FigureItem aFrom)
        {
            // Strings are immutable, so after this copy a later change to a property on either
            // object does not show on the other.
            mName     = aFrom.mName;
            mGender   = aFrom.mGender;
            mUsFile   = aFrom.mUsFile;
            mNatoFile = aFrom.mNatoFile;
            mSovFile  = aFrom.mSovFile;
            mWpFile   = aFrom.mWpFile;
            mOtherFile = aFrom.mOtherFile;
        }
        /// <summary>
        /// Print our fields to a string
        /// </summary>
        public static string ToStringP(FigureItem aValue)
        {
            // This static form accepts null and prints "null", where calling ToString on a null
            // reference would throw.
            if (aValue == null)
                return ("null");
            return (aValue.ToString());
        }
        public override string ToString()
        {
            return (
                       "mName='" + mName
                     + "', mGender='" + mGender
                     + "', mUsFile='" + mUsFile
                     + "', mNatoFile='" + mNatoFile
                     + "', mSovFile='" + mSovFile
                     + "', mWpFile='" + mWpFile
                     + "', mOtherFile='" + mOtherFile + "'");
        } // ToString()

        /// <summary>
        /// Print/log our values.
        /// </summary>
        public void Logit(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            string st;
            st = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel,st);
        }  // void Logit()

        /// <summary>
        /// Print/log our values.
        /// </summary>
        public string LogitDetailToString(LogLevel aLevel
                , string aIndent, string aHeader, LogDocDepth aDepth)
        {
            StringBuilder sb = new StringBuilder();
            // If the logger is not enabled for aLevel, formatting is skipped and the empty string
            // is returned. Logit then passes that empty string to logger.Log at the same level.
            if( !IdLibrary.WithinLoggerLevel(logger,aLevel) )
                return ("");
            // SHALLOW gives one line with no trailing newline. For example, Tester's fi3 with
            // indent "   " gives "   Tester: Logit with indent: mName='bbb', mGender='aaa', ...".
            // Every other depth falls through to the same multi-line block below, and each of its
            // lines ends in a newline.
            if( aDepth == LogDocDepth.SHALLOW )
            {
                sb.Append(aIndent + aHeader + " " + ToString());
                return(sb.ToString());
            }
            sb.AppendLine(aIndent + aHeader
                               + " FigureItem (" + aDepth.ToString() + "):");
            sb.AppendLine(aIndent + "    mName='" + mName
                               + "', mGender='" + mGender
                               + "', mUsFile='" + mUsFile + "'");
            sb.AppendLine(aIndent + "    mNatoFile='" + mNatoFile
                               + "', mSovFile='" + mSovFile
                               + "', mWpFile='" + mWpFile + "'");
            sb.AppendLine(aIndent + "    mOtherFile='" + mOtherFile + "'");
            sb.AppendLine(aIndent + "    End of FigureItem");
            return (sb.ToString());
        } // string LogitDetailToString()

        /// <summary>
        /// Serialize our members to an XML formatted string
        /// and return it.
        /// </summary>
        public string ToXML()
        {
            string retValue;
            try
            {
                // A new serializer is built on each call. Any failure is logged at Error and
                // rethrown wrapped in an Exception whose message is "ToXML", with the original
                // kept as InnerException.
                XmlSerializer serializer = new XmlSerializer(typeof(FigureItem));
                using (var sww = new Utf8StringWriter())
                {
                    serializer.Serialize(sww, this);
                    retValue = sww.ToString();
                }  // using()
            } 
            catch (Exception ex)
            {
                logger.Error( "ToXML: Exception '" + ex.ToString() + "'" );
                throw new Exception("ToXML",ex);
            }  // try/catch
            return( retValue );
        }  // string ToXML
        /// <summary>
        /// Deserialize a XML formatted string given as
        /// an argument, to our this object.
        /// </summary>
        public FigureItem FromXML(string xml)
        {
            FigureItem retValue = null;
            // A null or empty string returns null without throwing. ReadFile then passes that null
            // to Set, which throws and is caught, so an empty file makes ReadFile return false.
            if( xml != null && xml.Length > 0 )
            {
                try
                {
                    XmlSerializer deserializer
                        = new XmlSerializer(typeof(FigureItem));
                    StringReader sr = new StringReader(xml);
                    // The result is a new object and this instance is left unchanged. ReadFile is
                    // the path that copies loaded values into this.
                    retValue = (FigureItem)deserializer.Deserialize(sr);
                } catch (Exception ex)
                {
                    logger.Error( "FromXML: Got exception '" + ex.ToString() + "'" );
                    throw new Exception("FromXML",ex);
                }  // try/catch
            }
            return (retValue);
        } // FigureItem FromXML()
        /// <summary>
        /// Write our XML representation to given file name
        /// </summary>
        public bool WriteFile(string fileName)
        {
            bool retValue = true;
            try
            {
                // Failures from creating the file or from ToXML's rethrown exception are caught
                // here, logged at Info, and reported as false instead of propagating.
                StreamWriter sw = new StreamWriter(fileName);
                sw.Write( ToXML() );
                sw.Close();
            } catch (Exception ex)
            {
                logger.Info( "WriteFile: Got exception '" + ex.ToString() + "'" );
                return (false);
            }  // try/catch
            return (retValue);
        }  // WriteFile()

        public bool ReadFile(string fileName)
        {
            try
            {
                // A missing file, XML that FromXML rejects, or an empty file all end in the catch
                // and return false. Set only runs after a successful load, and Set(null) throws
                // before assigning anything, so on failure this object keeps its previous fields.
                StreamReader str = new StreamReader(fileName);
                string temp = str.ReadToEnd();
                str.Close();
                FigureItem loaded = FromXML(temp);
                Set(loaded);
            } catch (Exception ex)
            {
                logger.Info( "ReadFile: Got exception '" + ex.ToString() + "'" );
                return (false);
            }  // try/catch
            return (true);
        }  // ReadFile()

        /// <summary>
        /// Helper for testing
        /// </summary>
        public static bool Tester()
        {
            // BattleList.Tester uses the same file name in the working directory. Running both
            // testers replaces each other's output there.
            string workingFilename = "testFigure.xml";
            logger.Info("");
            logger.Info( "Tester:1:" );
            FigureItem fi1, fi2, fi3;
            try
            {
                // fi3 is copied from fi2 and then renamed, so fi2 keeps Name "aaa" while fi3 has
                // "bbb". This exercises the copy constructor's field-by-field copy.
                fi1 = new FigureItem();
                fi2 = BuildSample(1);
                fi3 = new FigureItem(fi2);
                fi3.NameValue = "bbb";
            } catch (Exception ex)
            {
                logger.Error( "Tester: Constructor test got ex: " + ex);
                return (false);
            }  // try/catch
            try
            {
                logger.Info( "Tester: ToStringP(fi2)=[" + ToStringP(fi2) + "]" );
                logger.Info("");
                fi2.Logit(LogLevel.Info,"","Tester: Logit without indent:",LogDocDepth.NONE);
                fi3.Logit(LogLevel.Info,"   ","Tester: Logit with indent:",LogDocDepth.SHALLOW);
            } catch (Exception ex)
            {
                logger.Error( "Tester: Logit test got ex: " + ex);
                return (false);
            }
            try
            {
                logger.Info("");
                // This is the round trip: fi2 (all "aaa") is written, then read back into the
                // default fi1. Success here means both calls returned true, and the values can be
                // checked in the logged fi1.
                if( ! fi2.WriteFile(workingFilename) )
                {
                    logger.Info("Tester: WriteFile(" + workingFilename + ") failed, returning false");
                    return(false);                    
                }
                if( ! fi1.ReadFile(workingFilename) )
                {
                    logger.Info("Tester: Read " + workingFilename + " failed, returning false");
                    return(false);
                }
                fi1.Logit(LogLevel.Info,"","Tester: Read " + workingFilename + ":",LogDocDepth.NONE);
            } catch (Exception ex)
            {
                logger.Error( "Tester: Read/Write test got ex: " + ex);
                return (false);
            }
            logger.Info("Tester: tests completed successfully");
            return (true);
        }
        /// <summary>
        /// Build a sample
        /// </summary>
        public static FigureItem BuildSample(int aValue)
        {
            logger.Info( "BuildSample: aValue='" + aValue.ToString() + "'" );
            string tmp1, tmp2, tmp3, tmp4, tmp5, tmp6, tmp7;
            FigureItem retValue;
            // Values 1, 2 and 3 set all seven fields to "aaa", "bbb" or "ccc". Any other value,
            // such as 0 or -1, gives an item with every field empty.
            if( aValue == 1 )
            {
                tmp1 = "aaa"; tmp2 = "aaa"; tmp3 = "aaa"; tmp4 = "aaa";
                tmp5 = "aaa"; tmp6 = "aaa"; tmp7 = "aaa";
                retValue = new FigureItem(tmp1,tmp2,tmp3,tmp4,tmp5,tmp6,tmp7);
            } else if( aValue == 2 )
            {
                tmp1 = "bbb"; tmp2 = "bbb"; tmp3 = "bbb"; tmp4 = "bbb";
                tmp5 = "bbb"; tmp6 = "bbb"; tmp7 = "bbb";
                retValue = new FigureItem(tmp1,tmp2,tmp3,tmp4,tmp5,tmp6,tmp7);
            } else if( aValue == 3 )
            {
                tmp1 = "ccc"; tmp2 = "ccc"; tmp3 = "ccc"; tmp4 = "ccc";
                tmp5 = "ccc"; tmp6 = "ccc"; tmp7 = "ccc";
                retValue = new FigureItem(tmp1,tmp2,tmp3,tmp4,tmp5,tmp6,tmp7);
            } else {
                retValue = new FigureItem();
            }
            return (retValue);
        }
        /// <summary>
        /// Make some fake updates
        /// </summary>
        public bool UpdateSample()
        {
            // Only the name changes. The result is always true, so callers that check it never see
            // a failure from this class.
            logger.Info( "UpdateSample:1: mName = bbb" );
            mName = "bbb";
            return (true);
        }
        /// <summary>
        /// CLASS_NAME holds the namespace-qualified type name, "OrcConquestLib.FigureItem". The
        /// logger is named after this class by GetCurrentClassLogger, so NLog rules can filter this
        /// class's output separately.
        /// </summary>
        public static string CLASS_NAME = typeof(FigureItem).ToString();
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        
    }  // public class FigureItem
}  // namespace
