/*
 * Lets the user pick hex locations. posslistBox lists the possible locations and listBox the
 * chosen ones. Each box's Tag holds an OrcaUnitLoc list whose entries line up index by index with
 * the box's displayed strings. LoadCurrentLocations fills both boxes from the constructor's lists.
 * The add and remove buttons then edit only listBox and its Tag, through AddEntry and ClearEntry,
 * and GetOutputs or GetInputs read the chosen Column/Row points back.
 */
using CommonLib;
using HexPathLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for SelectLocChoice.xaml
    /// </summary>
    public partial class SelectLocChoice : Window
    {
        /// <summary>
        /// Read only by LoadCurrentLocations; after loading, the add button works from
        /// posslistBox.Tag instead.
        /// </summary>
        List<OrcConquestLib.OrcaUnitLoc> mPossibleLocations = null;
        /// <summary>
        /// The caller's list is copied into the first Tag list of listBox, so AddEntry and
        /// ClearEntry edit the copy and never the caller's list.
        /// </summary>
        List<OrcConquestLib.OrcaUnitLoc> mCurrentLocations = null;

        /// <summary>
        /// Both lists start empty, so both boxes load empty and hdrlabel keeps whatever the XAML
        /// gives it.
        /// </summary>
        public SelectLocChoice()
        {
            InitializeComponent();
            this.mPossibleLocations = new List<OrcConquestLib.OrcaUnitLoc>();
            this.mCurrentLocations = new List<OrcConquestLib.OrcaUnitLoc>();
            LoadCurrentLocations();
        }

        /// <summary>
        /// Stores the caller's lists as given; LoadCurrentLocations then copies their entries into
        /// the Tag lists that the buttons edit.
        /// </summary>
        public SelectLocChoice(List<OrcConquestLib.OrcaUnitLoc> aPossibleLocations, List<OrcConquestLib.OrcaUnitLoc> aCurrentLocations, string aHeader)
        {
            InitializeComponent();
            this.mPossibleLocations = aPossibleLocations;
            this.mCurrentLocations = aCurrentLocations;
            hdrlabel.Content = aHeader;
            LoadCurrentLocations();
        }

        /// <summary>
        /// Rebuilds both boxes from scratch. Each Items entry and the Tag entry at the same index
        /// describe the same location, and every later handler indexes the Tag list with
        /// SelectedIndex, so the two are always appended together.
        /// </summary>
        private void LoadCurrentLocations()
        {
            List<OrcConquestLib.OrcaUnitLoc> sourceList = new List<OrcConquestLib.OrcaUnitLoc>();
            List<OrcConquestLib.OrcaUnitLoc> destList = new List<OrcConquestLib.OrcaUnitLoc>();
            posslistBox.Items.Clear();
            listBox.Items.Clear();
            foreach (OrcConquestLib.OrcaUnitLoc souLoc in this.mPossibleLocations)
            {
                // A possible location with no unit shows as NONE, while the current list below
                // calls ToNameString for every entry.
                if (souLoc.UnitItem == null)
                {
                    posslistBox.Items.Add("NONE");
                } //if ..NONE
                else
                {
                    posslistBox.Items.Add(souLoc.ToNameString());
                } //else
                sourceList.Add(souLoc);
            } //foreach souLoc in possibleLocs
            foreach (OrcConquestLib.OrcaUnitLoc curLoc in this.mCurrentLocations)
            {
                listBox.Items.Add(curLoc.ToNameString());
                destList.Add(curLoc);
            } //foreach (OrcConquestLib.OrcaUnitLoc curLoc in this.mCurrentLocations)
            posslistBox.Tag = sourceList;
            listBox.Tag = destList;
        }

        private void addCurBtn_Click(object sender, RoutedEventArgs e)
        {
            if (posslistBox.SelectedItem == null)
            {
                ResultBox.ShowError("You must select a possible location.");
                return;
            }
            List<OrcConquestLib.OrcaUnitLoc> souList = posslistBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            // SelectedIndex must fall inside the Tag list; a count at or below the index means Tag
            // and Items no longer line up, so nothing is changed.
            if (souList == null || souList.Count <= posslistBox.SelectedIndex)
            {
                ResultBox.ShowError("Tag error in possibles list.");
                return;
            }
            OrcConquestLib.OrcaUnitLoc souLoc = souList[posslistBox.SelectedIndex];
            if (souLoc == null)
            {
                ResultBox.ShowError("Tag error #2 in possibles list.");
                return;
            }
            //we have a selItem
            if (souLoc.UnitItem == null)
            {
                //if "NONE" selected, then we just display "NONE"
                listBox.Items.Clear();
                // A location with no unit replaces the whole chosen list, resetting both Items and
                // Tag to this single entry.
                listBox.Items.Add(souLoc.ToNameString());
                listBox.Tag = new List<OrcConquestLib.OrcaUnitLoc>() { souLoc };
                return;
            } //if NONE in possible list
            // Any entry matching a no-unit location at -1,-1 is dropped first, then any entry
            // souLoc Matches, and souLoc is appended last; e.g. chosen [A, B] plus A gives [B, A]
            // when A Matches itself.
            ClearEntry(listBox, new OrcConquestLib.OrcaUnitLoc(null, -1, -1));
            ClearEntry(listBox, souLoc);
            AddEntry(listBox, souLoc);
        } //addCurBtn_Click

        /// <summary>
        /// Appends to the end of both Items and the Tag list so their indexes stay paired. The Tag
        /// must already hold a list, or destList is null and Add throws NullReferenceException.
        /// </summary>
        void AddEntry(ListBox listBox, OrcConquestLib.OrcaUnitLoc seloul)
        {
            listBox.Items.Add(seloul.ToNameString());
            List<OrcConquestLib.OrcaUnitLoc> destList = listBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            destList.Add(seloul);
            listBox.Tag = destList;
        }

        private void removeCurBtn_Click(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedItem == null)
            {
                ResultBox.ShowError("You must select a current location to remove.");
                return;
            }
            List<OrcConquestLib.OrcaUnitLoc> destList = listBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            if (destList == null || destList.Count <= listBox.SelectedIndex)
            {
                ResultBox.ShowError("Tag error in current list.");
                return;
            }
            OrcConquestLib.OrcaUnitLoc destLoc = destList[listBox.SelectedIndex];
            if (destLoc == null)
            {
                ResultBox.ShowError("Tag error #2 in pcurrent list.");
                return;
            }
            //we have a selItem
            if (destLoc.UnitItem == null)
            {
                //if "NONE" selected, then we just remove the "NONE" entry
                ClearEntry(listBox, new OrcConquestLib.OrcaUnitLoc(null, -1, -1));
            } //if NONE in current list
            else
            {
                //remove destLoc from listBox/destList
                ClearEntry(listBox, destLoc);
            }
            // Removal goes by Matches rather than by index, so every matching entry goes. If that
            // empties the list, a no-unit placeholder at -1,-1 is added back.
            if (listBox.Items.Count < 1)
            {
                //add NONE entry
                AddEntry(listBox, new OrcConquestLib.OrcaUnitLoc(null, -1, -1));
            }
        } //removeCurBtn_Click

        /// <summary>
        /// Walks the Tag list from the end so RemoveAt does not shift entries not yet visited, and
        /// removes the same index from Items to keep the pair aligned; e.g. [A, X, B] with X
        /// matching loses index 1 in both, giving [A, B].
        /// </summary>
        void ClearEntry(ListBox listBox, OrcConquestLib.OrcaUnitLoc orcaUnitLoc)
        {
            int i;

            List<OrcConquestLib.OrcaUnitLoc> destList = listBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            for (i = destList.Count - 1; i >= 0; i--)
            {
                OrcConquestLib.OrcaUnitLoc destLoc = destList[i];
                if (orcaUnitLoc.Matches(destLoc))
                {
                    //remove destLoc from listBox/destList
                    destList.RemoveAt(i);
                    listBox.Items.RemoveAt(i);
                } //if orDest matches
            }//for i
            listBox.Tag = destList;
        }

        /// <summary>
        /// Returns a new list of Column/Row points, in listBox order, for each chosen entry that
        /// has a unit. No-unit entries such as the placeholder are skipped, so a list holding only
        /// that gives an empty result, as does an empty or non-list Tag.
        /// </summary>
        public List<OrcConquestLib.SerializablePoint> GetOutputs()
        {
            List<OrcConquestLib.SerializablePoint> curLocs = new List<OrcConquestLib.SerializablePoint>();
            List<OrcConquestLib.OrcaUnitLoc> destList = listBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            if (destList == null || destList.Count <= 0)
            {
                return curLocs;
            }
            foreach (OrcConquestLib.OrcaUnitLoc curSq in destList)
            {
                if (curSq.UnitItem != null)
                {
                    curLocs.Add(new OrcConquestLib.SerializablePoint(curSq.Column, curSq.Row));
                } //if curSq.UnitItem != null
            }
            return curLocs;
        } //GetOutputs

        /// <summary>
        /// Reads the same Tag list with the same filter as GetOutputs, so both return equal points.
        /// </summary>
        public List<OrcConquestLib.SerializablePoint> GetInputs()
        {
            List<OrcConquestLib.SerializablePoint> curLocs = new List<OrcConquestLib.SerializablePoint>();
            List<OrcConquestLib.OrcaUnitLoc> destList = listBox.Tag as List<OrcConquestLib.OrcaUnitLoc>;
            if (destList == null || destList.Count <= 0)
            {
                return curLocs;
            }
            foreach (OrcConquestLib.OrcaUnitLoc curSq in destList)
            {
                if (curSq.UnitItem != null)
                {
                    curLocs.Add(new OrcConquestLib.SerializablePoint(curSq.Column, curSq.Row));
                } //if curSq.UnitItem != null
            }
            return curLocs;
        } //GetInputs

    } //class SelectLocChoice
}//namespace
