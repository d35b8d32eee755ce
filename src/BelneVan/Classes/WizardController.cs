/*
 * Drives a tabbed wizard that connects to a controller, checks a firmware file, flashes it and
 * shows the result. Pages are kept in the order they were added, and wizardIndex names the current
 * one; a page at wizardIndex sits at tab wizardIndex + 1, because tab 0 is the start page. Next
 * runs ProcessData_Next for the page being entered, which reads the previous page's inputs into
 * the shared Bootloader and fills the new page. Upload completion arrives through
 * Wizard_UploadEnd, possibly by way of a FlashWait thread, and moves on to the results page.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace BelneVan.Classes {
    public class WizardController {
        /// <summary>
        /// Set by Finish. Together with wizardIndex it decides in StartWizard whether a new run may
        /// begin.
        /// </summary>
        private bool complete = false;
        /// <summary>
        /// -1 means not started, or reset after finishing on the results page. Otherwise it is the
        /// position in wizardDialogs.
        /// </summary>
        private int wizardIndex = -1;
        private System.Collections.ArrayList wizardDialogs = new System.Collections.ArrayList();
        /// <summary>
        /// Created anew for each "GCC" upload end in Wizard_UploadEnd.
        /// </summary>
        private FlashWait flashWait = null;
        /// <summary>
        /// One Bootloader is shared by every step, so address, password and file settings made on
        /// earlier pages carry through to the connection and flashing steps.
        /// </summary>
        private Bootloader bootloader = new Bootloader();
        /// <summary>
        /// Last upload outcome, kept by Wizard_UploadEnd until ProcessData_Next hands it to the
        /// results page and the report.
        /// </summary>
        private string m_strResult = String.Empty;
        private bool m_OK = false;

        public WizardController() {
        }

        public bool Complete {
            get {
                return complete;
            }
        }

        public System.Collections.ArrayList Dialogs {
            get {
                return wizardDialogs;
            }
        }

        /// <summary>
        /// Pages must implement IWizardDialog. Their Previous, Next and Finish buttons, where
        /// present, are wired to this controller, so the order of adding is the navigation order.
        /// Anything else throws and is not added.
        /// </summary>
        public void AddDialog(WizardTab dialog) {
            IWizardDialog wizDialog = dialog as IWizardDialog;

            if (wizDialog != null) {
                wizardDialogs.Add(wizDialog);
                if (wizDialog.NavigatePrevious != null) {
                    wizDialog.NavigatePrevious.Click += new EventHandler(Wizard_NavigatePrevious);
                }
                if (wizDialog.NavigateNext != null) {
                    wizDialog.NavigateNext.Click += new EventHandler(Wizard_NavigateNext);
                }
                if (wizDialog.NavigateFinish != null) {
                    wizDialog.NavigateFinish.Click += new EventHandler(Wizard_NavigateFinish);
                }
            }
            else {
                throw new Exception("Wizard dialogs must support IWizardDialog");
            }
        }

        /// <summary>
        /// Needs at least one page, and throws while a run is in progress (index not -1 and not
        /// complete). It resets the run and shows the first wizard page at tab 1.
        /// </summary>
        public void StartWizard() {
            if (wizardDialogs.Count < 1) {
                throw new Exception("Must add dialogs to the wizard");
            }
            if (wizardIndex != -1 && complete != true) {
                throw new Exception("Wizard has already been started");
            }
            complete = false;
            wizardIndex = 0;

            // Set dialog and show
            TabPage tp = wizardDialogs[wizardIndex] as TabPage;
            // The page must already sit in a TabControl. Without one, the index is set but no tab
            // changes.
            TabControl wizardPages = tp.Parent as TabControl;
            if (wizardPages != null) {
                wizardPages.SelectedIndex = wizardIndex + 1;
            }
        }

        /// <summary>
        /// Moving past the last page is handled as Finish, with the index restored first so Finish
        /// sees the last page. Otherwise the index advances before ProcessData_Next, so that method
        /// can tell by it which page is being entered. On false the index falls back and the tab
        /// stays.
        /// </summary>
        public void Wizard_NavigateNext(object sender, EventArgs e) {
            wizardIndex++;
            if (wizardIndex == wizardDialogs.Count) {
                wizardIndex--;
                Wizard_NavigateFinish(sender, e);
            }
            else {
                TabPage tp = wizardDialogs[wizardIndex] as TabPage;
                TabControl wizardPages = tp.Parent as TabControl;
                if (ProcessData_Next() == false) wizardIndex--;
                else {
                    if (wizardPages != null) {
                        // Can be reached from Wizard_UploadEnd on the FlashWait thread, so the tab
                        // change is marshalled to the UI thread.
                        if (wizardPages.InvokeRequired) {
                            D_Void setPage = () => { wizardPages.SelectedIndex = wizardIndex + 1; };
                            wizardPages.Invoke(setPage);
                        }
                        else {
                            wizardPages.SelectedIndex = wizardIndex + 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the file page (index 1) sends a controller reset. From the results page (index
        /// 4) one extra step is taken, so Back skips the upload page: 4 becomes 2, which shows tab
        /// 3.
        /// </summary>
        public void Wizard_NavigatePrevious(object sender, EventArgs e) {

            if (wizardIndex > 0) {
                TabPage tp = wizardDialogs[wizardIndex] as TabPage;
                TabControl wizardPages = tp.Parent as TabControl;
                if (wizardIndex == 1) {
                    bootloader.SendReset();
                }
                if (wizardIndex == 4) {
                    wizardIndex--;
                }
                if (wizardPages != null) {
                    wizardIndex--;
                    wizardPages.SelectedIndex = wizardIndex + 1;
                }
            }
        }

        /// <summary>
        /// Returns to the start tab, and pages 1 to 3 also send a controller reset. On the results
        /// page the run is fully reset (index -1, complete false). Elsewhere complete stays true,
        /// so either way StartWizard may be called again.
        /// </summary>
        public void Wizard_NavigateFinish(object sender, EventArgs e) {
            TabPage tp = wizardDialogs[wizardIndex] as TabPage;
            TabControl wizardPages = tp.Parent as TabControl;
            complete = true;
            if (wizardIndex == 0) {
                wizardPages.SelectedIndex = 0;
            }
            else if (wizardIndex == 1) {
                bootloader.SendReset();
                wizardPages.SelectedIndex = 0;
            }
            else if ((wizardIndex == 2) || (wizardIndex == 3)) {
                bootloader.SendReset();
                wizardPages.SelectedIndex = 0;
            }
            else if (wizardIndex == 4) {
                wizardPages.SelectedIndex = 0;
                wizardIndex = -1;
                complete = false;
            }
        }

        /// <summary>
        /// The result text and flag are kept for the results page. A "GCC" end is not final: the
        /// controller is reconnected and sent the boot command, and a FlashWait timer runs with the
        /// upload page's progress callback. That timer's own end event comes back here with type
        /// "GCCEnd". That type, like any other non-"GCC" type, advances straight to the results
        /// page.
        /// </summary>
        public void Wizard_UploadEnd(object sender, UploadEndEventArgs e) {
            m_strResult = e.strResult;
            m_OK = e.fOK;

            if (e.strType == "GCC") {
                bootloader.ConnectController();
                bootloader.BootCommand();
                flashWait = new FlashWait();
                flashWait.UploadEndEvent = new FWUploader.UploadEndEventHandler(Wizard_UploadEnd);
                WizardTab wt = wizardDialogs[wizardIndex] as WizardTab;
                flashWait.SetProgressCallBack((wt.GetValue("UpdateFnc") as CallbackDelegate).dUpdateProgress);
                flashWait.Start();
            }
            else {
                Wizard_NavigateNext(sender, new EventArgs());
            }
        }

        // spracuje vstupne data pri danej stranke a presunie sa na dalsiu
        private bool ProcessData_Next() {
            // wizardIndex is the page being entered, and its inputs are read from the page before
            // it. Index 1 checks the connect page values, saves the address to the registry
            // history, connects and boots the controller, and fills the file page.
            if (wizardIndex == 1) {
                WizardTab wt = wizardDialogs[wizardIndex - 1] as WizardTab;

                bootloader.IPAddr = wt.GetValue("cbIP") as string;
                bootloader.Password = wt.GetValue("tbPassword") as string;
                // An empty IP or password keeps the wizard on the connect page.
                if (bootloader.IPAddr == String.Empty) {
                    MessageBox.Show("IP address must be specified!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                if (bootloader.Password == String.Empty) {
                    MessageBox.Show("Password must be specified!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                // The address is recorded before the connection attempt, so an unreachable host
                // also enters the history that Main loads into the connect page.
                ClsIPAddressFIFO myFIFO = new ClsIPAddressFIFO();
                myFIFO.LoadFromRegistry();
                myFIFO.AddAddress(bootloader.IPAddr);
                myFIFO.StoreToRegistry();

                // start communication 
                try {
                    Boolean res = bootloader.ConnectController();
                    WizardTab wt_result = wizardDialogs[wizardIndex] as WizardTab;
                    ArrayList alObj = new ArrayList();
                    // Waits until a connected controller has sent its serial ID, so that the file
                    // page can show it and the boot command cannot cut off the command-70 exchange.
                    // A controller that gives none within 5 s is shown without it.
                    DateTime timeout = DateTime.Now.AddSeconds(5);
                    while(res && String.IsNullOrEmpty(bootloader.SerialID) && DateTime.Now < timeout) {
                        System.Threading.Thread.Sleep(1);
                    }
                    // StartBootloaderNET runs whatever ConnectController returned. The list sent
                    // to the file page holds the versions with serial, the bootloader version,
                    // this result and then the controller type, in that order.
                    res = bootloader.StartBootloaderNET();
                        alObj.Add(bootloader.m_strMainVersion + " SN:" + bootloader.SerialID);
                        alObj.Add(bootloader.m_strBLVersion);
                        alObj.Add(res);
                        alObj.Add(bootloader.CtrlType);
                    
                    wt_result.SetValues(alObj);
                }
                catch (Exception) {
                    // Any exception from connecting, booting or filling the file page is reported
                    // as an unreachable host, and the wizard stays on the connect page.
                    MessageBox.Show("Host at address " + bootloader.IPAddr + " is unreachable!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            else if (wizardIndex == 2) {
                // Index 2 checks the file page path and gives the summary page the versions and
                // path. UploadEndEvent is set here, before flashing starts on the next step.
                WizardTab wt = wizardDialogs[wizardIndex - 1] as WizardTab;

                bootloader.FilePath = wt.GetValue("tbFilePath") as string;
                bootloader.UploadEndEvent = new FWUploader.UploadEndEventHandler(Wizard_UploadEnd);

                if (bootloader.FilePath == String.Empty) {
                    MessageBox.Show("Firmware file is not selected!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                if (!bootloader.VerifyFirmwareFile(bootloader.FilePath)) {
                    MessageBox.Show("Firmware file is not correct!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                ArrayList alObj = new ArrayList();
                WizardTab wt_result = wizardDialogs[wizardIndex] as WizardTab;
                alObj.Add(bootloader.m_strMainVersion);
                alObj.Add(bootloader.m_strBLVersion);
                alObj.Add("FW file: " + bootloader.FilePath);
                wt_result.SetValues(alObj);
            }

            else if (wizardIndex == 3) {
                WizardTab wt = wizardDialogs[wizardIndex] as WizardTab;

                // Index 3 starts the flash with the upload page's progress callback. Returning
                // true shows the upload tab, and completion later arrives through
                // Wizard_UploadEnd.
                bootloader.UploadPrgFnc = (wt.GetValue("UpdateFnc") as CallbackDelegate).dUpdateProgress;
                bootloader.FWFlash();
            }

            else if (wizardIndex == 4) {
                // Index 4 gives the results page the stored outcome and writes a serial;result
                // line to the daily report.
                WizardTab wt = wizardDialogs[wizardIndex] as WizardTab;

                ArrayList alObj = new ArrayList();
                alObj.Add(m_strResult);
                alObj.Add(m_OK);
                wt.SetValues(alObj);
                Report.addRecord(bootloader.SerialID, m_strResult);
            }
            return true;
        }

        public delegate void D_Void();
    }
}
