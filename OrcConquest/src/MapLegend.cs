using NLog;
using OrcConquestLib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WpfGameLib;

namespace OrcConquest
{
    /// <summary>
    /// The map legend drawn in a corner of the board. The board colours hexes by owner while the
    /// legend is Ownership, and this box names the side behind each colour.
    /// </summary>
    public class MapLegend
    {
        public enum LegendType
        {
            NoLegend,
            Ownership
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The largest box the legend may take; its actual size follows its contents.
        /// </summary>
        private int mWidth;
        private int mHeight;
        private Label mLegendBox;

        public LegendType CurrentLegend { get; set; }

        /// <summary>
        /// Height of the box built by the last SetLegend, used to place it above the board's
        /// bottom edge.
        /// </summary>
        public double Height { get; private set; }

        public MapLegend(int aWidth, int aHeight)
        {
            mWidth = aWidth;
            mHeight = aHeight;
            mLegendBox = null;
            Height = 0;
            CurrentLegend = LegendType.Ownership;
        }

        /// <summary>
        /// The legend button steps through the types in order and wraps round.
        /// </summary>
        public LegendType GetNextLegendType()
        {
            switch (CurrentLegend)
            {
                case LegendType.NoLegend:
                    return LegendType.Ownership;
                default:
                    return LegendType.NoLegend;
            }
        }

        /// <summary>
        /// The three caption lines of the legend button, which name the legend a click switches to.
        /// </summary>
        public static void LegendTypeToButtonLines(LegendType aType, out string aLine1,
            out string aLine2, out string aLine3)
        {
            switch (aType)
            {
                case LegendType.Ownership:
                    aLine1 = "Show";
                    aLine2 = "Ownership";
                    aLine3 = "Legend";
                    break;
                default:
                    aLine1 = "Hide";
                    aLine2 = "Ownership";
                    aLine3 = "Legend";
                    break;
            }
        }

        /// <summary>
        /// The colour that marks a side's hexes and its row in the legend.
        /// </summary>
        public static Brush GetSideBrush(Utility.Side aSide)
        {
            switch (aSide)
            {
                case Utility.Side.GREEN:
                    return Brushes.Green;
                case Utility.Side.PURPLE:
                    return Brushes.Purple;
                case Utility.Side.WHITE:
                    return Brushes.White;
                case Utility.Side.BLACK:
                    return Brushes.Black;
                case Utility.Side.OTHER:
                    return Brushes.Gray;
                default:
                    return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Builds the box for the current legend: a title, then one colour and player name per
        /// player. The text grows with the zoom level.
        /// </summary>
        public void SetLegend(int aZoomLevel)
        {
            mLegendBox = null;
            Height = 0;
            if (CurrentLegend != LegendType.Ownership)
            {
                return;
            }

            double fontSize = 10 + aZoomLevel / 2;
            StackPanel rows = new StackPanel();
            rows.Children.Add(new TextBlock() { Text = "Ownership", FontSize = fontSize, FontWeight = FontWeights.Bold });
            foreach (PlayerItem pl in Utility.Work.mAlliances.GetAllPlayers())
            {
                StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
                row.Children.Add(new Rectangle()
                {
                    Width = fontSize,
                    Height = fontSize,
                    Fill = GetSideBrush(pl.SideValue),
                    Stroke = Brushes.Black,
                    StrokeThickness = 1,
                    Margin = new Thickness(0, 0, 5, 0)
                });
                row.Children.Add(new TextBlock() { Text = Utility.GetOwningSideString(pl.SideValue), FontSize = fontSize });
                rows.Children.Add(row);
            }

            mLegendBox = new Label()
            {
                Content = rows,
                Background = Brushes.LightGray,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(6),
                MaxWidth = mWidth,
                MaxHeight = mHeight
            };
            mLegendBox.Measure(new Size(mWidth, mHeight));
            Height = mLegendBox.DesiredSize.Height;
        }

        /// <summary>
        /// Places the box built by SetLegend with its top-left corner at (x, y), above the hexes
        /// and units.
        /// </summary>
        public void AddToCanvas(RectCanvas aCanvas, int x, int y)
        {
            if (mLegendBox == null)
            {
                return;
            }

            if (!aCanvas.AddLabelToCanvas(mLegendBox, x, y, 100, out string errmsg))
            {
                logger.Error("AddToCanvas: " + errmsg);
            }
        }
    }
}
