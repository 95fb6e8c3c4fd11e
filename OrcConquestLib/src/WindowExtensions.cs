/*
 * Centers a WPF window within the desktop work area, the screen space the taskbar leaves free.
 */
using System.Windows;
using System.Windows.Interop;
using NLog;

namespace OrcConquestLib
{
    public static class WindowExtensions
    {
        private static bool m_firstTime = true;
        public static void CenterInScreen(this Window window)
        {
            double width = window.ActualWidth;
            double height = window.ActualHeight;

            // While m_firstTime holds, an explicit Width or Height is used in place of the
            // laid-out size; NaN means the size is Auto.
            if (m_firstTime)
            {
                if (!double.IsNaN(window.Width))
                {
                    width = window.Width;
                }
                if (!double.IsNaN(window.Height))
                {
                    height = window.Height;
                }
            }

            // Example: a work area 1920 wide starting at 0 and a width of 800 give Left 560.
            window.Left = ((SystemParameters.WorkArea.Width - width) / 2) + SystemParameters.WorkArea.Left;
            window.Top = ((SystemParameters.WorkArea.Height - height) / 2) + SystemParameters.WorkArea.Top;
        }
    }
}
