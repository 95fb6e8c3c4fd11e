using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// The game's message and report dialog: a titled list of coloured lines with a chosen font,
    /// button set and centering, plus plain error and warning boxes
    /// </summary>
    public static class ResultBox
    {
        /// <summary>
        /// Where a line sits: Center and FULL are centered, the others start at the front
        /// (left corner) of the line
        /// </summary>
        public enum CenterState
        {
            NONE,
            OFF,
            FRONT,
            Center,
            FULL
        }

        private const int Gap = 12;

        // -----------------------------------------------------

        /// <summary>
        /// Show a text in a titled box
        /// </summary>
        public static DialogResult Show(
            string              aTitle,
            string              aText,
            IWin32Window        aOwner   = null,
            bool                aTopMost = false,
            CenterState         aCenter  = CenterState.NONE,
            MessageBoxButtons   aButtons = MessageBoxButtons.OK)
        {
            List<ResultLine> lines = new List<ResultLine>() { new ResultLine(aText, aCenter) };
            return Show(aTitle, lines, aOwner, aTopMost, aButtons, null);
        }

        /// <summary>
        /// Show a list of plain black lines in the given font
        /// </summary>
        public static DialogResult ShowF(
            string              aTitle,
            List<string>        aLines,
            Font                aFont,
            bool                aTopMost)
        {
            List<ResultLine> lines = new List<ResultLine>();
            foreach (string line in aLines)
            {
                lines.Add(new ResultLine(line));
            }
            return Show(aTitle, lines, null, aTopMost, MessageBoxButtons.OK, aFont);
        }

        /// <summary>
        /// Show an error text with the error icon
        /// </summary>
        public static DialogResult ShowError(string aText, IWin32Window aOwner = null)
        {
            return MessageBox.Show(aOwner, aText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Show a warning text with the warning icon
        /// </summary>
        public static DialogResult ShowWarning(string aText, IWin32Window aOwner = null)
        {
            return MessageBox.Show(aOwner, aText, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Show the lines, each in its colour and centering, in a modal box. A null font uses the
        /// default dialog font. aTopMost keeps the box above all other windows.
        /// </summary>
        public static DialogResult Show(
            string              aTitle,
            List<ResultLine>    aLines,
            IWin32Window        aOwner,
            bool                aTopMost,
            MessageBoxButtons   aButtons,
            Font                aFont)
        {
            using (Form form = new Form())
            {
                form.Text            = aTitle;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox     = false;
                form.MaximizeBox     = false;
                form.ShowInTaskbar   = false;
                form.TopMost         = aTopMost;
                form.StartPosition   = (aOwner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen);

                Font font = aFont ?? form.Font;

                // Measure every line first so the centered ones can share the widest width.
                List<Size> sizes = new List<Size>();
                int width = 0, height = 0;
                foreach (ResultLine line in aLines)
                {
                    Size size = TextRenderer.MeasureText(string.IsNullOrEmpty(line.Text) ? " " : line.Text, font);
                    sizes.Add(size);
                    width   = Math.Max(width, size.Width);
                    height += size.Height;
                }

                Panel panel = new Panel();
                panel.AutoScroll = true;
                panel.Location   = new Point(Gap, Gap);

                int y = 0;
                for (int i = 0; i < aLines.Count; i++)
                {
                    ResultLine line  = aLines[i];
                    Label      label = new Label();
                    label.AutoSize  = false;
                    label.Text      = line.Text;
                    label.Font      = font;
                    label.ForeColor = (line.LineBrush is SolidBrush solid ? solid.Color : Color.Black);
                    label.TextAlign = (line.Center == CenterState.Center || line.Center == CenterState.FULL
                        ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft);
                    label.Bounds    = new Rectangle(0, y, width, sizes[i].Height);
                    panel.Controls.Add(label);
                    y += sizes[i].Height;
                }

                // A long report scrolls instead of running off the screen.
                Rectangle screen = Screen.PrimaryScreen != null ? Screen.PrimaryScreen.WorkingArea : new Rectangle(0, 0, 1024, 768);
                int panelWidth   = Math.Min(width, screen.Width * 9 / 10);
                int panelHeight  = Math.Min(height, screen.Height * 2 / 3);
                if (panelHeight < height)
                {
                    panelWidth += SystemInformation.VerticalScrollBarWidth;
                }
                if (panelWidth < width)
                {
                    panelHeight += SystemInformation.HorizontalScrollBarHeight;
                }
                panel.Size = new Size(panelWidth, panelHeight);
                form.Controls.Add(panel);

                // The buttons sit right-aligned under the lines, in MessageBox order.
                List<Button> buttons = new List<Button>();
                foreach (DialogResult result in ButtonResults(aButtons))
                {
                    Button button = new Button();
                    button.Text         = result.ToString();
                    button.DialogResult = result;
                    buttons.Add(button);
                }

                int buttonsWidth = 0;
                foreach (Button button in buttons)
                {
                    buttonsWidth += button.Width + Gap;
                }

                int clientWidth = Math.Max(panelWidth, buttonsWidth - Gap) + 2 * Gap;
                int buttonTop   = panel.Bottom + Gap;
                int x           = clientWidth - buttonsWidth;
                foreach (Button button in buttons)
                {
                    button.Location = new Point(x, buttonTop);
                    form.Controls.Add(button);
                    x += button.Width + Gap;
                }

                form.ClientSize   = new Size(clientWidth, buttonTop + buttons[0].Height + Gap);
                form.AcceptButton = buttons[0];
                form.CancelButton = buttons[buttons.Count - 1];

                return (aOwner != null ? form.ShowDialog(aOwner) : form.ShowDialog());
            }
        }

        /// <summary>
        /// The results of the buttons of a button set, in MessageBox order
        /// </summary>
        private static DialogResult[] ButtonResults(MessageBoxButtons aButtons)
        {
            switch (aButtons)
            {
                case MessageBoxButtons.OKCancel:            return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:         return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:               return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:         return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.CancelTryContinue:   return new[] { DialogResult.Cancel, DialogResult.TryAgain, DialogResult.Continue };

                default:                                    return new[] { DialogResult.OK };
            }
        }
    }
}
