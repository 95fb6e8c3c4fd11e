using System;
using System.Windows;
using System.Windows.Controls;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for ScrollUc.xaml: the board with a frame of scroll buttons around it.
    /// </summary>
    public partial class ScrollUc : UserControl
    {
        public delegate void ScrollButtonHandler(object sender, SelectEventArgs e);
        public event ScrollButtonHandler OnScrollButton = null;

        public ScrollUc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each button's Tag names its SquareDisplayBoardUc.ScrollType, which is passed on boxed
        /// as the SelectedObject.
        /// </summary>
        private void ScrollBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            SquareDisplayBoardUc.ScrollType stype = (SquareDisplayBoardUc.ScrollType)Enum.Parse(
                typeof(SquareDisplayBoardUc.ScrollType), (string)btn.Tag);
            this.OnScrollButton?.Invoke(this, new SelectEventArgs(stype));
        }
    }
}
