/*
 * Wizard page showing flash progress as a 0–100 bar with a status line. GetValue("UpdateFnc")
 * hands out UpdateProgress wrapped in a CallbackDelegate, which the controller passes to the
 * Bootloader or a FlashWait timer as the progress sink.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BelneVan.Classes {
    public class WT_Upload : WizardTab {
        private delegate void D_UpdateProgress(int val, string info);

        private Label lbCaption;
        private Label lbInfo;
        private ProgressBar pbUpload;

        public WT_Upload(string title, bool previous, bool next, bool finish)
            : base(title, previous, next, finish) {
            InitializeComponent();
        }

        // Initialization
        private void InitializeComponent() {
            this.lbCaption = new Label();
            this.lbCaption.Text = "Programming ...";
            this.lbCaption.Font = new Font(lbCaption.Font.FontFamily, 10, FontStyle.Bold);
            this.lbCaption.AutoSize = true;
            this.lbCaption.Top = 30;
            this.lbCaption.Left = GUI_LEFT_ALIGNMENT;
            this.lbInfo = new Label();
            this.lbInfo.Text = "Upload:";
            this.lbInfo.Top = lbCaption.Top + lbCaption.Height + 20;
            this.lbInfo.AutoSize = true;
            this.lbInfo.Left = GUI_LEFT_ALIGNMENT;
            this.pbUpload = new ProgressBar();
            this.pbUpload.Name = "pbUpload";
            this.pbUpload.Top = lbInfo.Top + lbInfo.Height + 5;
            this.pbUpload.Left = GUI_LEFT_ALIGNMENT;
            this.pbUpload.Width = 220;
            this.pbUpload.Height = lbInfo.Height - lbInfo.Height / 4;
            this.pbUpload.Minimum = 0;
            this.pbUpload.Maximum = 100;
            this.pbUpload.Value = 0;
            this.Controls.AddRange(new Control[] { lbCaption, lbInfo, pbUpload });
            this.previousButton.Text = "Back";
            this.nextButton.Text = "Flash";
            this.finishButton.Text = "Cancel";
        }

        public void UpdateProgress(int val, string info) {
            // Progress arrives on worker threads, so the call is re-marshalled to the UI thread.
            // Values over 100 are capped to stay within the bar's Maximum.
            if (pbUpload.InvokeRequired) {
                FWUploader.D_UpdateProgress d = new FWUploader.D_UpdateProgress(UpdateProgress);
                this.Invoke(d, new object[] { val, info });
            }
            else {
                if (val > 100) val = 100;
                pbUpload.Value = val;
                lbInfo.Text = info;
            }
        }

        public override object GetValue(string name) {
            if (name == "UpdateFnc") {
                return new CallbackDelegate(new FWUploader.D_UpdateProgress(UpdateProgress));
            }
            // Any other name returns the first matching direct child control itself, not its text.
            return this.Controls.Find(name, false)[0];
        }
    }
}
