using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard
{
    /// <summary>
    /// View model of a wizard page. The wizard awaits these before it raises its own cancel or
    /// confirm; a confirm that throws stops the wizard's confirm.
    /// </summary>
    public interface IWizardPageViewModel
    {
        Task PreviewCancelAsync();

        Task PreviewConfirmAsync();
    }
}
