/*
 * Wizard page asking for a COM port and a masked password, with Back hidden and the other buttons
 * relabelled Connect and Cancel. SetValues fills the port list, and GetValue hands back a named
 * child control's text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelneVan.Classes {
    public class WT_COMSET : WizardTab {

        private Label lbCOM;
        private ComboBox cbCOM;
        private Label lbPassword;
        private TextBox tbPassword;

        public WT_COMSET(string title, bool previous, bool next, bool finish) : base(title, previous, next, finish) {
            InitializeComponent();
        }

        // Initialization
        private void InitializeComponent()
        {
            this.lbCOM = new Label();
            this.lbCOM.Text = "COM Port:";
            this.lbCOM.Top = 30;
            this.lbCOM.Left = 200;

            this.cbCOM = new ComboBox();
            this.cbCOM.Name = "cbCOM";
            this.cbCOM.Text = String.Empty;
            this.cbCOM.Top = lbCOM.Top + lbCOM.Height + 5;
            this.cbCOM.Left = lbCOM.Left;
            this.cbCOM.Width = 220;

            this.lbPassword = new Label();
            this.lbPassword.Text = "Password:";
            this.lbPassword.Top = cbCOM.Top + cbCOM.Height + 20;
            this.lbPassword.Left = 200;

            this.tbPassword = new TextBox();
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Text = "";
            this.tbPassword.Top = lbPassword.Top + lbPassword.Height + 5;
            this.tbPassword.Left = lbPassword.Left;
            this.tbPassword.Width = 220;
            this.tbPassword.BorderStyle = BorderStyle.Fixed3D;
            this.tbPassword.UseSystemPasswordChar = true;
            this.tbPassword.Click += new EventHandler(tbPassword_Click);

            this.Controls.AddRange(new Control[] { lbPassword, tbPassword });
            this.previousButton.Visible = false;
            this.nextButton.Text = "Connect";
            this.nextButton.Click += new EventHandler(check_data);
            this.finishButton.Text = "Cancel";
            this.Controls.AddRange(new Control[] { lbCOM, cbCOM });
        }

        private void check_data(object sender, EventArgs e)
        {
            if ( ( cbCOM.Text == string.Empty ) || ( tbPassword.Text == string.Empty ) ) sender = null;
        }

        private void tbPassword_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Searches direct children only. A name with no matching control throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override object GetValue(string name) {
            return this.Controls.Find(name, false)[0].Text;
        }

        public override void SetValues(System.Collections.ArrayList al) {
            // Every entry must be a string. Each one is appended, so repeated calls add to the
            // existing list.
            foreach (string val in al) {
                cbCOM.Items.Add(val);
            }
        }
    }
}
