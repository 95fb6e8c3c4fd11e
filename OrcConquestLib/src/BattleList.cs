using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using static OrcConquestLib.Utility;
using HexLib;
using WpfGameLib;
using static WpfGameLib.IdLibrary;
using NLog;

namespace OrcConquestLib
{
    /// <summary>
    /// Only TheListValue, CurIdxValue and HeaderValue go into the XML. Each BattleItem must itself
    /// be serializable by XmlSerializer.
    /// </summary>
    [Serializable]
    public class BattleList
    {
        private List<BattleItem> mTheList;
        private int mCurIdx;
        private string mHeader;
        public List<BattleItem> TheListValue
        {
            get { return mTheList; }
            set { mTheList = value; }
        }
        public int CurIdxValue
        {
            get { return mCurIdx; }
            set { mCurIdx = value; }
        }
        public string HeaderValue
        {
            get { return mHeader; }
            set { mHeader = value; }
        }
        /// <summary>
        /// Out-of-range reads return null and out-of-range writes are ignored, so this indexer
        /// never throws on a bad index.
        /// </summary>
        [XmlIgnore]
        public BattleItem this[int index]
        {
            get { return (index >= 0 && index < mTheList.Count ? mTheList[index] : null); }
            set { if (index >= 0 && index < mTheList.Count) mTheList[index] = value; }
        }
        public BattleList()
        {
            Reset();
        }
        /// <summary>
        /// Construct with given values. 
        /// </summary>
        public BattleList(List<BattleItem> aTheList, int aCurIdx, String aHeader)
        {
            // Each item is copied through the BattleItem copy constructor, so later changes to
            // aTheList's items do not reach this list. A null aTheList throws.
            Set(aTheList, aCurIdx, aHeader);
        }
        /// <summary>
        /// Construct from another item
        /// </summary>
        public BattleList(BattleList aItem)
        {
            Set(aItem);
        }
        // ------------------ Battle (Attacks) ------------------

        public BattleItem FindOrCreateBattle(Square aDefender, bool aAddToList)
        {
            // An existing battle for the defending square is returned as is. Otherwise a new one
            // is made, with every spy on the square added as a defender. With aAddToList false the
            // battle is not stored, so the next call makes another one with a fresh id.
            MyTupleIntInt ourSqRc = aDefender.ToSqRc();

            BattleItem retBattle = GetByDefenderSquare(ourSqRc);
            if (retBattle != null)
                return retBattle;
            // else, Add a new Battle for this square
            retBattle = AddAttackThisTurn(ourSqRc, aAddToList);

            // find the defenders and add them to the square
            foreach (SpyItem si in aDefender.Spies)
                retBattle.AddDefendingUnit(si.IdValue, si.SideValue, ourSqRc);

            return (retBattle);
        } // FindOrCreateBattle()

        /// <summary>
        /// Find the attack record for this defened square and add the attacker
        /// </summary>
        public bool? AddAttacker(SpyItem aAttacker, MyTupleIntInt aAtkSqRc, Square aDefSq)
        {
            MyTupleIntInt defSqRc = aDefSq.ToSqRc();
            // Null means no battle is recorded for that defending square. Otherwise the caller
            // gets BattleItem.AddAttacker's own result.
            BattleItem item = GetByDefenderSquare(defSqRc);
            // if Battle item unknown, return failure
            if (item == null)
                return null;

            return (item.AddAttacker(aAttacker, aAtkSqRc));
        }  // AddAttacker()
        
        /// <summary>
        /// Update the board for this turn as selected unit updated intention to attack
        /// </summary>
        public void UpdateAttack(Square ourSq, Square aDefSq, SpyItem aSelectedUnit)
        {
            MyTupleIntInt defSqRc = aDefSq.ToSqRc();
            BattleItem item = GetByDefenderSquare(defSqRc);
            if (item == null)
            {
                // A missing battle is created and stored here, with the square's spies as
                // defenders, so a first attack on a square always gets a battle.
                item = AddAttackThisTurn(aDefSq, true);

                // find the defenders and add them to the square
                foreach (SpyItem si in aDefSq.Spies)
                    item.AddDefendingUnit(si.IdValue, si.SideValue, defSqRc);
            }
            // Null is logged and nothing else happens. False removes the unit through
            // Work.Board.AttacksThisTurnL, which is this list only when this instance is the
            // board's list.
            bool? result = item.AddAttacker(aSelectedUnit, ourSq.ToSqRc());
            if( !result.HasValue )
            {
                logger.Error("UpdateAttack failed: " + ourSq.ToSqRc());
                return;
            }
            // if the add attacker failed, we're updating the record, so remove it
            if (result.Value == false )
                Work.Board.AttacksThisTurnL.RemoveAttackerByUnitId(aSelectedUnit.IdValue);
        }  // UpdateAttack()
        /// <summary>
        /// Find the attack letter for given unit id
        /// </summary>
        public char GetAttackLetterByUnitId(int aUnitId)
        {
            // Letters come from list position, so removing an earlier battle moves later battles
            // to new letters. For example, index 2 gives 'C'. A unit found in no battle gives '-'.
            for (int idx=0; idx < mTheList.Count; idx++)
            {
                if (mTheList[idx].HasUnitId(aUnitId))
                    return(GetAttackLetter(idx));
            }
            return ('-');
        }  // GetAttackLetterByUnitId()

