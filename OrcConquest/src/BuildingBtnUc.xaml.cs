/*
 * A WPF control that shows one building's name, level, image and upgrade cost. Init fills these
 * and stores the click callback, and the setters can be called again later to refresh the display.
 * The button runs that callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace OrcConquest {
	/// <summary>
	/// Interaction logic for BuildingBtnUc.xaml
	/// </summary>
	public partial class BuildingBtnUc : UserControl {

		#region Fields	---------------------------------------------------------

		/// <summary>
		/// Set only by Init; until then it is null and clicks do nothing.
		/// </summary>
		Action			ClickHandler;

		int				UpgradeCost;

		#endregion Fields ------------------------------------------------------

		public BuildingBtnUc() {
			InitializeComponent();
		}


		internal void Init(string aBldgLblS, int aLevel, BitmapImage aImage,
															Action aClickHandler,
															int aUpgradeCost) {
			SetBldgLbl(aBldgLblS);
			SetBldgLb(aLevel);
			SetImageSource(aImage);
			SetUpgradeAmount(aUpgradeCost);
			ClickHandler = aClickHandler;
		}

		internal void SetBldgLb(int aLevel) {
			bldgLb.Content = aLevel;
		}

		internal void SetBldgLbl(string aValue) {
			bldgLbl.Content = aValue;
		}

		internal void SetBtnEnabled(bool aValue) {
			upgradeBtn.IsEnabled = aValue;
		}

		internal void SetImageSource(BitmapImage aImage) {
			bldgImg.Source = aImage;
		}

		/// <summary>
		/// A cost of 50 shows "Upgrade 50" and enables the button; a cost of zero or below sets
		/// "None", hides the block and disables the button.
		/// </summary>
		internal void SetUpgradeAmount(int aUpgradeAmount) {
			UpgradeCost = aUpgradeAmount;
			if(UpgradeCost > 0) {
				upgrdRun.Text = "Upgrade " + UpgradeCost;
				upgrdBlock.Visibility = Visibility.Visible;
				SetBtnEnabled(true);
			} else {
				upgrdRun.Text = "None";
				upgrdBlock.Visibility = Visibility.Hidden;
				SetBtnEnabled(false);
			}
		}

		private void upgradeBtn_Click(object sender, RoutedEventArgs e) {
			this.ClickHandler?.Invoke();
		}
	}
}
