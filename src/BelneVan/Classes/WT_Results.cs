/*
 * Final wizard page showing the upload outcome. SetValues expects the result text first and an OK
 * flag second, and a true flag disables Back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BelneVan.Classes {
    public class WT_Results : WizardTab {
        private delegate void D_SetValues(System.Collections.ArrayList al);

        private Label lbCaption;
        private Label lbResults;

        public WT_Results(string title, bool previous, bool next, bool finish)
            : base(title, previous, next, finish) {
            InitializeComponent();
        }

        // Initialization
        private void InitializeComponent() {
            this.lbCaption = new Label();
            this.lbCaption.Text = "Results:";
            this.lbCaption.Font = new Font(lbCaption.Font.FontFamily, 10, FontStyle.Bold);
            this.lbCaption.AutoSize = true;
            this.lbCaption.Top = 30;
            this.lbCaption.Left = GUI_LEFT_ALIGNMENT;
            this.lbResults = new Label();
            this.lbResults.Text = "Upload:";
            this.lbResults.Top = lbCaption.Top + lbCaption.Height + 20;
            this.lbResults.AutoSize = true;
            this.lbResults.Left = GUI_LEFT_ALIGNMENT;
            this.Controls.AddRange(new Control[] { lbCaption, lbResults });

            this.previousButton.Text = "Back";
            this.nextButton.Text = "Next";
            this.finishButton.Text = "Finish";

            this.previousButton.Visible = true;
            this.nextButton.Visible = true;
            this.finishButton.Visible = true;
        }


        public override void SetValues(System.Collections.ArrayList al) {
            // Can be called on a worker thread after a timed flash, so it re-invokes itself on the
            // UI thread before touching the labels.
            if (lbCaption.InvokeRequired) {
                D_SetValues ds = new D_SetValues(SetValues);
                Invoke(ds, new object[] {al});
            }
            else {
                this.lbResults.Text = al[0] as string;
                if ((bool)al[1]) this.previousButton.Enabled = false;
            }
        }
    }
}
