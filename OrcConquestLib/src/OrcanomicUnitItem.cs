/*
 * Models an economic unit on the hex board (a generator, factory or storage facility) that holds
 * counted commodities and is linked by row/column points to the hexes it takes input from and
 * sends output to. Its lookups for commodity names, output types and image keys go through the
 * shared Utility.mSubL list of SubTypeDetails. Drawing builds a WPF Grid around the unit's spy
 * image: CreateIoArrowList first turns Inputs and Outputs into arrow rectangles held in
 * IoRectangles, then CreateOrcaStatGrid lays out rows and columns and adds those arrows plus
 * attack, problem, storage-count and HP overlays. The grid is wrapped in a
 * SpriteAnimatedSequenceImage stored in ImageRect. Contents is changed through AddUpdateContents,
 * and Errmsg controls the problem icon and the text summaries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using NLog;
using System.Windows.Shapes;
using WpfGameLib;
using HexLib;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Text;

namespace OrcConquestLib
{
    [Serializable]
    public class OrcanomicUnitItem : SpyItem
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kind of facility this unit is. The GEN_, FAC_ and STOR_ name prefixes are what
        /// IsGenerator, IsFactory and IsStorageUnit test, so renaming a member changes how it is
        /// classified. NORMAL and ERROR have none of these prefixes.
        /// </summary>
        public enum UnitSubType { GEN_FARM, GEN_LOG,  FAC_BREAD, FAC_LUMBER, STOR_ALL, STOR_FOOD, STOR_LOG, STOR_BREAD, STOR_LUMBER, NORMAL, ERROR };

        /// <summary>
        /// Each *_STR value is a key for an image resource, and the matching *_URI is the packed
        /// image file for that key.
        /// </summary>
        public const string GEN_FARM_STR = "spgenFarm01";
        public const string GEN_FARM_URI = "pack://application:,,,/Images/Orcanomics/spgenFarm01.png";
        public const string GEN_LOG_STR = "spgenLog01";
        public const string GEN_LOG_URI = "pack://application:,,,/Images/Orcanomics/spgenLog01.png";
        public const string STOR_FOOD_STR = "spstorFood01";
        public const string STOR_FOOD_URI = "pack://application:,,,/Images/Orcanomics/spstorFood01.png";
        public const string STOR_BREAD_STR = "spstorBread01";
        public const string STOR_BREAD_URI = "pack://application:,,,/Images/Orcanomics/spstorBread01.png";
        public const string FAC_BREAD_STR = "spFacBread01";
        public const string FAC_BREAD_URI = "pack://application:,,,/Images/Orcanomics/spFacBread01.png";
        public const string STOR_WOOD_STR = "spstorWood01";
        public const string STOR_WOOD_URI = "pack://application:,,,/Images/Orcanomics/spstorWood01.png";
        public const string FAC_LUMBER_STR = "spFacLumber01";
        public const string FAC_LUMBER_URI = "pack://application:,,,/Images/Orcanomics/spFacLumber01.png";
        public const string STOR_LUMBER_STR = "spstorLumber01";
        public const string STOR_LUMBER_URI = "pack://application:,,,/Images/Orcanomics/spstorLumber01.png";
        public const string STOR_STR = "spstorage01";
        public const string STOR_URI = "pack://application:,,,/Images/Orcanomics/spstorage01.png";

        public const string ERROR_STR = "error";

        /// <summary>
        /// Arrow image keys: "spi" names are input arrows and "spo" names are output arrows, with
        /// the compass suffix chosen by InpArrowDirToFormat or OutArrowDirToFormat. The "q" arrow
        /// is used only for direction codes outside 0..5.
        /// </summary>
        public const string ARROW_INW_STR = "spiarrownw";
        public const string ARROW_INW_URI = "pack://application:,,,/Images/Orcanomics/spiarrownw.png";
        public const string ARROW_ONW_STR = "spoarrownw";
        public const string ARROW_ONW_URI = "pack://application:,,,/Images/Orcanomics/spoarrownw.png";
        public const string ARROW_QNW_STR = "spqarrownw";
        public const string ARROW_QNW_URI = "pack://application:,,,/Images/Orcanomics/spqarrownw.png";

        public const string ARROW_INE_STR = "spiarrowne";
        public const string ARROW_INE_URI = "pack://application:,,,/Images/Orcanomics/spiarrowne.png";
        public const string ARROW_ONE_STR = "spoarrowne";
        public const string ARROW_ONE_URI = "pack://application:,,,/Images/Orcanomics/spoarrowne.png";

        public const string ARROW_ISE_STR = "spiarrowse";
        public const string ARROW_ISE_URI = "pack://application:,,,/Images/Orcanomics/spiarrowse.png";
        public const string ARROW_OSE_STR = "spoarrowse";
        public const string ARROW_OSE_URI = "pack://application:,,,/Images/Orcanomics/spoarrowse.png";

        public const string ARROW_IE_STR = "spiarrowe";
        public const string ARROW_IE_URI = "pack://application:,,,/Images/Orcanomics/spiarrowe.png";
        public const string ARROW_OE_STR = "spoarrowe";
        public const string ARROW_OE_URI = "pack://application:,,,/Images/Orcanomics/spoarrowe.png";

        public const string ARROW_IW_STR = "spiarroww";
        public const string ARROW_IW_URI = "pack://application:,,,/Images/Orcanomics/spiarroww.png";
        public const string ARROW_OW_STR = "spoarroww";
        public const string ARROW_OW_URI = "pack://application:,,,/Images/Orcanomics/spoarroww.png";

        public const string ARROW_ISW_STR = "spiarrowsw";
        public const string ARROW_ISW_URI = "pack://application:,,,/Images/Orcanomics/spiarrowsw.png";
        public const string ARROW_OSW_STR = "spoarrowsw";
        public const string ARROW_OSW_URI = "pack://application:,,,/Images/Orcanomics/spoarrowsw.png";

        public const string WARN_STR = "warn";
        public const string WARN_URI = "pack://application:,,,/Images/Orcanomics/warn.png";
        public const string PROBLEM_STR = "problem";
        public const string PROBLEM_URI = "pack://application:,,,/Images/Orcanomics/problem.png";
        /// <summary>
        /// Not written by the XmlSerializer; after deserialization this list is only the empty one
        /// made by the parameterless constructor until CreateIoArrowList fills it again.
        /// </summary>
        [XmlIgnore] public List<Rectangle> IoRectangles; //!< All arrows that point to or from this unit
        /// <summary>
        /// Each point holds the linked hex as X = column and Y = row, as SetInpOut builds them.
        /// </summary>
        public List<SerializablePoint> Inputs { get; set; } //!< Where this unit gets its content
        public List<SerializablePoint> Outputs { get; set; } //!< Where this unit puts its contents

        public UnitSubType SubTypeValue; //!< Which commodity this unit produces, stores or processes
        
        public List<OrcaTypeCount> Contents { get; set; } //!< The [Orcanomic Unit]'s contents, which are measured in multiple types and counts of Orcanomic items
       
        /// <summary>
        /// Copied by Set along with the other state.
        /// </summary>
        public bool ProducedThisTurn { get; set; }

        /// <summary>
        /// Longer form of the problem text. Errmsg is the short form shown in ToString,
        /// GetShortSummary and, when non-empty, as the problem icon.
        /// </summary>
        public string FullErrmsg { get; set; }
        public string Errmsg { get; set; }

        /// <summary>
        /// Parameterless form, needed by XML deserialization. It defaults the kind to GEN_FARM and
        /// leaves every list empty rather than null.
        /// </summary>
        public OrcanomicUnitItem() : base()
        {
            SubTypeValue = UnitSubType.GEN_FARM;
            Inputs = new List<SerializablePoint>();
            Outputs = new List<SerializablePoint>();
            Contents = new List<OrcaTypeCount>();
            IoRectangles = new List<Rectangle>();
            ProducedThisTurn = false;
            Errmsg = string.Empty;
            FullErrmsg = string.Empty;
        }

        public OrcanomicUnitItem(UnitSubType aSubTypeValue) : base()
        {
            SubTypeValue = aSubTypeValue;
            Inputs = new List<SerializablePoint>();
            Outputs = new List<SerializablePoint>();
            Contents = new List<OrcaTypeCount>();
            IoRectangles = new List<Rectangle>();
            ProducedThisTurn = false;
            Errmsg = string.Empty;
            FullErrmsg = string.Empty;
        }
        /// <summary>
        /// Copy constructor; all copying is done by Set.
        /// </summary>
        public OrcanomicUnitItem(OrcanomicUnitItem aItem) : base()
        {
            Set(aItem);
        }
        /// <summary>
        /// Copies this unit's own state from aItem and then calls base.Set for the inherited state.
        /// Inputs and Outputs are rebuilt as new lists, so adding to or clearing the copy's lists
        /// does not touch aItem's lists. A null or empty source list gives an empty list.
        /// </summary>
        public void Set(OrcanomicUnitItem aItem)
        {
            SubTypeValue = aItem.SubTypeValue;
            Inputs = new List<SerializablePoint>();
            if (aItem.Inputs != null && aItem.Inputs.Count > 0)
            {
                Inputs.AddRange(aItem.Inputs);
            }
            Outputs = new List<SerializablePoint>();
            if (aItem.Outputs != null && aItem.Outputs.Count > 0)
            {
                Outputs.AddRange(aItem.Outputs);
            }
            Contents = new List<OrcaTypeCount>();
            foreach (OrcaTypeCount otc in aItem.Contents)
            {
                Contents.Add(otc);
            }
            this.ProducedThisTurn = aItem.ProducedThisTurn;

            this.Errmsg = aItem.Errmsg;
            this.FullErrmsg = aItem.FullErrmsg;
        
            IoRectangles = new List<Rectangle>();
            if (aItem.IoRectangles != null && aItem.IoRectangles.Count > 0)
            {
                foreach (Rectangle ir in aItem.IoRectangles)
                {
                    // The original rectangle is added, not a copy, so a WPF element can end up
                    // shared by two units; PlaceArrow detaches it from its old grid before reusing
                    // it.
                    this.IoRectangles.Add(ir);
                }
            }

            base.Set(aItem);
        }
        /// <summary>
        /// Builds a copy of aItem and draws it on aCanvas at aPt. The arrow list has to be made
        /// before CreateOrcaStatGrid, because AddSupportIcons places whatever IoRectangles holds at
        /// that moment. DoAttack is set again after Set and after the grid is built. The sprite
        /// name uses aItem's id, which is read before Set runs.
        /// </summary>
        public OrcanomicUnitItem(RectCanvas aCanvas, int aRow, int aCol, OrcanomicUnitItem aItem, Point aPt, int aZoomLevel) 
        {
            int unitId = aItem.IdValue;
            this.Set(aItem);

            this.IoRectangles = CreateIoArrowList(aRow, aCol, aZoomLevel, this.IdValue);
            Grid gr = CreateOrcaStatGrid(this, SpyItem.StatContents.BASIC, aZoomLevel, aCanvas);
            this.DoAttack = aItem.DoAttack;

            string arrowAnim;
            string arrowName = "arrow_" + unitId.ToString();

            Rectangle newRect = RectCanvas.CreateImageRectangle(gr, arrowName, arrowName);

            ImageRect = new SpriteAnimatedSequenceImage(newRect);

            ImageRect.AddAnimationToCanvas(aCanvas, ImageRect.Name, aPt.X, aPt.Y,10,out arrowAnim);
        }

        /// <summary>
        /// Works out the two state flags and passes them to the static overload. Low movement means
        /// less than a quarter of the maximum remains. For example, with MaxMovePoints 8 the limit
        /// is 2, so 1.5 points left counts as low.
        /// </summary>
        public override string GetUnitFormat(int aZoomLevel)
        {
            UnitSubType unitSubType = this.SubTypeValue;

            bool attacking = Utility.Work.Board.AttacksThisTurnL.IsUnitIdAttacking(this.IdValue);
            bool lowMove = (this.MovePoints < 0.25 * this.MaxMovePoints);
            return GetUnitFormat(this.SideValue, this.UnType, unitSubType, aZoomLevel, attacking, lowMove);
        }
        /// <summary>
        /// Returns the resource key for the unit's icon. Unit types that are not economic are
        /// passed on to the global settings. For economic units, only GREEN depends on zoom: below
        /// level 4 the ORCANOMIC type always gets the gear icon, and other types get an attacking,
        /// low-move or ready icon in that order of priority. At level 4 and above the icon comes
        /// from the subtype details. The other sides get one fixed key each, and sides not listed
        /// get the grey key.
        /// </summary>
        public static string GetUnitFormat(Utility.Side aSide, UnitType aUnType, UnitSubType aSubType, int aZoomLevel, bool aIsAttacking, bool aHasLittleMove)
        {
            if ( !IsEconomicUnit(aUnType) )
            {
                return Utility.mAllSettings.GetUnitFormat(aSide, aUnType, aZoomLevel, aIsAttacking, aHasLittleMove);
            }    


            // Return the icon to use (as a string reference to a dictionary resource) based on the type of unit this is.
            string iconStr;
            switch (aSide)
            {
                case Utility.Side.GREEN:
                    {

                        
                        if (aZoomLevel < 4)
                        {
                            if (aUnType == UnitType.ORCANOMIC)
                            {
                                iconStr = "grngearready";
                            }
                            else if (aIsAttacking)
                            {
                                iconStr = "yelready";
                            }
                            else if (aHasLittleMove)
                            {
                                iconStr = "redready";
                            }
                            else
                            {
                                iconStr = "grnready";
                            }
                        }
                        else
                        {
                            iconStr = GetSubTypeFormat(aSubType);
                        }

                        break;
                    }
                case Utility.Side.WHITE:
                    iconStr = "whtready";
                    break;
                case Utility.Side.BLACK:
                    iconStr = "blkready";
                    break;
                case Utility.Side.PURPLE:
                    iconStr = "purready";
                    break;
               
                default:
                    iconStr = "gryready";
                    break;
            }
            return iconStr;
        }

        /// <summary>
        /// Debug text. It shows input and output counts only, where GetShortSummary shows their
        /// locations.
        /// </summary>
        public override string ToString()
        {
            string contentsStr = GetContentsDesc();

            string retVal = "Orca: Type=" + this.UnType.ToString() + ", Sub=" + SubTypeValue.ToString() + ", Inp Cnt=" + Inputs.Count.ToString()+", Out Cnt="+Outputs.Count.ToString() + ", Contents="+ contentsStr;

            if ( !string.IsNullOrEmpty(this.Errmsg))
            {
                retVal += ", Err: " + this.Errmsg;
            }    

            return retVal;
        }
        /// <summary>
        /// Returns NORMAL for every instance, whatever SubTypeValue holds.
        /// </summary>
        public override OrcanomicUnitItem.UnitSubType GetUnitSubType()
        {
            return UnitSubType.NORMAL;
        }

        /// <summary>
        /// Finds the details entry for the subtype and returns the IdName of its bitmap. When the
        /// subtype has no entry it returns ERROR_STR, so the caller always gets a key.
        /// </summary>
        public static string GetSubTypeFormat(OrcanomicUnitItem.UnitSubType aUnitSubType)
        {
            SubTypeDetails std = Utility.mSubL.Find(x => x.SType == aUnitSubType);
            if (std == null)
            {
                return OrcanomicUnitItem.ERROR_STR;
            }
            return std.Bmp.IdName;
        }
        /// <summary>
        /// One-line status text: owner and kind, HP, identity name, first input and output
        /// location, a contents digest, and the short problem text when there is one.
        /// </summary>
        public override string GetShortSummary()
        {
            string unStr = GetAgentTypeString();  //1
            string hpStr = "HP: " + this.HitPoints.ToString();  //2
            string idName = GetIdentName();  //3

            string inputStr = GenIoStr(this.Inputs);  //4
            string outputStr = GenIoStr(this.Outputs); // 5         
            string contentsStr = GetContentsDesc(); // 6           

            string retVal = unStr + " '" + idName + "'  - " + hpStr + ", Inp=" + inputStr + ", Out=" + outputStr + ", Contents=" + contentsStr;
            if (!string.IsNullOrEmpty(this.Errmsg))
            {
                retVal += ", Prob: " + this.Errmsg;
            }

            return retVal;
        }

        public string GenIString()
        {
            return GenIoStr(this.Inputs);
        }
        public string GenOString()
        {
            return GenIoStr(this.Outputs);
        }
        public string GenOName()
        {
            return GenIoName(this.Outputs);
        }
        /// <summary>
        /// Describes the unit at the first point in the list by its commodity name and location.
        /// Any other points are only counted: three points with the first at row 4, column 7 give
        /// "&lt;name&gt;[R4, C7]  (+2)". If no unit is found at the first point, the text is
        /// "unknown at ..." whatever the number of points.
        /// </summary>
        private string GenIoName(List<SerializablePoint> aPoints)
        {
            if (aPoints == null || aPoints.Count < 1)
            {
                return "none";
            }

            // The board lookup takes row then column, so Y is passed before X.
            OrcanomicUnitItem oi = Utility.Work.Board.GetFirstOrcaUnit(aPoints[0].Y,aPoints[0].X);
            string subTypeStr;
            if (oi == null)
            {
                return "unknown at [R" + aPoints[0].Y.ToString() + ", C" + aPoints[0].X.ToString()+"] ";
            }
            else
            {
                subTypeStr = GetUnitSubTypeName(oi.SubTypeValue);
            }    

            if (aPoints.Count == 1)
            {
                return subTypeStr + " at [R" + aPoints[0].Y.ToString() + ", C" + aPoints[0].X.ToString() + "]";
            }

            return subTypeStr + "[R" + aPoints[0].Y.ToString() + ", C" + aPoints[0].X.ToString() +  "]  (+" + (aPoints.Count - 1).ToString()+")";
        }
        /// <summary>
        /// Same shape as GenIoName but with locations only and no board lookup. For example, two
        /// points starting at row 3, column 5 give "[R3, C5] (+1)", and a null or empty list gives
        /// "none".
        /// </summary>
        private string GenIoStr(List<SerializablePoint> aPoints)
        {
            if (aPoints == null || aPoints.Count < 1)
            {
                return "none";
            }

            if (aPoints.Count == 1)
            {
                return "[R" + aPoints[0].Y.ToString() + ", C" + aPoints[0].X.ToString() + "]";
            }

            return "[R" + aPoints[0].Y.ToString() + ", C" + aPoints[0].X.ToString() + "] (+" + (aPoints.Count - 1).ToString() + ")";
        }
        /// <summary>
        /// While the unit is unidentified, neither owner nor kind is shown. Once identified, a side
        /// with no player falls back to the name "Unknown".
        /// </summary>
        public override string GetAgentTypeString()
        {
            if (this.IdentLevel != SpyItem.IdentificationLevel.UNIDENTIFIED)
            {
                string playerStr = Utility.Work.mAlliances.GetPlayerFromSide(this.SideValue)?.NameValue ?? "Unknown";

                return playerStr + " - " +GetUnitSubTypeName(this.SubTypeValue);
            }

            return "Unknown Side unit";
        }
        /// <summary>
        /// Commodity name for the subtype, taken from the shared details list.
        /// </summary>
        public static string GetUnitSubTypeName(OrcanomicUnitItem.UnitSubType unType)
        {
            string commName = SubTypeDetails.SubTypeToCommodityName(Utility.mSubL, unType);
            return commName;
        }
        /// <summary>
        /// Returns null when the subtype has no entry in Utility.mSubL.
        /// </summary>
        public SubTypeDetails GetSubDetails()
        {
           return Utility.mSubL.Find(x => x.SType == this.SubTypeValue);
        }
        /// <summary>
        /// By default both lists are cleared first, so the unit ends with at most one input and one
        /// output. Pass aClear false to append instead. Each null square is skipped, so a call can
        /// set only one side. Points are stored as (column, row).
        /// </summary>
        internal void SetInpOut(Square aInp, Square aOut,bool aClear = true)
        {
            if (aClear)
            {
                Outputs.Clear();
                Inputs.Clear();
            }

            if (aOut != null)
            {
                Outputs.Add(new SerializablePoint(aOut.Col,aOut.Row));
            }
            if ( aInp != null)
            {
                Inputs.Add(new SerializablePoint(aInp.Col, aInp.Row));
            }            
        }
        /// <summary>
        /// Rebuilds ImageRect from a new stat grid that has no canvas, and names the rectangle
        /// after the unit id. Always returns true.
        /// </summary>
        public override bool FillSprite(string aPrefix, int aRow, int aCol, SpyItem.StatContents aStatContents, int aZoomLevel)
        {
            string idName = this.GetIdentFigure();
            Utility.Side side = this.GetIdentSide();
            int experience = this.GetIdentExperience();

            var img = SpyItem.GetSpyImage(idName, aZoomLevel, side);

            Grid gr = OrcanomicUnitItem.CreateOrcaStatGrid(this, aStatContents, aZoomLevel, null);

            string rectName = "orca_" + this.IdValue.ToString();
            Rectangle newRect = RectCanvas.CreateImageRectangle(gr, rectName, rectName);

            ImageRect = new SpriteAnimatedSequenceImage(newRect);

            return true;
        }

        /// <summary>
        /// Creates the unit's spy image and builds the grid around it with the overload below.
        /// </summary>
        public static Grid CreateOrcaStatGrid(OrcanomicUnitItem aOi, SpyItem.StatContents aStatContents, int aZoomLevel, RectCanvas aGc)
        {
            Rectangle spyImageRect = aOi.CreateSpyImage();

            return CreateOrcaStatGrid(aOi, spyImageRect, aStatContents, aZoomLevel, aGc);
        }
        /// <summary>
        /// Lays out the stat grid, sets its size to the total computed for its rows and columns,
        /// and puts the spy image in row 2 from the start column across the image's columns. The
        /// selection icon is added unless the specialty text is "NONE" or "UNKNOWN". Overlays are
        /// added last so they draw above the image.
        /// </summary>
        public static Grid CreateOrcaStatGrid(OrcanomicUnitItem aOi, Rectangle aSpyImageRect,SpyItem.StatContents aStatContents,int aZoomLevel, RectCanvas aGc)
        {
            int spyStatHeight;
            int spyStatWidth;
            int spyStartCol;
            int spyColumnSpan;

            Grid gr = new Grid() { Name = "gr2" };

            CreateStatRowsColumns(gr, aStatContents, (int)aSpyImageRect.Height, (int)aSpyImageRect.Width, out spyStatHeight, out spyStatWidth, out spyStartCol, out spyColumnSpan);

            gr.Height = spyStatHeight;  // Height
            gr.Width = spyStatWidth;    // Width

            gr.Children.Add(aSpyImageRect);
            Grid.SetRow(aSpyImageRect, 2);
            Grid.SetColumn(aSpyImageRect, spyStartCol);
            Grid.SetColumnSpan(aSpyImageRect, spyColumnSpan);

            string specStr = aOi.GetSpecialtyString();
            if (specStr != "NONE" && specStr != "UNKNOWN")
            {
                SpyItem.AddSelectionIcon(gr, spyStatWidth, spyStatHeight, aZoomLevel, gr.ColumnDefinitions.Count, gr.RowDefinitions.Count, 1);
            }

            AddSupportIcons(aOi, aStatContents, aZoomLevel, spyStartCol, spyColumnSpan, gr, aGc);

            return gr;
        }

        /// <summary>
        /// Adds overlays in order: every arrow in IoRectangles, an attack icon if the board's
        /// attack list has this unit, then either a storage count or a problem icon, and finally an
        /// HP line for HIGH detail. Storage units never get the problem icon, and their count is
        /// shown only at zoom 3 or higher.
        /// </summary>
        private static void AddSupportIcons(OrcanomicUnitItem aOi, SpyItem.StatContents aStatContents, int aZoomLevel, int spyStartCol, int spyColumnSpan, Grid gr, RectCanvas aGc)
        {
            foreach (Rectangle ior in aOi.IoRectangles)
            {
                PlaceArrow(ior, gr, gr.ColumnDefinitions.Count, gr.RowDefinitions.Count, aGc);                
            }

            // see if I'm attacking
            BattleItem ati = Utility.Work.Board.AttacksThisTurnL.GetByUnitId(aOi.IdValue);
            if (ati != null)
            {
                // The attack icon starts five columns before the end of the image span. With a
                // span of 7 starting at column 2, it goes in column 4.
                int col = spyStartCol + (spyColumnSpan - 5);
                SpyItem.AddAttackIcon(gr, aZoomLevel, aOi.IdValue, 2, col);
            }

            if (aOi.IsStorageUnit())
            {
                if (aZoomLevel >= 3)
                {
                    AddStorageCount(gr, aOi, spyStartCol, spyColumnSpan, aZoomLevel);
                }    
            }
            else if (aOi.IsStorageUnit() == false && string.IsNullOrEmpty(aOi.Errmsg) == false)
            {
                if (aOi.IsFactory())
                {
                    int col = spyStartCol + 1;
                    AddProblemIcon(gr, aZoomLevel, aOi.IdValue, 2, col);
                }
                else
                {
                    int col = spyStartCol + 1;
                    AddProblemIcon(gr, aZoomLevel, aOi.IdValue, 2, col);
                }
            }    

            if (aStatContents == SpyItem.StatContents.HIGH)
            {
                SpyItem.AddHpLine(gr, aOi, spyStartCol, spyColumnSpan);
            }
        }

        /// <summary>
        /// Overlays a copy of the problem image in the given cell, centred and spanning to the last
        /// column. If no problem image exists at this zoom level, nothing is added and nothing is
        /// reported.
        /// </summary>
        public static void AddProblemIcon(Grid gr, int aZoomLevel, int aUnitId, int aRow, int aCol )
        {
            Rectangle warnRect = Utility.ZoomImageCpx.GetZoomImage(OrcanomicUnitItem.PROBLEM_STR, aZoomLevel)?.ImageValue;
            if (warnRect == null)
            {
                return;
            }
            Rectangle wr = ImageHelper.CopyRectangle(warnRect, "warncopy");

            wr.HorizontalAlignment = HorizontalAlignment.Center;
            wr.VerticalAlignment = VerticalAlignment.Center;
            gr.Children.Add(wr);
            Grid.SetRow(wr, aRow);
            Grid.SetColumn(wr, aCol);
            Grid.SetColumnSpan(wr, gr.ColumnDefinitions.Count - aCol);
        }
        /// <summary>
        /// Draws the total item count of the unit as white text with a black shadow over the whole
        /// grid. The font size and margin come from the zoom level: above 7 gives 36 and 4, below 5
        /// gives 18 and 2, and 5 to 7 gives 24 and 3. A null unit shows the text "null".
        /// </summary>
        public static void AddStorageCount(Grid gr, OrcanomicUnitItem aSi,int aSpyStartCol, int aSpyColumnSpan, int aZoomLevel)
        {
            int fontSize;
            int margin;
            if (aZoomLevel > 7)
            {
                fontSize = 36;
                margin = 4;
            }
            else if (aZoomLevel < 5)
            {
                fontSize = 18;
                margin = 2;
            }
            else
            {                
                fontSize = 24;
                margin = 3;
            }
          
            Rectangle rtr = RectCanvas.CreateImageRectangle(ImageHelper.CreateShadowTexts(aSi?.GetContentsCount().ToString() ?? "null", gr.Width, gr.Height, Brushes.White, Brushes.Black, new Thickness(margin, margin, 0, 0), fontSize), "shadowText", "shadowText");
            gr.Children.Add(rtr);
            Grid.SetRowSpan(rtr, gr.RowDefinitions.Count);
            Grid.SetColumnSpan(rtr, gr.ColumnDefinitions.Count);
        }
        /// <summary>
        /// True for any generator, factory or storage subtype, so false only for NORMAL and ERROR.
        /// </summary>
        public static bool IsFacility(OrcanomicUnitItem.UnitSubType aSubType)
        {
            return IsStorageUnit(aSubType) || IsGenerator(aSubType) || IsFactory(aSubType);
        }
        public bool IsFacility()
        {
            return IsFacility(this.SubTypeValue);
        }
        /// <summary>
        /// Tests the enum name itself. STOR_ALL, STOR_FOOD, STOR_LOG, STOR_BREAD and STOR_LUMBER
        /// all match.
        /// </summary>
        public static bool IsStorageUnit(OrcanomicUnitItem.UnitSubType aSubType)
        {
            return aSubType.ToString().ToLower().StartsWith("stor_");
        }
        public bool IsStorageUnit()
        {
            return IsStorageUnit(this.SubTypeValue);
        }
        public static bool IsGenerator(OrcanomicUnitItem.UnitSubType aSubType)
        {
            return aSubType.ToString().ToLower().StartsWith("gen_");
        }
        public bool IsGenerator()
        {
            return IsGenerator(this.SubTypeValue);
        }
        public static bool IsFactory(OrcanomicUnitItem.UnitSubType aSubType)
        {
            return aSubType.ToString().ToLower().StartsWith("fac_");
        }
        public bool IsFactory()
        {
            return IsFactory(this.SubTypeValue);
        }
        /// <summary>
        /// Makes one arrow rectangle per input and then per output, in that order. Each arrow faces
        /// the direction from this unit's hex (aRow, aCol) to the linked hex. If no image exists at
        /// this zoom, that link is skipped, so the list can be shorter than Inputs plus Outputs.
        /// Every copy is 10 pixels larger each way than the zoom image, and its name adds the unit
        /// id and a fresh id from GetNextId so arrow names don't repeat.
        /// </summary>
        public List<Rectangle> CreateIoArrowList(int aRow, int aCol, int aZoomLevel, int aId)
        {
            List<Rectangle> outL = new List<Rectangle>();

            int newid;
            foreach (SerializablePoint sp in this.Inputs)
            {
                string imgFmt = InpArrowDirToFormat(Utility.GetDirectionOfHex(aRow, aCol, sp.Y, sp.X));  // Orient the arrow in the direction of the path
          
                ZoomImageItem zt = Utility.ZoomImageCpx.GetZoomImage(imgFmt, aZoomLevel);
                if (zt != null)
                {
                    newid = Utility.Work.GetNextId();
                  
                    Rectangle newRectImg = HexLib.ImageHelper.CopyResizeRectangle(zt.ImageValue, (int)zt.ImageValue.Width+10, (int)zt.ImageValue.Height+ 10, zt.ImageValue.Name + "_"+aId.ToString()+"_"+ newid.ToString());
                    outL.Add(newRectImg);

                }    

            }

            foreach (SerializablePoint sp in this.Outputs)
            {
                string imgFmt = OutArrowDirToFormat(Utility.GetDirectionOfHex(aRow, aCol, sp.Y, sp.X));  // Orient the arrow in the direction of the path

                ZoomImageItem zt = Utility.ZoomImageCpx.GetZoomImage(imgFmt, aZoomLevel);
                if (zt != null)
                {                    
                    newid = Utility.Work.GetNextId();

                    Rectangle newRectImg = HexLib.ImageHelper.CopyResizeRectangle(zt.ImageValue, (int)zt.ImageValue.Width + 10, (int)zt.ImageValue.Height + 10, zt.ImageValue.Name + "_" + aId.ToString()+"_" + newid.ToString());
                    outL.Add(newRectImg);
                }

            }
            return outL;
        }

        /// <summary>
        /// Adds the computed columns and then the rows to the grid, and passes the totals and the
        /// image column placement back out.
        /// </summary>
        private static void CreateStatRowsColumns(Grid gr, SpyItem.StatContents aStatContents, int aImageHeight, int aImageWidth, out int aSpyStatHeight, out int aSpyStatWidth, out int aSpyStartCol, out int aSpyColumnSpan)
        {
            List<ColumnDefinition> cdl = GetColumnDefs(aStatContents, aImageWidth, out aSpyStatWidth, out aSpyStartCol, out aSpyColumnSpan);
            foreach (ColumnDefinition cd in cdl)
            {
                gr.ColumnDefinitions.Add(cd);
            }

            List<RowDefinition> rdl = GetRowDefs(aStatContents, aImageHeight, out aSpyStatHeight);
            foreach (RowDefinition rd in rdl)
            {
                gr.RowDefinitions.Add(rd);
            }
        }
        /// <summary>
        /// Every column is 5 units wide: two left margins, enough columns to cover the image width
        /// rounded up, and two on the right. For example, a 32-wide image gives 32/5 = 6 with
        /// remainder 2, so 7 image columns starting at column 2, for 11 columns and a width of 55.
        /// The stat level does not change the columns.
        /// </summary>
        private static List<ColumnDefinition> GetColumnDefs(SpyItem.StatContents aStatContents, int aSpyImageWidth, out int aSpyStatWidth, out int aSpyStartCol, out int aSpyColumnSpan)
        {
            List<ColumnDefinition> outL = new List<ColumnDefinition>();

            aSpyStatWidth = 0;
            outL.Add(new ColumnDefinition() { Width = new GridLength(5) });
            aSpyStatWidth += 5;

            // This column will contain color selection and turn attack indicator
            outL.Add(new ColumnDefinition() { Width = new GridLength(5) });
            aSpyStatWidth += 5;

            // This one is where the user sees the specialty of this individual orcanomic
            aSpyStartCol = outL.Count;
            aSpyColumnSpan = (aSpyImageWidth / 5);
            if ((aSpyImageWidth % 5) != 0)
            {
                aSpyColumnSpan++;
            }    
            for (int i = 0; i < aSpyColumnSpan; i++)
            {
                outL.Add(new ColumnDefinition() { Width = new GridLength(5) });
                aSpyStatWidth += 5;
            }    

            // This one is where the user sees the attack assault or support summaries
            outL.Add(new ColumnDefinition() { Width = new GridLength(5) });
            aSpyStatWidth += 5;

            outL.Add(new ColumnDefinition() { Width = new GridLength(5) });
            aSpyStatWidth += 5;
            return outL;
        }

        /// <summary>
        /// Rows are two 5-high top rows, one row the height of the image (row 2, where the image
        /// goes), an extra 5-high row for HIGH detail that holds the HP line, and two 5-high bottom
        /// rows. A 32-high image gives 52 in total, or 57 at HIGH.
        /// </summary>
        private static List<RowDefinition> GetRowDefs(SpyItem.StatContents aStatContents, int aSpyImageHeight, out int aSpyStatHeight)
        {
            List<RowDefinition> outL = new List<RowDefinition>();
            aSpyStatHeight = 0;
            outL.Add(new RowDefinition() { Height = new GridLength(5) });
            aSpyStatHeight += 5;

            outL.Add(new RowDefinition() { Height = new GridLength(5) });
            aSpyStatHeight += 5;

            outL.Add(new RowDefinition() { Height = new GridLength(aSpyImageHeight) });
            aSpyStatHeight += aSpyImageHeight;

            if (aStatContents == SpyItem.StatContents.HIGH)
            {
                outL.Add(new RowDefinition() { Height = new GridLength(5) });
                aSpyStatHeight += 5;
            }
            // Need a bottom one for room for the selection marker underneath the image
            outL.Add(new RowDefinition() { Height = new GridLength(5) });
            aSpyStatHeight += 5;

            // And a final one to make sure the attack marker doesn't get chopped off!
            outL.Add(new RowDefinition() { Height = new GridLength(5) });
            aSpyStatHeight += 5;
            return outL;
        }

       
        /// <summary>
        /// Same as FillSprite but with an "orc2_" name prefix and no return value; ImageRect is
        /// replaced each time.
        /// </summary>
        public override void SetImageRect(SpyItem.StatContents aStat,int aZoomLevel)
        {

            Grid gr = OrcanomicUnitItem.CreateOrcaStatGrid(this, aStat, aZoomLevel, null);

            string rectName = "orc2_" + this.IdValue.ToString();
            Rectangle newRect = RectCanvas.CreateImageRectangle(gr, rectName, rectName);

            ImageRect = new SpriteAnimatedSequenceImage(newRect);
        }

        /// <summary>
        /// Direction codes 0 to 5 map to NW, NE, E, SE, SW and W output arrows. Any other code gets
        /// the "q" arrow key.
        /// </summary>
        public static string OutArrowDirToFormat(int aDir)
        {
            switch (aDir)
            {
                case 0:
                    {
                        return OrcanomicUnitItem.ARROW_ONW_STR;
                    }
                case 1:
                    {
                        return OrcanomicUnitItem.ARROW_ONE_STR;
                    }
                case 2:
                    {
                        return OrcanomicUnitItem.ARROW_OE_STR;
                    }
                case 3:
                    {
                        return OrcanomicUnitItem.ARROW_OSE_STR;
                    }
                case 4:
                    {
                        return OrcanomicUnitItem.ARROW_OSW_STR;
                    }
                case 5:
                    {
                        return OrcanomicUnitItem.ARROW_OW_STR;
                    }
                default:
                    {
                        return OrcanomicUnitItem.ARROW_QNW_STR;
                    }
            }
        }
        /// <summary>
        /// Input-arrow version of OutArrowDirToFormat, with the same direction order and the same
        /// fallback.
        /// </summary>
        public static string InpArrowDirToFormat(int aDir)
        {
            switch (aDir)
            {
                case 0:
                    {
                        return OrcanomicUnitItem.ARROW_INW_STR;
                    }
                case 1:
                    {
                        return OrcanomicUnitItem.ARROW_INE_STR;
                    }
                case 2:
                    {
                        return OrcanomicUnitItem.ARROW_IE_STR;
                    }
                case 3:
                    {
                        return OrcanomicUnitItem.ARROW_ISE_STR;
                    }
                case 4:
                    {
                        return OrcanomicUnitItem.ARROW_ISW_STR;
                    }
                case 5:
                    {
                        return OrcanomicUnitItem.ARROW_IW_STR;
                    }
                default:
                    {
                        return OrcanomicUnitItem.ARROW_QNW_STR;
                    }
            }
        }

        /// <summary>
        /// Stretches the arrow over every row and column of the grid and aligns it to the left
        /// edge.
        /// </summary>
        private static void PlaceArrow(Rectangle arrowRect, Grid gr, int aNumCols, int aNumRows, RectCanvas aGc)
        {                      
            arrowRect.HorizontalAlignment = HorizontalAlignment.Left;
            try
            {
                // A WPF element can have only one parent, so adding a rectangle that is still in
                // another unit's grid throws. In that case the handler moves the rectangle into
                // this grid.
                gr.Children.Add(arrowRect);
            }
            catch (Exception)
            {
                (arrowRect.Parent as Grid).Children.Remove(arrowRect);
                gr.Children.Add(arrowRect);
            }

            Grid.SetRow(arrowRect, 0);
            Grid.SetRowSpan(arrowRect, aNumRows);
            Grid.SetColumn(arrowRect, 0);
            Grid.SetColumnSpan(arrowRect, aNumCols);                      
        }

        /// <summary>
        /// Looks up the subtype's output type, and returns it only if that type also has its own
        /// details entry. Otherwise it returns ERROR, as it does when the subtype itself is
        /// unknown.
        /// </summary>
        public static UnitSubType GetLotSubType(OrcanomicUnitItem.UnitSubType subTypeValue)
        {
            SubTypeDetails std = Utility.mSubL.Find(x => x.SType == subTypeValue);
            if (std == null)
            {
                return UnitSubType.ERROR;
            }
            SubTypeDetails std2 = Utility.mSubL.Find(x => x.SType == std.OType);
            if (std2 == null)
            {
                return UnitSubType.ERROR;
            }

            return std2.SType;
        }
        /// <summary>
        /// The header is joined straight to the list with no separator, and an empty list returns
        /// the header alone. The items are joined with ", " using each item's short form.
        /// </summary>
        public static string GenerateNeedsMessage(string aHeader, List<OrcaTypeCount> aNeeds)
        {
            StringBuilder sb = new StringBuilder();
            foreach (OrcaTypeCount nd in aNeeds)
            {             
                if (sb.Length > 0)
                {
                    sb.Append(", " +nd.ToShortString());
                }
                else
                {
                    sb.Append(nd.ToShortString());
                }
            }

            return aHeader +sb.ToString();
        }

        /// <summary>
        /// Adds aAmt of one commodity to Contents. Zero does nothing. An existing entry is
        /// adjusted, and after a decrease it is removed once its count falls below 1: holding 5, an
        /// amount of -5 or -7 removes the entry. A new entry is created only for a positive amount,
        /// so taking a commodity the unit does not hold is ignored.
        /// </summary>
        internal void AddUpdateContents(UnitSubType aSubTypeValue, int aAmt)
        {
            if (aAmt == 0)
            {
                return;
            }    
           
            OrcaTypeCount otc = Contents.Find(x => x.SubType == aSubTypeValue);
            if (otc != null)
            {
                otc.Count += aAmt;
                if (aAmt < 0)
                {
                    if (otc.Count < 1)
                    {
                        Contents.Remove(otc);
                    } 
                }    
            }
            else
            {
                if ( aAmt < 1)
                {
                    return;
                }    
                otc = new OrcaTypeCount(aSubTypeValue,aAmt);                
                Contents.Add(otc);
            }
            
        }

        /// <summary>
        /// Returns 0 when the commodity is not held.
        /// </summary>
        public int GetSubTypeCount(OrcanomicUnitItem.UnitSubType aSubTypeValue)
        {
           return (Contents.Find(x => x.SubType == aSubTypeValue)?.Count ?? 0);
        }
        /// <summary>
        /// Sum of every entry's count, whatever its kind. A null Contents gives 0.
        /// </summary>
        public int GetContentsCount()
        {
            int totCount = 0;
            if (Contents == null)
            {
                return totCount;
            }    
            foreach (OrcaTypeCount otc in this.Contents)
            {
                totCount += otc.Count;
            }

            return totCount;
        }
        /// <summary>
        /// Lists entries in their short form until the text is over 50 characters. The check
        /// happens before each append, so the last item listed can take it past 50. For later
        /// entries only their item counts are added up, so "(12 others)" means 12 items, not 12
        /// entries.
        /// </summary>
        public string GetContentsDesc()
        {
            if (this.Contents.Any() == false)
            {
                return "none";
            }
            StringBuilder sb = new StringBuilder();
            int others = 0;
            foreach (OrcaTypeCount otc in this.Contents)
            {
                string otcstr = otc.ToShortString();
                if (sb.Length > 50)
                {
                    others += otc.Count;
                }    
                else
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(otcstr);
                }
            }
            if (others > 0)
            {
                sb.Append(" (" + others.ToString() + " others)");
            }    
            return sb.ToString();
        }

        /// <summary>
        /// Sets the short and full problem text to the same value. A non-empty value makes a
        /// non-storage unit show the problem icon.
        /// </summary>
        public void SetFullAndErrmsg(string aMsg)
        {
            FullErrmsg = aMsg;
            Errmsg = aMsg;
        }
        public void SetFullAndErrmsg(string aFullMsg, string aMsg)
        {
            FullErrmsg = aFullMsg;
            Errmsg = aMsg;
        }

        /// <summary>
        /// STOR_ALL accepts every commodity. Other storage units and generators refuse all
        /// commodities. A factory accepts a commodity only if its sustenance needs from GameBoard
        /// include that kind.
        /// </summary>
        public bool Accepts(UnitSubType subTypeValue)
        {
            if (this.SubTypeValue == UnitSubType.STOR_ALL)
            {
                return true;
            }

            if (this.IsFactory() == false)
            {
                return false;
            }

            List<OrcaTypeCount> otcL = GameBoard.GetFacSustinenceNeeds(this.SubTypeValue);
            foreach (OrcaTypeCount otc in otcL)
            {
                if (otc.SubType == subTypeValue)
                {
                    return true;
                }    
            }

            return false;
        }
        /// <summary>
        /// Text of a factory's needs, for example "2 &lt;name&gt;, 1 &lt;name&gt;". A need whose
        /// kind has no details entry is shown as "unknown", and a subtype with no needs gives an
        /// empty string.
        /// </summary>
        public string GetNeedsString()
        {
            List<OrcaTypeCount> ndL = GameBoard.GetFacSustinenceNeeds(this.SubTypeValue);
            StringBuilder sb = new StringBuilder();
            foreach (OrcaTypeCount otc in ndL)
            {
                string needName =  Utility.mSubL.Find(x => x.SType == otc.SubType)?.CommodityName ?? "unknown";
                string needDesc = otc.Count.ToString() + " " + needName;
                if (sb.Length > 0)
                {
                    sb.Append(", " + needDesc);
                }
                else
                {
                    sb.Append(needDesc);
                }    
            }    

            return sb.ToString();
        }

        /// <summary>
        /// Only generators and factories have an output. Storage units, NORMAL and kinds with no
        /// details entry give ERROR.
        /// </summary>
        public UnitSubType GetOutputType()
        {
            if ( (this.IsFactory() == false) && (this.IsGenerator() == false) ) 
            {
                return UnitSubType.ERROR;
            }
           
            return Utility.mSubL.Find(x => x.SType == this.SubTypeValue)?.OType ?? UnitSubType.ERROR;
        }

        /// <summary>
        /// The row is compared with Y and the column with X, the same layout SetInpOut stores.
        /// </summary>
        public bool ContainsOutputLoc(int aRow, int aCol)
        {
            SerializablePoint sp = new SerializablePoint(aCol, aRow);

            foreach (SerializablePoint o in this.Outputs)
            {
                if ( (o.X == sp.X) && (o.Y == sp.Y))
                {
                    return true;
                }
            }

            return false;
        }
        public bool ContainsInputLoc(int aRow, int aCol)
        {
            SerializablePoint sp = new SerializablePoint(aCol, aRow);
            foreach (SerializablePoint o in this.Inputs)
            {
                if ((o.X == sp.X) && (o.Y == sp.Y))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The kinds offered as facilities. STOR_ALL is the only storage kind in the list.
        /// </summary>
        public static List<UnitSubType> GetAllFacilityTypes()
        {
            return new List<UnitSubType>() { UnitSubType.GEN_FARM, UnitSubType.GEN_LOG, UnitSubType.STOR_ALL, UnitSubType.FAC_BREAD, UnitSubType.FAC_LUMBER };
        }

        /// <summary>
        /// Cost by kind. Generators cost 100, STOR_ALL 200 and factories 300; every other kind,
        /// including the specific storage kinds, costs 10.
        /// </summary>
        public static int GetUnitCost(UnitSubType subTypeValue)
        {
            switch (subTypeValue)
            {
                case UnitSubType.GEN_FARM:
                    return 100;                  
                case UnitSubType.GEN_LOG:
                    return 100;                  
                case UnitSubType.STOR_ALL:
                    return 200;                   
                case UnitSubType.FAC_BREAD:
                    return 300;
                case UnitSubType.FAC_LUMBER:
                    return 300;
                    
                default:
                    return 10;
                   
            }
        }
    }
}
