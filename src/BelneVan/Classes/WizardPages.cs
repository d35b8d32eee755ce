/*
 * Tab control that answers window message 0x1328 itself with result 1 outside design mode.
 */
using System;
using System.Windows.Forms;

namespace BelneVan.Classes {
    public class WizardPages : TabControl {
        protected override void WndProc(ref Message m)
        {
          if (m.Msg == 0x1328 && !DesignMode) m.Result = (IntPtr)1; else base.WndProc(ref m);
        }     
    }
}
