/*
 * Wizard page that shows a bold "Summary:" caption and three info labels stacked below it, with
 * Back, Flash and Cancel buttons. The label texts are placeholders until SetValues replaces them
 * with list items 0, 1 and 2, in that order. The file name label also gets a tooltip, so its full
 * text can be read when the label is cut off with an ellipsis.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace BelneVan.Classes
{
    public class WT_Summary : WizardTab
    {
        //UI elements
        Label lbCaption;
        Label lbControllerInfo;
        Label lbBootloaderInfo;
        Label lbFileNameInfo;

        ToolTip ttFileNameInfo;

        public WT_Summary(string title, bool previous, bool next, bool finish)
            : base (title, previous, next, finish)
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            //new instance labels
            lbCaption = new Label();
            lbControllerInfo = new Label();
            lbBootloaderInfo = new Label();
            lbFileNameInfo = new Label();

            //setting label properties
            lbCaption.Text = "Summary:";
            lbCaption.Font = new Font(lbCaption.Font.FontFamily, 10, FontStyle.Bold);
            lbCaption.AutoSize = true;
            lbCaption.Top = 30;
            lbCaption.Left = GUI_LEFT_ALIGNMENT;

            lbControllerInfo.Text = "System ACX fw version X.XX";
            lbControllerInfo.AutoSize = true;
            lbControllerInfo.Top = lbCaption.Top + lbCaption.Height + 15;
            lbControllerInfo.Left = GUI_LEFT_ALIGNMENT;

            lbBootloaderInfo.Text = "Bootloader version Y.YY";
            lbBootloaderInfo.AutoSize = true;
            lbBootloaderInfo.Top = lbControllerInfo.Top + lbControllerInfo.Height + 5;
            lbBootloaderInfo.Left = lbControllerInfo.Left;

            lbFileNameInfo.Text = "Bootloader version Y.YY";
            lbFileNameInfo.AutoSize = true;
            lbFileNameInfo.Top = lbBootloaderInfo.Top + lbBootloaderInfo.Height + 5;
            lbFileNameInfo.Left = lbBootloaderInfo.Left;
            lbFileNameInfo.AutoEllipsis = true;

            ttFileNameInfo = new ToolTip();

            this.Controls.AddRange(new Control[] { lbCaption, lbControllerInfo, lbBootloaderInfo, lbFileNameInfo});

            previousButton.Text = "Back";
            nextButton.Text = "Flash";
            finishButton.Text = "Cancel";
        }

        /// <summary>
        /// Because valuess are not known at the moment of class construction, they can not be initialized in construction process
        /// label value must be changed later
        /// </summary>
        public override void SetValues(ArrayList al)
        {
            // The list needs at least three items, and an item that is not a string leaves its
            // label empty.
            lbControllerInfo.Text = al[0] as string;
            lbBootloaderInfo.Text = al[1] as string;
            lbFileNameInfo.Text = al[2] as string;

            ttFileNameInfo.SetToolTip(lbFileNameInfo, al[2] as string);
            ttFileNameInfo.SetToolTip(lbBootloaderInfo, "Bootloader version info.");
        }
    }
}
