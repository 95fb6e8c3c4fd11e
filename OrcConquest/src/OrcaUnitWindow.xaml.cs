/*
 * Shows a dialog describing one economic unit on a board square: owner and commodity title, hit
 * points, image, what it needs, what it holds, where its output goes, and any problem message. The
 * parameterized constructor picks one of three label loaders: factory first, then generator, with
 * anything else treated as storage. The factory path fills both stack panels with neighbour
 * locations, and the storage path fills only the left one. The input and output buttons open a
 * location chooser, write the chosen points back to the unit, rebuild its arrow list and refresh
 * the labels. The destroy button removes the unit and closes the dialog with a true result.
 */
namespace OrcConquest
{
  using CommonLib;
  using OrcConquestLib;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using Brushes = System.Windows.Media.Brushes;
  using Orientation = System.Windows.Controls.Orientation;
  using Point = System.Windows.Point;

  /// <summary>
  /// Interaction logic for OrcaUnitWindow.xaml
  /// </summary>
  public partial class OrcaUnitWindow : Window
  {
    /// <summary>
    /// The square holding the unit; its row and column drive every neighbour query, and the click
    /// handlers read the unit back from this square rather than from mUnit.
    /// </summary>
    private Square mSq;
    private SpyItem mUnit;

    /// <summary>
    /// Leaves both fields null; the panel builders and click handlers all read mSq, so they need
    /// the other constructor.
    /// </summary>
    public OrcaUnitWindow()
    {
      this.InitializeComponent();
      mSq = null;
      mUnit = null;
    }

    public OrcaUnitWindow( Square aSq, OrcanomicUnitItem aUnit )
    {
      this.InitializeComponent();
      mSq = aSq;
      mUnit = aUnit;

      hpLbl.Content = "HP: " + aUnit.HitPoints.ToString();

      SubTypeDetails std = aUnit.GetSubDetails();

      // Without a details record, only the raw sub-type and a fallback line are shown. The early
      // return leaves the image unset and the upgrade button in whatever state the XAML gives it.
      if (std == null)
      {
        titleLbl.Content = aUnit.SubTypeValue;
        l1Lbl.Content = "No details record";
        return;
      }

      img.Source = std.Bmp.Bmp;

      if (aUnit.IsFactory())
      {
        LoadFactoryLabels( aUnit, std );
      }
      else if (aUnit.IsGenerator())
      {
        LoadGeneratorLabels( aUnit, std );
      }
      else
      {
        LoadStorageLabels( aUnit, std );
      }

      // Reached on every path that found a details record.
      UpgradeBtn.IsEnabled = false;
    }

    /// <summary>
    /// Storage units only receive, so both the input and output buttons are disabled and the output
    /// line is fixed to None.
    /// </summary>
    private void LoadStorageLabels( OrcanomicUnitItem aUnit, SubTypeDetails std )
    {
      string desc = std.CommodityName;

      // The owner falls back to "Unknown" when no player is found for the side, giving a title
      // such as "Unknown - " followed by the commodity name.
      string title = (Utility.Work.mAlliances.GetPlayerFromSide(aUnit.SideValue)?.NameValue ?? "Unknown") + " - " + desc;
      titleLbl.Content = title;

      l1Lbl.Content = std.Description;

      // Display inputs

      inpLbl.Content = "Only stores other's output.";
      contentsLbl.Content = "Contents: " + aUnit.GetContentsDesc();
      DisplayInputsOnLeft( aUnit, std );

      outputLbl.Content = "Outputs:  None";
      SetProblemLabel( aUnit.Errmsg );


      inputBtn.IsEnabled = false;
      outputBtn.IsEnabled = false;
    }

    /// <summary>
    /// Generators need no inputs, so contents stay blank and neither panel is filled. Only the
    /// input button is disabled, leaving output targets editable.
    /// </summary>
    private void LoadGeneratorLabels( OrcanomicUnitItem aUnit, SubTypeDetails std )
    {
      string desc = std.CommodityName;

      string title = (Utility.Work.mAlliances.GetPlayerFromSide(aUnit.SideValue)?.NameValue ?? "Unknown") + " - " + desc;
      titleLbl.Content = title;

      l1Lbl.Content = std.Description;

      // Display inputs

      inpLbl.Content = "Does not need anything to produce.";
      contentsLbl.Content = "";
      SetOutputProblem( aUnit );

      inputBtn.IsEnabled = false;
    }

