/*
 * Shows a repair offer for one unit: how many missing hit points the player can afford at the
 * unit's per-HP cost, and the total price. The amount and cost are exposed as public properties
 * for the caller to read once the select button sets a true dialog result.
 */
namespace OrcConquest
{
  using OrcConquestLib;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for RepairWindow.xaml
  /// </summary>
  public partial class RepairWindow : Window
  {
    private PlayerItem mPlayer;
    private SpyItem mUnit;
    public int CostPerHp { get; set; }
    public int HpToRepair { get; set; }

    public RepairWindow()
    {
      this.InitializeComponent();
      mPlayer = null;
      mUnit = null;
      HpToRepair = 0;
      CostPerHp = 0;
    }

    public RepairWindow(PlayerItem aPlayer, SpyItem aUnit)
    {
      this.InitializeComponent();

      mPlayer = aPlayer;
      mUnit = aUnit;

      FillKnownLb();

      // If the requested amount is zero, you must be at max hp

      if (HpToRepair < 1)
      {
        // HpToRepair is also zero when the player cannot afford even one hit point.
        selectBtn.IsEnabled = false;
      }
    }

    private void FillKnownLb()
    {
      CostPerHp = mUnit.GetRepairCostPerHp();
      HpToRepair = mUnit.MaxHitPoints - mUnit.HitPoints;

      unitIdLbl.Content = "ID: " + mUnit.NameValue;
      hpLbl.Content = "HP: " + mUnit.HitPoints.ToString() + "/" + mUnit.MaxHitPoints.ToString();
      costLbl.Content = "Repair Cost per HP: " + CostPerHp.ToString();
      tradeLbl.Content = "Total trade available: " + mPlayer.TradeAmt.ToString();

      // Caps the repair at what the trade covers, using integer division that rounds down.
      // Example: 20 HP missing at cost 3 is 60; with trade 40, this gives 40 / 3 = 13 HP for 39.
      int tot = HpToRepair * CostPerHp;
      if (tot > mPlayer.TradeAmt)
      {
        HpToRepair = mPlayer.TradeAmt / CostPerHp;
        tot = HpToRepair * CostPerHp;
      }
      
      selectBtn.Content = "Repair " + HpToRepair.ToString() + " hit points for " + tot.ToString() + " Trade?";
     }

    private void selectBtn_Click( object sender, RoutedEventArgs e )
    {
      DialogResult = true;
    }
  }
}
