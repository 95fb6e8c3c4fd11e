/*
 * Shows one alliance as a header label with its name and total dwelling count, and a list box with
 * one line per member giving name, side, owned dwellings and a human marker. The alliance given at
 * construction is rendered when the control loads, and SetContent can replace it later.
 */
using OrcConquestLib;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for AllianceUc.xaml
    /// </summary>
    public partial class AllianceUc : UserControl
    {

        #region Constructors

        public AllianceUc()
        {
            InitializeComponent();
            // Starts with an empty alliance so the Loaded handler has something to render.
            mAlliance = new Alliance();
        }

        public AllianceUc(Alliance aAlliance)
        {
            InitializeComponent();
            mAlliance = aAlliance;
        }

        #endregion

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetContent(mAlliance);
        }

        #endregion


        #region Public methods

        public void SetContent(Alliance aAlliance)
        {
            int tot = 0;
            int cnt = 0;

            mAlliance = aAlliance;
            MemberLb.Items.Clear();
            // With no members the list shows a placeholder and the method returns before the
            // header label is written.
            if (aAlliance.PlList.GetCount() < 1)
            {
                MemberLb.Items.Add("    None");
                return;
            }
            else
            {
                List<Square> towns = Utility.Work.Board.GetAllTowns();
                foreach(PlayerItem pl in aAlliance.PlList)
                {
                    // A member's dwellings are the board towns whose Owner equals its SideValue,
                    // so three such towns add 3 to tot.
                    cnt = towns.FindAll(x => x.Owner == pl.SideValue).Count;
                    tot += cnt;
                    MemberLb.Items.Add("    " + GeneratePlayerLine(pl, cnt));
                }
            }

            // Singular only for exactly one: 1 gives "1 dwelling", while 0 gives "0 dwellings".
            string txt = tot.ToString() + " " + (tot != 1 ? "dwellings" : "dwelling");
            AllNameLbl.Content = aAlliance.Name + " --- " + txt;
        }

        private string GeneratePlayerLine(PlayerItem pl, int count)
        {
            string txt = count.ToString() + " " + (count != 1 ? "dwellings" : "dwelling");
            string str = pl.NameValue + " (" + pl.SideValue.ToString() + ") - " + txt;
            // Only the human member is marked.
            if (pl.Ai == PlayerItem.AiType.HUMAN)
            {
                str += " (Human)";
            }
            return str;
        }

        #endregion

        #region Private members

        private Alliance mAlliance;
        #endregion

    }
}
