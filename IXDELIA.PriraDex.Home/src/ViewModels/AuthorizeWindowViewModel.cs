/*
 * A popup dialog for raising the servo's access level by password. The typed password is compared
 * with two fixed strings. On a match, the value 2008 is written to the current servo's
 * user-password register, then the authority level is raised on that servo and in GlobalVariables,
 * and the new level is published through AuthenticatedEvent. The key-up command and the confirm
 * command both run the same authentication path. The popup host must set FinishInteraction before
 * a successful or cancelled attempt, since both paths call it. Results and errors reach the view
 * as notifications through InteractionRequest.
 */
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class AuthorizeWindowViewModel : IPopupViewModel, IInteractionRequestAware
    {
        #region Private Fields

        private readonly IContainerProvider _containerProvider;
        private readonly ILocalizationManager _localizationManager;
        private IServo _servo;
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        private readonly string _authority;

        #endregion Private Fields

        #region Public Properties

        public string Title { get; }

        public ImageSource Icon { get; }

        public ICommand KeyUpCommand { get; }

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        public IInteractionRequest InteractionRequest => _interactionRequest;

        public INotification Notification { get; set; }

        #endregion Public Properties

        public Action FinishInteraction { get; set; }

        public AuthorizeWindowViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();

            Title = _localizationManager.GetString("AdvanceMode_AuthenticationVerify");
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _authority = _servo.CurrentAuthority.ToString();

            // The command parameter is the PasswordBox control itself, and Authenticate reads its
            // Password property directly.
            KeyUpCommand = new DelegateCommand<PasswordBox>(OnKeyUp);
            ConfirmCommand = new DelegateCommand<PasswordBox>(Confirm);
            CancelCommand = new DelegateCommand(Cancel);
        }

        #region Private Methods

        /// <summary>
        /// Every key-up that reaches this command starts a full authentication attempt, so any
        /// filtering for a particular key has to happen in the view's binding.
        /// </summary>
        private void OnKeyUp(PasswordBox pwdBox)
        {
            Confirm(pwdBox);
        }

        private void Confirm(PasswordBox param)
        {
            Authenticate(param);
        }

        /// <summary>
        /// Only the register write is guarded. If the write fails, the exception message is shown
        /// and the authority level stays unchanged.
        /// </summary>
        private async void Authenticate(PasswordBox passwordBox)
        {
            string passwordStr = passwordBox.Password;
            // The servo is resolved again on each attempt, so the write and the authority change
            // go to the servo that is current at confirm time, not the one resolved when the
            // dialog was built.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();

            // The two accepted strings perform the same write and differ only in the authority
            // level they grant.
            if (passwordStr == "<ADVANCED_USER_PASSWORD>")
            {
                try
                {
                    await _servo.WriteAsync(_servo.Address.Device_UserPwdAddress, 2008);
                }
                catch (Exception ex)
                {
                    _interactionRequest.Raise(new Notification { Title = Title, Content = ex.Message });
                    return;
                }

                // Authority changes only after the write succeeds. The dialog is then closed, and
                // the success notice is raised after that.
                _servo.CurrentAuthority = Authority.AdvancedUser;
                GlobalVariables.CurrentPageAuthority = Authority.AdvancedUser;
                _containerProvider.Resolve<IEventAggregator>()
                    .GetEvent<AuthenticatedEvent>().Publish((int)Authority.AdvancedUser);
                FinishInteraction();

                _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString("AdvanceMode_AuthenticationVerified") });
            }
            else if (passwordStr == "<RESEARCHER_PASSWORD>")
            {
                try
                {
                    await _servo.WriteAsync(_servo.Address.Device_UserPwdAddress, 2008);
                }
                catch (Exception ex)
                {
                    _interactionRequest.Raise(new Notification { Title = Title, Content = ex.Message });
                    return;
                }

                GlobalVariables.CurrentPageAuthority = Authority.Researcher;
                _servo.CurrentAuthority = Authority.Researcher;
                _containerProvider.Resolve<IEventAggregator>()
                    .GetEvent<AuthenticatedEvent>().Publish((int)Authority.Researcher);
                FinishInteraction();
                _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString("AdvanceMode_AuthenticationVerified") });
            }
            else
            {
                // A wrong password performs no write. The dialog stays open, and the old text is
                // selected and refocused, so typing again replaces it.
                passwordBox.SelectAll();
                passwordBox.Focus();
                _interactionRequest.Raise(new Notification { Title = Title, Content = _localizationManager.GetString("AdvanceMode_AuthenticationVerifiedError") });
            }
        }

        /// <summary>
        /// Closes the dialog without writing to the servo or changing any authority level.
        /// </summary>
        private void Cancel()
        {
            FinishInteraction();
        }

        #endregion Private Methods
    }
}
