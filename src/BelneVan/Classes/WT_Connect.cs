using System.Windows.Forms;
using System.Collections;

namespace BelneVan.Classes
{
    /// <summary>
    /// First page: an address picked or typed in the combo box plus a password. Previous is hidden.
    /// </summary>
    public class WT_Connect : WizardTab
    {
        //UI elements
        Label lbIP;
        ComboBox cbIP;

        Label lbPassword;
        TextBox tbPassword;

        public WT_Connect(string title, bool previous, bool next, bool finish)
            : base (title, previous, next, finish)
        {
            InitializeComponent();
        }

        /// <summary>
        /// establishes main appearance of IP adress selection tab
        /// </summary>
        private void InitializeComponent()
        {
            //new instance of elements
            lbIP = new Label();
            cbIP = new ComboBox();

            //properties
            lbIP.Text = "IP Address:";
            lbIP.Top = 30;
            lbIP.Left = 200;

            cbIP.Name = "cbIP";
            cbIP.Text = string.Empty;
            cbIP.Top = lbIP.Top + lbIP.Height + 5;
            cbIP.Left = lbIP.Left;
            cbIP.Width = 220;

            lbPassword = new Label();
            lbPassword.Text = "Password:";
            lbPassword.Top = cbIP.Top + cbIP.Height + 20;
            lbPassword.Left = 200;

            tbPassword = new TextBox();
            tbPassword.Name = "tbPassword";
            tbPassword.Text = string.Empty;
            tbPassword.Top = lbPassword.Top + lbPassword.Height + 5;
            tbPassword.Left = lbPassword.Left;
            tbPassword.Width = 220;
            tbPassword.BorderStyle = BorderStyle.Fixed3D;
            tbPassword.UseSystemPasswordChar = true;
            tbPassword.Click += new System.EventHandler(tbPassword_Click);
            tbPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(tbPassword_KeyUp);

            this.Controls.AddRange(new Control[] { lbPassword, tbPassword });

            //buttons
            previousButton.Visible = false;

            nextButton.Text = "Connect";
            nextButton.Click += new System.EventHandler(check_data);

            finishButton.Text = "Cancel";

            this.Controls.AddRange(new Control[] { lbIP, cbIP});
        }

        private void check_data(object sender, System.EventArgs e)
        {
            if(cbIP.Text == string.Empty || tbPassword.Text == string.Empty) sender = null;
        }

        private void tbPassword_Click(object sender, System.EventArgs e)
        {
        }

        private void tbPassword_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter moves focus to Connect without clicking it.
            if(e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                nextButton.Focus();
            }
        }

        /// <summary>
        /// Gets text of the control with the given name
        /// </summary>
        /// <param name="name">Control's name.</param>
        /// <returns>Text of the control.</returns>
        public override object GetValue(string name)
        {
            // name must equal a control's Name on this page ("cbIP" or "tbPassword"). Child
            // controls are not searched, and no match makes [0] throw IndexOutOfRangeException.
            return this.Controls.Find (name, false) [0].Text;
        }

        /// <summary>
        /// Adds the given addresses to the IP address list
        /// </summary>
        /// <param name="al">List of addresses.</param>
        public override void SetValues(ArrayList al)
        {
            // Every entry must be a string or the foreach cast throws. Entries are appended, so
            // repeated calls add duplicates.
            foreach (string str in al)
            {
                cbIP.Items.Add (str);
            }
        }
    }
}