    /// <summary>
    /// Re-reads the details record from the unit so click handlers can refresh the output line.
    /// When no record or matching output sub-type is found, the commodity name falls back to
    /// "unknown". The quantity shown is always 1.
    /// </summary>
    private void SetOutputProblem( OrcanomicUnitItem aUnit )
    {
      SubTypeDetails std = aUnit.GetSubDetails();
      string comName = Utility.mSubL.Find( x => x.SType == std?.OType )?.CommodityName ?? "unknown";
      outputLbl.Content = "Outputs:  1 " + comName + "   (To " + aUnit.GenOName() + ")";
      SetProblemLabel( aUnit.Errmsg );
    }

    private void SetProblemLabel( string errmsg )
    {
      // Null or empty clears the label instead of showing a bare "Problem: " prefix.
      if (!string.IsNullOrEmpty( errmsg ))
        problemLbl.Content = "Problem: " + errmsg;
      else
        problemLbl.Content = "";
    }

    private void LoadFactoryLabels( OrcanomicUnitItem aUnit, SubTypeDetails std )
    {
      string desc = std.CommodityName;

      string title = (Utility.Work.mAlliances.GetPlayerFromSide(aUnit.SideValue)?.NameValue ?? "Unknown") + " - " + desc;
      titleLbl.Content = title;

      l1Lbl.Content = std.Description;

      // Display inputs

      inpLbl.Content = "Need:  " + aUnit.GetNeedsString() + " ---  First from own Contents.";
      contentsLbl.Content = "Contents: " + aUnit.GetContentsDesc();
      DisplayInputsOnLeft( aUnit, std );
      DisplayStorageOnRight( aUnit, std );
      // std is non-null here because the constructor returns early without a record.
      string comName = Utility.mSubL.Find( x => x.SType == std.OType  )?.CommodityName ?? "unknown";
      outputLbl.Content = "Outputs:  1 " + comName + "   (To " + aUnit.GenOName() + ")";

      // Tests Errmsg but displays FullErrmsg, unlike SetProblemLabel, which shows Errmsg itself.
      if (!string.IsNullOrEmpty( aUnit.Errmsg ))
        problemLbl.Content = "Problem: " + aUnit.FullErrmsg;
      else
        problemLbl.Content = "";
    }

    /// <summary>
    /// Appends a heading, one label per good found from the square's inputs, then a 30-high empty
    /// label as a spacer. Because it only appends, callers redrawing must clear spR first.
    /// </summary>
    private void DisplayStorageOnRight( OrcanomicUnitItem aUnit, SubTypeDetails aStd )
    {
      Label lb3 = new Label
      {
                Content =    "Then input any combination of: ",
                FontSize =   18,
                FontWeight = FontWeights.DemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment =   VerticalAlignment.Center,
                Foreground =          Brushes.Purple
      };
      spR.Children.Add( lb3 );

      List<OrcaSubTypeLoc> goods = GameBoard.FacGetGoodsFromInputs( mSq.Row, mSq.Col, aUnit );

      DisplaySubTypeLocList(spR, goods, "from");

      spR.Children.Add( new Label
      {
                Height = 30
      } );

    }

    private void DisplayInputsOnLeft( OrcanomicUnitItem aUnit, SubTypeDetails std )
    {
      Label lb3 = new Label
      {
                Content =     "Contents received from:",
                FontSize =    18,
                FontWeight =  FontWeights.DemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment =   VerticalAlignment.Center,
                Foreground =          Brushes.Purple
      };
      spL.Children.Add( lb3 );

      string comName = Utility.mSubL.Find( x => x.SType == std.OType )?.CommodityName;

      List<OrcaSubTypeLoc> goods = GameBoard.FacGetGoodsFromOutputs( mSq.Row, mSq.Col, aUnit );
      DisplaySubTypeLocList( spL, goods, "to" );

    }

