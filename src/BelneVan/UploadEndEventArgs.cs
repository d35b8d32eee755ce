/*
 * Carries an upload's outcome to UploadEndEvent handlers: result text, success flag and a
 * controller type tag such as "ACX".
 */
using System;

namespace BelneVan
{
    public class UploadEndEventArgs : EventArgs
    {
        public bool fOK = false;
        public string strResult;
        public string strType;

        public UploadEndEventArgs (string result, bool state, string ctrlType)
        {
            strResult = result;
            strType = ctrlType;
            fOK = state;
        }
    }
}
