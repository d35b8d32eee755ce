using System.Windows.Forms;

namespace BelneVan.Classes
{
    /// <summary>
    /// Exposes the wizard navigation buttons so a host can reach the Back, Next and Cancel
    /// controls.
    /// </summary>
    public interface IWizardDialog
    {
        
        ///<Summary> Get the Previous Button. </summary>     
        Control NavigatePrevious { get; }
        
        ///<Summary> Get the Next Button    . </summary>          
        Control NavigateNext { get; }

        ///<Summary> Get the Finish/Cancel Button  . </summary>  
        Control NavigateFinish { get; }
    }
}