    /// <summary>
    /// Each label is named from the base name plus its index, e.g. "from0", "from1". A sub-type
    /// with no details record shows an empty commodity name, e.g. " at [R2, C5]".
    /// </summary>
    private void DisplaySubTypeLocList( System.Windows.Controls.StackPanel aSp, List<OrcaSubTypeLoc> fromL, string aBaseName )
    {
      for (int j = 0; j < fromL.Count; j++)
      {
        OrcaSubTypeLoc item = fromL[j];
        SubTypeDetails std = Utility.mSubL.Find( x => x.SType == item.SubType );

        Label lb4 = new Label
        {
                    Name =    aBaseName + j.ToString(),
                    Content = std?.CommodityName + " at [R" + item.Row.ToString() + ", C" + item.Column.ToString() + "]",
                    FontSize = 16,
                    FontWeight = FontWeights.DemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
        };
        aSp.Children.Add( lb4 );
      }
    }

    /// <summary>
    /// Acts on the square's first unit location, not on mUnit. Dependencies are removed while the
    /// unit is still in Spies, so the board can still resolve it. Setting DialogResult closes the
    /// window and returns true to the ShowDialog caller.
    /// </summary>
    private void DestroyBtn_Click( object sender, RoutedEventArgs e )
    {
      // Make sure there is a unit to destroy

      List<OrcaUnitLoc> these = mSq.GetOrcaUnits();

      if ((these == null) || (these.Count == 0))
      {
        ResultBox.ShowError("Unable to find units in square to destroy.");
        return;
      }

      OrcanomicUnitItem unitItem = these[0].UnitItem;

      if (unitItem == null)
      {
        ResultBox.ShowError("Unable to find unit to destroy.");
        return;
      }

      // Before removing the unit, remove any dependencies other units may have on it

      Utility.Work.Board.RemoveDependencies(these[0]);

      mSq.Spies.Remove( unitItem );
      DialogResult = true;
      
    }

    /// <summary>
    /// Offers the qualifying neighbours plus a None entry, with the current outputs preselected,
    /// and takes GetOutputs without checking how the chooser closed. Arrows are rebuilt at the
    /// current zoom so the board drawing matches the new links. The problem message is then set
    /// from whether a valid output location exists.
    /// </summary>
    private void outputBtn_Click( object sender, RoutedEventArgs e )
    {
      OrcaUnitLoc oul = mSq.GetFirstOrcaLoc();
      OrcanomicUnitItem oui = oul.UnitItem;
      string unitName = OrcanomicUnitItem.GetUnitSubTypeName( oui.SubTypeValue );

      List<OrcaUnitLoc> available = PossibleOutputsToLocs( oui.Outputs );
      List<OrcaUnitLoc> current = SerializablePointsToLocs( oui.Outputs );

      var dlg = new SelectLocChoice(available, current, "Adjust " + unitName + " Outputs");
      dlg.CenterInScreen();
      dlg.ShowDialog();

      oui.Outputs = dlg.GetOutputs();
      int id = oui.IdValue;
      oui.IoRectangles = oui.CreateIoArrowList(mSq.Row, mSq.Col, Utility.ZoomImageCpx.ZoomLevel, id);

      string msg = Utility.Work.Board.HasValidOutputLocation( oul ) ? "" : "No valid output location"; 

      oui.SetFullAndErrmsg( msg );
      SetOutputProblem( oui );
    }

