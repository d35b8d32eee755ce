/*
 * Numbers PWCB's internal protocol slots in order, from PWC_HEADER at zero to PWC_DATA_START at
 * seven.
 */
using System.Windows.Forms;

namespace DraviZa
{
    #region Protocol interna - data structure
    internal enum PWCB {    PWC_HEADER = 0, PWC_LENGTH, PWC_ADDRESS, PWC_ID, PWC_STATUS, 
        PWC_FRAME, PWC_FUNCTION, PWC_DATA_START};
    #endregion

}