        /// <summary>
        /// Clear out our list
        /// </summary>
        public void Clear()
        {
            // Only the items are cleared. mCurIdx and mHeader keep their values.
            mTheList.Clear();
        } // Clear()
        /// <summary>
        /// If we find this unit, it no longer attacks.
        /// remove the unit from our Battle, if the Battle becomes 
        /// empty, remove this Battle.
        /// </summary>
        public bool RemoveAttackerByUnitId(int aUnitId)
        {
            // The first battle holding the unit as attacker or defender is used, even when the
            // unit only defends there. A battle is dropped once it has no attackers left, even if
            // defenders remain.
            BattleItem item = GetByUnitId(aUnitId);
            if (item == null)
            {
                return (false);
            }
            if (item.RemoveAttacker(aUnitId))
            {
                if (item.GetUnitIds(BattleItem.RequestType.ATTACKER).Count < 1)
                {
                    mTheList.Remove(item);
                }
                return (true);
            }
            return (false);
        } // RemoveAttackerByUnitId()

        /// <summary>
        /// Find the Battle item with matching destination
        /// </summary>
        public BattleItem GetByDefenderSquare(MyTupleIntInt aSqRC)
        {
            // The first match wins. Only AddAttackThisTurn checks for an existing battle before
            // adding, so AddItem or the setters can still store two battles for one square.
            foreach (BattleItem bi in mTheList)
            {
                if (bi.HasDefenderSquare(aSqRC))
                {
                    return bi;
                }
            }
            return (null);
        }  // GetByDefenderSquare()
        /// <summary>
        /// Find the Battle item with matching destination
        /// </summary>
        public BattleItem GetByDefenderSquare(Square aDefender)
        {
            MyTupleIntInt aSqRC = aDefender.ToSqRc();
            return GetByDefenderSquare(aSqRC);
        }  // GetByDefenderSquare()
        /// <summary>
        /// Find the unit with matching id
        /// </summary>
        public BattleItem GetByUnitId(int aUnitId)
        {
            foreach (BattleItem bi in mTheList)
            {
                if (bi.HasAttackerId(aUnitId) || bi.HasDefenderId(aUnitId))
                {
                    return bi;
                }
            }
            return (null);
        } // GetByUnitId()

        /// <summary>
        /// Find the Battle item with matching destination
        /// </summary>
        public BattleItem GetBySquare(MyTupleIntInt aSqRc)
        {
            foreach (BattleItem bi in mTheList)
            {
                if (bi.HasSquare(aSqRc))
                {
                    return bi;
                }
            }
            return (null);
        }  // GetBySquare()
        /// <summary>
        /// Return one letter, for attack display, based on the given index
        /// </summary>
        private char GetAttackLetter(int aIdx)
        {
            // Indexes 0 to 25 map to 'A' to 'Z'. For example, 3 gives 'A' + 3 = 'D'. A negative
            // index gives '?', and 26 or more gives '+'.
            if (aIdx < 0) return ('?');
            if (aIdx > 25) return ('+');
            return (char)('A' + aIdx);
        } // GetAttackLetter()
        /// <summary>
        /// Add a new item with the given destination and so we have an
        /// appropriate Battle
        /// </summary>
        private BattleItem AddAttackThisTurn(Square aDefSq, bool aAddToList)
        {
            MyTupleIntInt aDefSqRC = aDefSq.ToSqRc();
            return AddAttackThisTurn(aDefSqRC, aAddToList);
        }  // AddAttackThisTurn()
        /// <summary>
        /// Add a new item with the given destination and so we have an
        /// appropriate Battle
        /// </summary>
        private BattleItem AddAttackThisTurn(MyTupleIntInt aDefSqRC, bool aAddToList)
        {
            // Checking for an existing battle first keeps one stored battle per defending square
            // on this path.
            BattleItem bi = GetByDefenderSquare(aDefSqRC);
            if (bi != null)
                return (bi);
            // else, go ahead and try to add
            bi = new BattleItem(aDefSqRC);
            // Work.GetNextId is called for every new battle, even one that is never added to the
            // list.
            bi.IdValue = Work.GetNextId();
            if( aAddToList )
                mTheList.Add(bi);
            return (bi);
        }  // AddAttackThisTurn()

