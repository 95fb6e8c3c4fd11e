using OrcConquestLib;
using System.Windows;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for OrcaReportWindow.xaml: what the dwelling needs each turn to subsist
    /// and to grow, and the production level reached with it.
    /// </summary>
    public partial class OrcaReportWindow : Window
    {
        private TownItem mTown;

        public OrcaReportWindow(TownItem aTown)
        {
            InitializeComponent();
            mTown = aTown;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = mTown.GetReportType(false);
            townLbl.Content = mTown.GetSideTownDescription();
            levelLbl.Content = "Production level: " + mTown.GetProdReportLevel().ToString();

            subsistLbl.Content = "Sustenance needs" + (mTown.ProductionSubsisted ? " (met):" : " (not met):");
            foreach (OrcaTypeCount need in mTown.GetSustinenceNeeds())
            {
                subsistLb.Items.Add(need.ToShortString());
            }

            growLbl.Content = "Growth needs" + (mTown.ProductionGrowing ? " (met):" : " (not met):");
            foreach (OrcaTypeCount need in mTown.GetGrowthNeeds())
            {
                growLb.Items.Add(need.ToShortString());
            }

            // The reason the last collection fell short, empty when every need was met.
            errTb.Text = mTown.Errmsg;
        }
    }
}
