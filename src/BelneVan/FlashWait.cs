/*
 * Shows progress for a fixed 45 s wait on its own thread, then raises the upload end event with
 * type "GCCEnd" and success. The controller sets the handler and the progress callback before
 * calling Start. UploadEndEvent adds handlers rather than replacing them.
 */
using System;
using System.Threading;

namespace BelneVan {
    class FlashWait {
        private FWUploader.D_UpdateProgress d_progressCallBack = null;
        public event FWUploader.UploadEndEventHandler mUploadEndEvent;
        public FWUploader.UploadEndEventHandler UploadEndEvent { set { mUploadEndEvent += value; } }

        private ThreadStart workThreadStart; //Thread variables
        private Thread workThread;
        /// <summary>
        /// Cleared when the time runs out and never set again, so a second Start on the same
        /// instance ends at once.
        /// </summary>
        private bool m_runMe = true;

        public void SetProgressCallBack(FWUploader.D_UpdateProgress dpcb) { d_progressCallBack = dpcb; }

        //Start new task
        public void Start() {
            try {
                //Create new thread
                workThreadStart = new ThreadStart(Task);
                workThread = new Thread(workThreadStart);
                workThread.Name = "FlashWait";
                //Start
                workThread.Start();
            }
            catch (Exception) {
            }
        }

        public void Stop() {
            try {
                if (workThread != null) {
                }
            }
            catch (Exception) {
            }
        }

        //Task for thread
        public void Task() {
            int count = 0;
            string txt = "Programming ...";
            int totalSec = 45;
            DateTime TimeOut = DateTime.Now.AddSeconds(totalSec);
            TimeSpan ts;
            int diff;
            while (m_runMe) {
                if (DateTime.Now > TimeOut) { m_runMe = false; break; }
                ts = TimeOut.Subtract(DateTime.Now);
                diff = totalSec - ts.Seconds;
                // Percent elapsed plus one. With 30 s left, Seconds is 30, diff is 15, and 1500 /
                // 45 = 33, giving count 34. Only whole seconds count, so progress steps once per
                // second.
                count = (diff * 100) / totalSec + 1;
                if (count < 0) count = 0;
                if (count > 100) count = 100;
                if (d_progressCallBack != null) {
                    d_progressCallBack(count, txt);
                }
            }

            // The message and success flag are fixed, so this wait always reports success.
            UploadEndEventArgs e = new UploadEndEventArgs("Updated succesfully!", true, "GCCEnd");

            /* If something is subscribed to event fire the event providing ref's "this"
             * and the Eventargs object */
            if (mUploadEndEvent != null)
                mUploadEndEvent(this, e);
        }
    }
}
