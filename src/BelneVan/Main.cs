/*
 * Start form of the wizard. Clicking Start builds the five wizard pages, adds each one to the tab
 * control, registers it with one WizardController and then starts the wizard. Hover handlers show
 * a hint for each connection button in label1.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BelneVan.Classes;

namespace BelneVan
{
    public partial class Main : Form
    {
        private Font fontSetting;
        /// <summary>
        /// One controller for the form's lifetime, shared by every run started from this form.
        /// </summary>
        WizardController wctrl = new WizardController();

        public Main()
        {
            InitializeComponent();

            this.Text = "CTRL Burn v1.00";

            label1.Text = " ";

            fontSetting = label2.Font;
            label2.Top = label2.Top + 5;
        }

        private void bt_direct_MouseHover(object sender, EventArgs e)
        {
            label1.Text = "Use Direct (RS232/USB) communication";
        }

        private void bt_ethernet_MouseHover(object sender, EventArgs e)
        {
            label1.Text = "Use Ethernet communication";
        }

        private void bt_direct_MouseLeave(object sender, EventArgs e)
        {
            label1.Text = " ";
        }

        private void bt_ethernet_MouseLeave(object sender, EventArgs e)
        {
            label1.Text = " ";
        }

        private void label2_MouseHover(object sender, EventArgs e)
        {
            label2.ForeColor = Color.Blue;
        }

        private void label2_MouseLeave(object sender, EventArgs e)
        {
            label2.ForeColor = Color.Black;
        }

        private void bt_ethernet_Click(object sender, EventArgs e)
        {
            // Previously used IP addresses are read from the registry history and handed to the
            // connect page as its choices.
            ArrayList myArrayList = new ArrayList();
            ClsIPAddressFIFO myFIFO = new ClsIPAddressFIFO();
        
            myFIFO.LoadFromRegistry();
            for (int i = 0; i < myFIFO.Count; i++)
                myArrayList.Add(myFIFO.GetAddressOnIndex(i));

            // Page order fixes the controller's step numbers: connect 0, file 1, summary 2, upload
            // 3, results 4. Each page joins the tab control before AddDialog, because the
            // controller finds the tabs through the page's parent.
            WT_Connect connect = new WT_Connect("Connection values", false, true, true);
            wizardPages1.Controls.Add(connect);
            wctrl.AddDialog(connect);
            connect.SetValues(myArrayList);

            WT_File wt_file = new WT_File("File selection", true, true, true);
            wizardPages1.Controls.Add(wt_file);
            wctrl.AddDialog(wt_file);
            
            WT_Summary summary = new WT_Summary("Summary", true, true, true);
            wizardPages1.Controls.Add(summary);
            wctrl.AddDialog(summary);
            
            // The upload page is created with all three flags false. The controller leaves it when
            // the upload end event arrives.
            WT_Upload upload = new WT_Upload("Upload progress", false, false, false);
            wizardPages1.Controls.Add(upload);
            wctrl.AddDialog(upload);

            WT_Results results = new WT_Results("Upload result", true, false, true);
            wizardPages1.Controls.Add(results);
            wctrl.AddDialog(results);
            
            // Shows the connect page at tab 1, after this start tab.
            wctrl.StartWizard();
        }

        private void label2_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Click Test", "Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void bt_direct_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Unknown error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
