/*
 * Shared base for the wizard-page view models: each subclass supplies its model through ModelBase,
 * and this class drives it. On load it stores the motor, initializes the parameters and then reads
 * them; on confirm it writes them back, while cancel and dispose do nothing.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Global.Shared.Interfaces;
    using Global.Shared.Models;
    using Logic.Database.Providers;
    using Models;
    using Properties;
    using Toolkit.UserControls.Wizard;
    using Toolkit.Extensions;

    /// <summary>
    /// 视图模型基类
    /// </summary>
    public abstract class ViewModelBase : IViewModel, IWizardPageViewModel
    {
        /// <summary>
        /// Model that a subclass creates and that the load and confirm steps act on.
        /// </summary>
        protected abstract ModelBase ModelBase { get; }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        /// <inheritdoc />
        public async void OnLoaded(Motor motor = null)
        {
            ModelBase.Motor = motor;

            // Initialization is awaited before the read and sits outside the try, so an
            // IOException here does not produce the read-failure message.
            await ModelBase.InitializeParametersAsync();

            try
            {
                await ModelBase.ReadParametersAsync();
            }
            catch (System.IO.IOException)
            {
                // A failed read is reported to the user and not rethrown; the page stays open with
                // whatever values the model holds.
                MessageBoxHelper.ShowMessageBox(Toolkit.Extensions.WarningLevel.Critical, Resources.FailedToReadParameters,
                    Resources.InputReference);
            }
        }

        /// <inheritdoc />
        public Task PreviewCancelAsync()
        {
            // Already-completed task, since cancelling needs no device I/O.
            return Task.FromResult(0);
        }

        /// <inheritdoc />
        public async Task PreviewConfirmAsync()
        {
            try
            {
                await ModelBase.WriteParametersAsync();
            }
            catch (System.IO.IOException)
            {
                MessageBoxHelper.ShowMessageBox(Toolkit.Extensions.WarningLevel.Critical,
                    Resources.FailedToWriteParameters, Resources.InputReference);
                // After the message the exception is rethrown, so whoever awaits
                // PreviewConfirmAsync sees the failure; the database error below is handled the
                // same way.
                throw;
            }
            catch (System.Data.DataException)
            {
                MessageBoxHelper.ShowMessageBox(Toolkit.Extensions.WarningLevel.Critical, Resources.DatabaseError,
                    Resources.InputReference);
                throw;
            }
        }
    }
}