        /// <summary>
        /// Reset member variables to initial state.
        /// </summary>
        public void Reset()
        {
            mTheList = new List<BattleItem>();
            // -1 means no current item, so GetCurrentItem returns null until mCurIdx is set.
            mCurIdx = -1;
            mHeader = "unused";
        } /* Reset() */
        /// <summary>
        /// Set our fields from given values
        /// </summary>
        public void Set(List<BattleItem> aTheList, int aCurIdx, String aHeader)
        {
            mTheList = new List<BattleItem>();
            foreach (BattleItem item in aTheList)
            {
                mTheList.Add(new BattleItem(item));
            }
            mCurIdx = aCurIdx;
            mHeader = aHeader;
        }

        /// <summary>
        /// Copy given item to our fields
        /// </summary>
        public void Set(BattleList aFrom)
        {
            // A fresh list is assigned before aFrom is read. A null aFrom therefore empties this
            // list and then throws, while mCurIdx and mHeader keep their values.
            mTheList = new List<BattleItem>();
            foreach (BattleItem item in aFrom.mTheList)
            {
                mTheList.Add(new BattleItem(item));
            }
            mCurIdx = aFrom.mCurIdx;
            mHeader = aFrom.mHeader;
        }

        /// <summary>
        /// Add the given item to our list
        /// </summary>
        public void AddItem(BattleItem item)
        {
            // The list holds a copy, so later changes to the caller's item are not seen. No check
            // is made for an existing battle on the same square.
            BattleItem copyOfItem = new BattleItem(item);
            mTheList.Add(copyOfItem);
        }
        /// <summary>
        /// Get the number of items in our list
        /// </summary>
        public int GetCount()
        {
            return (mTheList.Count);
        }  // GetCount()
        /// <summary>
        /// Return the item at position idx in the list.
        /// </summary>
        public BattleItem GetItem(int idx)
        {
            if (idx < 0 || idx >= mTheList.Count)
            {
                return (null);
            }
            return (mTheList[idx]);
        }
        /// <summary>
        /// Remove the item at index position aIdx
        /// </summary>
        public bool RemoveAt( int aIdx )
        {
            if( (aIdx < 0) || (aIdx >= GetCount()) )
                return (false);
            // mCurIdx is not adjusted, so after a removal it can point at a different item or past
            // the end.
            mTheList.RemoveAt(aIdx);
            return (true);
        }  // RemoveAt()
        /// <summary>
        /// Enumerate through our list from first to last
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // This yields the live list. Adding or removing items while enumerating makes List's
            // enumerator throw InvalidOperationException.
            foreach( var i in mTheList )
            {
                yield return i;
            }
        }  // IEmumerator

        /// <summary>
        /// Find the given id our list, returning index when/if found.
        /// </summary>
        public int FindId(int aValue)
        {
            // Gives the index of the first item with this id, or -1 when none matches.
            for (int idx = 0; idx < mTheList.Count; idx++)
            {
                if (mTheList[idx].IdValue == aValue)
                    return (idx);
            }
            return (-1);
        }  // FindId()

        public BattleItem GetId(int aValue)
        {
            foreach (BattleItem item in mTheList)
            {
                if (item.IdValue == aValue)
                    return (item);
            }
            return (null);
        }  // GetId()

        public BattleItem GetCurrentItem()
        {
            // Any mCurIdx outside the list, including -1 from Reset, returns null instead of
            // throwing.
            if( mCurIdx < 0
               || mCurIdx >= mTheList.Count )
                return (null);
            return (mTheList[mCurIdx]);
        }  // GetCurrentItem()

