/*
 * Fills a window's four fixed alliance panels in order with the alliances from the given list that
 * have members and whose name lacks "other". All panels are hidden on load, and only the filled
 * ones are made visible.
 */
using OrcConquestLib;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for AllianceWindow.xaml
    /// </summary>
    public partial class AllianceWindow : Window
    {

        #region Constructors

        public AllianceWindow()
        {
            InitializeComponent();
            mAlliances = new AllianceList();
        }

        public AllianceWindow(AllianceList aAlliances)
        {
            InitializeComponent();
            mAlliances = aAlliances;
        }

        #endregion

        #region Private members

        private AllianceList mAlliances;
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            All1.Visibility = Visibility.Hidden;
            All2.Visibility = Visibility.Hidden;
            All3.Visibility = Visibility.Hidden;
            All4.Visibility = Visibility.Hidden;
            if (mAlliances != null)
            {
                int idx = 1;
                for (int i = 0; i < mAlliances.GetCount(); i++)
                {
                    Alliance al = mAlliances.GetItem(i);
                    // The name check lowercases first, so "Others" is skipped too.
                    if (al != null && al.PlList.GetCount() >= 1 && !al.Name.ToLower().Contains("other"))
                    {
                        AllianceUc uc = GetAllianceUc(idx);
                        if (uc != null)
                        {
                            uc.SetContent(al);
                            uc.Visibility = Visibility.Visible;
                            // idx advances only when a panel is filled, so the shown panels run
                            // contiguously from All1, and a fifth qualifying alliance gets null
                            // and is not shown.
                            idx += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps slot numbers 1 to 4 to the panels, and any other number yields null.
        /// </summary>
        private AllianceUc GetAllianceUc(int idx)
        {
            switch (idx)
            {
                case 1:
                    return All1;
                case 2:
                    return All2;
                case 3:
                    return All3;
                case 4:
                    return All4;
            }
            return null;
        }
    }
}
