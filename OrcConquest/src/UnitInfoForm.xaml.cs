/*
 * Shows one unit's picture, battle status, effective hit points and the combat modifiers that
 * apply to it in a given battle. Window_Loaded does this work only when a unit was supplied. It
 * draws the corner image, fills the top labels, then builds ModifierEntry rows from a
 * UnitModifierList and puts them into modifierLb. Battle checks compare IdValue against the
 * battle's attacker, defender and first-attacker lists, so mBi must be set whenever mUnit is.
 * Other modifiers follow from the unit's move points, experience level and basic type.
 */
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml.Schema;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for UnitInfoForm.xaml
    /// </summary>
    public partial class UnitInfoForm : Window, IComponentConnector
    {
        private SpyItem mUnit;
        private MasterController mMasterController;
        private BattleItem mBi;
        private Square mSq;

        /// <summary>
        /// This constructor leaves every field null, so Window_Loaded skips all content.
        /// </summary>
        public UnitInfoForm()
        {
            InitializeComponent();

            mUnit = null;
            mMasterController = null;
            mSq = null;
            mBi = null;
        }

        public UnitInfoForm(SpyItem aUnit, Square aSq, BattleItem aBi)
        {
            InitializeComponent();

            // mMasterController is null after both constructors.
            mUnit = aUnit;
            mMasterController = null;
            mSq = aSq;
            mBi = aBi;
        }

        #region Event Handlers

        /////////////////////////////////////////////////////////
        // Window_Loaded
        /////////////////////////////////////////////////////////
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mUnit != null)
            {
                AddCornerImage(mUnit);
                SetTopSection();

                // A fresh modifier list is made on each load and used only to look up titles,
                // descriptions and colours.
                UnitModifierList umL = UnitModifierList.CreateList();
                List<ModifierEntry> entries = GetModifierEntries(mUnit, umL);

                modifierLb.Items.Clear();
                foreach (ModifierEntry entry in entries)
                {
                    modifierLb.Items.Add(entry);
                }
            }
        }

        #endregion

        #region Unit modifier Window
        /// <summary>
        /// Holds one display row for modifierLb: the text, the title colour and the font sizes for
        /// one modifier.
        /// </summary>
        public class ModifierEntry
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public System.Windows.Media.Color TitleColor { get; set; }
            public double TitleFontSize { get; set; }
            public double DescriptionFontSize { get; set; }
        }

        private List<ModifierEntry> GetModifierEntries(SpyItem aUnit, UnitModifierList umL)
        {
            List<ModifierEntry> entries = new List<ModifierEntry>();

            int titleFontSize = 20;  // adjust these values as needed
            int descFontSize = 16;

            // Membership in the three battle lists is tested by IdValue, not by object reference.
            List<SpyItem> attackers = mBi.GetUnits(BattleItem.RequestType.ATTACKER);
            List<SpyItem> defenders = mBi.GetUnits(BattleItem.RequestType.DEFENDER);
            List<SpyItem> shockTroops = mBi.GetUnits(BattleItem.RequestType.FIRST_ATTACKER);

            // Check if the unit is shock troops
            SpyItem sh = shockTroops.Find(x => x.IdValue == aUnit.IdValue);
            if (sh != null)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.FIRST_ATTACKER, titleFontSize, descFontSize);
            }

            // Check if unit is battle defender
            SpyItem bd = defenders.Find(x => x.IdValue == aUnit.IdValue);
            // Dug in applies only when the unit has not moved this turn, that is, when its
            // move points are still full.
            if (bd != null && aUnit.MovePoints == aUnit.MaxMovePoints)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.DUGIN, titleFontSize, descFontSize);
            }

            // Check if unit is battle defender that is not shock troops
            bd = defenders.Find(x => x.IdValue == aUnit.IdValue);
            SpyItem sh2 = shockTroops.Find(x => x.IdValue == aUnit.IdValue);
            // A unit found in both the defender and the first-attacker lists gets FIRST_ATTACKER,
            // and DUGIN when it has full move points, but never DEFENDER.
            if (bd != null && sh2 == null)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.DEFENDER, titleFontSize, descFontSize);
            }

            // Check if unit is battle active
            SpyItem attacker = attackers.Find(x => x.IdValue == aUnit.IdValue);
            if (attacker != null)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.ATTACKER, titleFontSize, descFontSize);

                // The prepared-attack bonus needs full move points, just like the dug-in check.
                if (aUnit.MovePoints == aUnit.MaxMovePoints)
                {
                    AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.PREPARED_ATTACK, titleFontSize, descFontSize);
                }
            }

            // Experience maps to one entry at most: LEVEL0_RAW gives red, LEVEL2_EXPERIENCED
            // bronze, LEVEL3_VETERAN silver, and LEVEL4_ELITE or higher gold. A level matching
            // none of these adds no experience entry.
            if (aUnit.ExpLevel == SpyItem.LEVEL0_RAW)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.RED_EXP, titleFontSize, descFontSize);
            }
            else if (aUnit.ExpLevel == SpyItem.LEVEL2_EXPERIENCED)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.BRONZE_EXP, titleFontSize, descFontSize);
            }
            else if (aUnit.ExpLevel == SpyItem.LEVEL3_VETERAN)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.SILVER_EXP, titleFontSize, descFontSize);
            }
            else if (aUnit.ExpLevel >= SpyItem.LEVEL4_ELITE)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.GOLD_EXP, titleFontSize, descFontSize);
            }

            UnitSettings.BASIC_TYPE bt = Utility.mAllSettings.GetBasicUnitType(aUnit.UnType);
            // ARMORED units get ARMORED, NOT_SOLDIER and, from the next check, MOBILE. OTHER units
            // get MOBILE only.
            if (bt == UnitSettings.BASIC_TYPE.ARMORED)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.ARMORED, titleFontSize, descFontSize);
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.NOT_SOLDIER, titleFontSize, descFontSize);
            }
            if (bt == UnitSettings.BASIC_TYPE.OTHER || bt == UnitSettings.BASIC_TYPE.ARMORED)
            {
                AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.MOBILE, titleFontSize, descFontSize);
            }
            // Every unit gets ELEMENTS, unless the lookup in AddModifierEntry finds no such
            // modifier.
            AddModifierEntry(entries, umL, UnitModifierItem.UnitModifier.ELEMENTS, titleFontSize, descFontSize);

            return entries;
        }

        private void AddModifierEntry(List<ModifierEntry> entries, UnitModifierList umL, UnitModifierItem.UnitModifier aModifier,
            int aTitleFontSize, int aDescFontSize)
        {
            UnitModifierItem umi = umL.GetModifier(aModifier);

            // A modifier the list does not contain is skipped, so the entry list only ever holds
            // known modifiers.
            if (umi == null)
            {
                return;
            }

            entries.Add(new ModifierEntry
            {
                Title = umi.Title,
                Description = umi.Description,
                TitleColor = umi.TitleColor,
                TitleFontSize = aTitleFontSize,
                DescriptionFontSize = aDescFontSize
            });
        }
        #endregion

        /////////////////////////////////////////////////////////
        // SetTopSection
        /////////////////////////////////////////////////////////
        private void SetTopSection()
        {
            inBattle.Content = GetInBattle();
            // GetInBattle returns either "Active" or "Not in Battle"; the colour is picked by
            // testing the text for "Active".
            inBattle.Foreground = inBattle.Content.ToString().Contains("Active") ?
                Brushes.DarkGreen : Brushes.Red;
            unitType.Content = mUnit.GetAgentTypeString();
            // For example, 7 effective out of 10 maximum shows "Effective HP: 7/10".
            unitName.Content = "Effective HP: " + mUnit.GetEffectiveHp().ToString() +
                "/" + mUnit.MaxHitPoints.ToString();
        }

        /////////////////////////////////////////////////////////
        // AddCornerImage
        /////////////////////////////////////////////////////////
        private void AddCornerImage(SpyItem aUnit)
        {
            int tileSize = 5;
            // Each call takes a new id from Utility.Work.GetNextId, and a null result shows a
            // message box and adds nothing.
            HexLib.ImageLoc il = aUnit.GetUnitImage(tileSize, Utility.ZoomImageCpx, Utility.Work.GetNextId());
            if (il == null)
            {
                MessageBox.Show("Failed to get unitImage for unit '" + aUnit.NameValue + "'");
                return;
            }
            // The shape from the image is used as a rectangle, and its Name also names the
            // stat-grid rectangle built from it.
            System.Windows.Shapes.Rectangle cr = il.Sh as System.Windows.Shapes.Rectangle;

            SpyItem.StatContents sc = SpyItem.StatContents.BASIC;
            Grid stat = SpyItem.CreateSpyStatGrid(aUnit, cr, sc, tileSize);
            string unitImageName = cr.Name;
            System.Windows.Shapes.Rectangle unitRect = WpfGameLib.RectCanvas.CreateImageRectangle(stat, unitImageName, unitImageName);

            unitRect.HorizontalAlignment = HorizontalAlignment.Center;
            unitRect.VerticalAlignment = VerticalAlignment.Center;
            mainGrid.Children.Add(unitRect);
            // The image spans the first three rows of column 0 in mainGrid, centred in both
            // directions.
            Grid.SetRowSpan(unitRect, 3);
            Grid.SetRow(unitRect, 0);
            Grid.SetColumn(unitRect, 0);
        }

        /////////////////////////////////////////////////////////
        // GetInBattle
        /////////////////////////////////////////////////////////
        private string GetInBattle()
        {
            // The unit counts as in battle if any unit in the ALL list has the same IdValue.
            if (mBi.GetUnits(BattleItem.RequestType.ALL).Find(x=> x.IdValue == mUnit.IdValue) != null)
            {
                return "Active";   
            }
            return "Not in Battle";
        }



    }

}