        /// <summary>
        /// Print our contents to a string
        /// </summary>
        public static string ToStringP(BattleList aValue)
        {
            if (aValue == null)
                return ("null");
            return (aValue.ToString());
        }  // ToStringP()
        public override string ToString()
        {
            // Only the item count is printed here. Use LogitDetailToString to see the items.
            return ("mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")")
                + ", mCurIdx=" + mCurIdx
                + ", mHeader='" + mHeader + "'");
        } // ToString()
        /// <summary>
        /// Print/log our values.
        /// </summary>
        public void Logit(LogLevel aLevel, String aIndent, String aHeader, LogDocDepth aDepth)
        {
            string st;
            st = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel,st);
        }
        /// <summary>
        /// Print/log our values.
        /// </summary>
        public string LogitDetailToString(LogLevel aLevel
                , string aIndent, string aHeader, LogDocDepth aDepth)
        {
            StringBuilder sb = new StringBuilder();
            int i;

            if( !IdLibrary.WithinLoggerLevel(logger,aLevel) )
                return ("");
            if( aDepth == LogDocDepth.SHALLOW )
            {
                sb.Append(aIndent + aHeader
                         + " BattleList. CurIdx=" + mCurIdx
                         + ", item count=" + mTheList.Count + ":");
                return (sb.ToString());
            }
            sb.AppendLine();
            sb.AppendLine(aIndent + aHeader
                         + " BattleList. CurIdx=" + mCurIdx 
                         + ", item count=" + mTheList.Count
                         + " (" + aDepth.ToString() + "):");
            // Each item is logged one level shallower: NONE stays NONE, DEEP becomes TERSE and
            // TERSE becomes SHALLOW. Any other depth prints "unknown" for each item.
            for( i=0;i < mTheList.Count; i++)
            {
                string tmp;
                switch(aDepth)
                {
                    case LogDocDepth.NONE:
                        tmp = mTheList[i].LogitDetailToString(aLevel,aIndent+"    ","[" + i + "]:",aDepth);
                        break;
                    case LogDocDepth.DEEP:
                        tmp = mTheList[i].LogitDetailToString(aLevel,aIndent+"    ","[" + i + "]:",LogDocDepth.TERSE);
                        break;
                    case LogDocDepth.TERSE:
                        tmp = mTheList[i].LogitDetailToString(aLevel, aIndent + "    ", "[" + i + "]:", LogDocDepth.SHALLOW);
                        break;
                    default:
                        tmp = "unknown";
                        break;
                }
                sb.AppendLine( tmp );
            }  // for loop through our list
            sb.AppendLine(aIndent + "        mHeader='" + mHeader+ "'");
            // Unlike FigureItem, the deep form ends without a trailing newline.
            sb.Append(aIndent + "    End of BattleList");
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
                XmlSerializer serializer = new XmlSerializer(typeof(BattleList));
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
        public BattleList FromXML(string xml)
        {
            // Returns a new list and never changes this one. Null or empty input returns null
            // without throwing.
            BattleList retValue = null;
            if( xml != null && xml.Length > 0 )
            {
                try
                {
                    XmlSerializer deserializer
                        = new XmlSerializer(typeof(BattleList));
                    StringReader sr = new StringReader(xml);
                    retValue = (BattleList)deserializer.Deserialize(sr);
                } catch (Exception ex)
                {
                    logger.Error( "FromXML: Got exception '" + ex.ToString() + "'" );
                    throw new Exception("FromXML",ex);
                }  // try/catch
            }
            return (retValue);
        } // BattleList FromXML()
        /// <summary>
        /// Write our XML representation to given file name
        /// </summary>
        public bool WriteFile(string fileName)
        {
            bool retValue = true;
            try
            {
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
                StreamReader str = new StreamReader(fileName);
                string temp = str.ReadToEnd();
                str.Close();
                // An empty file makes FromXML return null. Set(null) then empties mTheList before
                // throwing, so a false return can leave this list emptied.
                BattleList loaded = FromXML(temp);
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
            // This is the same file name FigureItem.Tester uses, so running both tests overwrites
            // the other's output.
            string workingFilename = "testFigure.xml";
            BattleItem item1, item2, item3;
            BattleList list1, list2;
            int fidx;
            try
            {
                logger.Info("");
                // A current index of 2 on an empty list means GetCurrentItem returns null until
                // there are at least three items.
                list1 = new BattleList(new List<BattleItem>(), 2, "bbb");
                item1 = BattleItem.BuildSample(1);
                list1.AddItem(item1);
                logger.Info("Tester:2: 1 item list string=["+list1.ToString()+"]");

                list2 = new BattleList(list1);
                item2 = BattleItem.BuildSample(2);
                list2.AddItem(item2);
                item3 = BattleItem.BuildSample(3);
                list2.AddItem(item3);
                list2.Logit(LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.NONE);
            } catch (Exception ex)
            {
                logger.Error( "Tester: Build list section got ex: " + ex);
                return (false);
            }  // try/catch section
            try
            {
                list2.Logit(LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.NONE);
                // Finding id 0 counts as a failure, so the test relies on sample items never
                // having id 0.
                fidx = list2.FindId(0);
                if (fidx >= 0)
                {
                    logger.Info("Tester: FindName(unused) succeeded, returning false");
                    return (false);
                }
                // On an empty list the indexer returns null and .IdValue throws. The catch below
                // reports that as false.
                fidx = list2.FindId(list2[0].IdValue);
                if (fidx < 0)
                {
                    logger.Info("Tester:5: FindName(list2[0].NameValue) failed, returning false");
                    return (false);
                }
                if (!list2.RemoveAt(fidx))
                {
                    logger.Info("Tester:6: list2.RemoveAt(" + fidx + ") failed, returning false");
                    return (false);
                }
                list2.Logit(LogLevel.Info, "", "Tester: After remove, list2:", LogDocDepth.SHALLOW);
            } catch (Exception ex)
            {
                logger.Error( "Tester: Build list section got ex: " + ex);
                return (false);
            }  // try/catch section 2
            try
            {
                if (!list2.WriteFile(workingFilename))
                {
                    logger.Info("Tester:7: list2 WriteFile(" + workingFilename + ") failed, returning false");
                    return (false);
                }
                // Reading replaces list1's one item with list2's remaining contents.
                if (!list1.ReadFile(workingFilename))
                {
                    logger.Info("Tester:8: ReadFile(" + workingFilename + ") failed, returning false");
                    return (false);
                }
                list1.Logit(LogLevel.Info, "", "Tester:9: Read " + workingFilename + ":", LogDocDepth.NONE);
            } catch (Exception ex )
            {
                logger.Error( "Tester: Read/Write list section got ex: " + ex);
                return (false);
            }

            return (true);
        }
        /// <summary>
        /// Build a sample local setup (kludge for testing/demo)
        /// </summary>
        public static BattleList BuildSample(int aValue)
        {
            BattleItem tmpItem;
            // Every sample list has current index 1 and header "aaa". Its three items come from
            // the same sample value, so they may share ids, and FindId then returns only the
            // first.
            BattleList retValue = new BattleList(new List<BattleItem>(), 1, "aaa");

            if( aValue == 1 || aValue == 2 || aValue == 3 )
            {
                tmpItem = BattleItem.BuildSample(aValue);
                retValue.AddItem(tmpItem);
                tmpItem = BattleItem.BuildSample(aValue);
                retValue.AddItem(tmpItem);
                tmpItem = BattleItem.BuildSample(aValue);
                retValue.AddItem(tmpItem);
            } else // garbage
            {
                tmpItem = BattleItem.BuildSample(-1);
                retValue.AddItem(tmpItem);
                tmpItem = BattleItem.BuildSample(-1);
                retValue.AddItem(tmpItem);
                tmpItem = BattleItem.BuildSample(-1);
                retValue.AddItem(tmpItem);
            }
            return (retValue);
        } // BuildSample()
        /// <summary>
        /// Modify our fields, do some qualitative tests for sanity
        /// </summary>
        public bool UpdateSample()
        {
            logger.Trace("UpdateSample:1:");
            foreach (BattleItem item in mTheList)
            {
                if (!item.UpdateSample())
                    return (false);
            }
            return (true);
        } // UpdateSample()

        public void RemoveBadAttacks()
        {
            // Walking from the end lets RemoveAt run without skipping the item that would shift
            // into the freed slot. Remaining battles may get new letters.
            for (int idx = mTheList.Count - 1; idx >= 0; idx--)
            {
                if (!mTheList[idx].PredictAttack())
                {
                    mTheList.RemoveAt(idx);
                }
            } // for loop through all items

        }  // RemoveBadAttacks()

        /// <summary>
        /// Helper to support GUI display, returning true/false  if/if not unit is attacking this squre
        /// </summary>
        public bool IsUnitIdAttacking(int aId)
        {
            // This depends on '-' being returned only for units found in no battle. A unit in
            // battle 27 or later gets '+' and still counts as attacking.
            return (GetAttackLetterByUnitId(aId) == '-' ? false : true);
        }  // IsUnitIdAttacking()
        public static string CLASS_NAME = typeof(BattleList).ToString();
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }  // public class BattleList
}  // namespace