    /// <summary>
    /// Same flow as the output button, but the message is always empty, which clears any earlier
    /// problem. The right panel is cleared before redrawing because DisplayStorageOnRight only
    /// appends.
    /// </summary>
    private void inputBtn_Click( object sender, RoutedEventArgs e )
    {

      OrcanomicUnitItem oui = mSq.GetFirstOrcaLoc().UnitItem;
      string unitName = OrcanomicUnitItem.GetUnitSubTypeName( oui.SubTypeValue );

      List<OrcaUnitLoc> available = PossibleInputsToLocs(  oui.Inputs );
      List<OrcaUnitLoc> current = SerializablePointsToLocs( oui.Inputs );

      var dlg = new SelectLocChoice(available, current, "Adjust " + unitName + " Inputs");
      dlg.CenterInScreen();
      dlg.ShowDialog();

      oui.Inputs = dlg.GetInputs();
      int id = oui.IdValue;
      oui.IoRectangles = oui.CreateIoArrowList(mSq.Row, mSq.Col, Utility.ZoomImageCpx.ZoomLevel, id);

      // Clear then redraw the right side
      string msg = "";
      SubTypeDetails std = oui.GetSubDetails();
      spR.Children.Clear();
      DisplayStorageOnRight( oui, std );

      oui.SetFullAndErrmsg( msg );
      SetOutputProblem( oui );
    }

    /// <summary>
    /// Looks one square out, including full squares. A neighbour qualifies only if its first unit
    /// is STOR_ALL.
    /// </summary>
    private List<OrcaUnitLoc> PossibleInputsToLocs( List<SerializablePoint> aPoints )
    {
      List<OrcaUnitLoc> retVal = new List<OrcaUnitLoc>();

      // Get surrounding squares

      List<Square> surround = Utility.Work.Board.GetAllValidSquaresWithinDistance(mSq.Row,
          mSq.Col, 1, false, aIncludeFull: true);

      OrcanomicUnitItem.UnitSubType outType = SubTypeDetails.GetOutputType( mSq.GetFirstOrcaUnit().SubTypeValue );

      foreach (Square sq in surround)
      {
        // Use the first unit
        OrcaUnitLoc oul = sq.GetFirstOrcaLoc();

        if ((oul == null) || (oul.UnitItem == null))
          continue;

        if (oul.UnitItem.SubTypeValue == OrcanomicUnitItem.UnitSubType.STOR_ALL)
        {
          retVal.Add( oul );
        }
      }

      // Add 'None' as an option
      retVal.Add( new OrcaUnitLoc( null, -1, -1 ) );

      return retVal;
    }

    /// <summary>
    /// A neighbour qualifies when its first unit accepts this square's first unit's output type.
    /// The list ends with the same null, -1,-1 None entry.
    /// </summary>
    private List<OrcaUnitLoc> PossibleOutputsToLocs( List<SerializablePoint> aPoints )
    {
      List<OrcaUnitLoc> retVal = new List<OrcaUnitLoc>();

      // Get surrounding squares

      List<Square> surround = Utility.Work.Board.GetAllValidSquaresWithinDistance(mSq.Row,
          mSq.Col, 1, false, aIncludeFull: true);

      OrcanomicUnitItem.UnitSubType outType = SubTypeDetails.GetOutputType(
          mSq.GetOrcaUnits()[0].UnitItem.SubTypeValue );

      foreach (Square sq in surround)
      {
        // Use the first unit
        OrcaUnitLoc oul = sq.GetOrcaUnits().FirstOrDefault();

        if ((oul == null) || (oul.UnitItem == null))
          continue;

        OrcanomicUnitItem orcaU = oul.UnitItem;
        bool ok = orcaU.Accepts( outType );
        if (ok)
        {
          retVal.Add( oul );
        }
      }
      // Add 'None' as an option
      retVal.Add( new OrcaUnitLoc( null, -1, -1 ) );

      return retVal;
    }

    /// <summary>
    /// Points store the column in X and the row in Y, so the point X=4, Y=2 maps to the square at
    /// row 2, column 4. Each square must hold at least one unit, since index 0 is read.
    /// </summary>
    private List<OrcaUnitLoc> SerializablePointsToLocs( List<SerializablePoint> aPoints )
    {
      List<OrcaUnitLoc> retVal = new List<OrcaUnitLoc>();

      foreach (SerializablePoint point in aPoints)
      {
        Square sq = Utility.Work.Board.GetSquare(point.Y, point.X);
        OrcaUnitLoc oul = new OrcaUnitLoc(sq.GetOrcaUnits()[0].UnitItem, point.Y, point.X);
        retVal.Add( oul );
      }

      return retVal;
    }
  }
}
