/*
 * Base for ribbon tab view models that turn ribbon clicks into region navigation. HasServo follows
 * SelectedServoChangedEvent and gates NavigateCommand and BlackBoxNavigateCommand, which re-check
 * CanNavigate whenever HasServo changes. Navigate first asks MutexContainer whether the target
 * page may open, and shows a localized warning if it may not. Otherwise it registers the page and
 * navigates. Dialogs reach the view through InteractionRequest.
 */
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Mutex;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Infrastructure.ViewModels
{
    public abstract class RibbonTabItemViewModel : BindableBase
    {
        protected readonly IContainerProvider _containerProvider;
        protected readonly IRegionManager _regionManager;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly NLog.Logger _logger;
        protected readonly ILocalizationManager _localizationManager;
        private bool _hasServo;

        public bool HasServo
        {
            get { return _hasServo; }
            set { SetProperty(ref _hasServo, value); }
        }

        protected InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public ICommand NavigateCommand { get; }

        public ICommand BlackBoxNavigateCommand { get; }

        public ICommand ReleasNotesNavigateCommand { get; }

        protected RibbonTabItemViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _regionManager = _containerProvider.Resolve<IRegionManager>();
            _eventAggregator = _containerProvider.Resolve<IEventAggregator>();
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();

            // An index of zero or more means a servo is selected; -1 sets HasServo false and
            // disables both gated commands.
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(index => { HasServo = index >= 0; });

            _logger = _containerProvider.Resolve<NLog.Logger>();

            NavigateCommand = new DelegateCommand<NavigationParameter>(Navigate, CanNavigate).ObservesProperty(() => HasServo);
            BlackBoxNavigateCommand = new DelegateCommand<NavigationParameter>(BlackBoxNavigate, CanNavigate).ObservesProperty(() => HasServo);
            // Built without CanNavigate, so release notes stay reachable with no servo.
            ReleasNotesNavigateCommand = new DelegateCommand<NavigationParameter>(ReleaseNotesNavigate);
        }

        /// <summary>
        /// Navigates by the target type's name, without the mutex check or notice that Navigate
        /// performs.
        /// </summary>
        private void BlackBoxNavigate(NavigationParameter naviParam)
        {
            string regionName = naviParam.RegionName;
            string targetViewName = naviParam.TargetType.Name;

            _regionManager.RequestNavigate(regionName, targetViewName);
        }

        /// <summary>
        /// The base allows navigation only while a servo is selected; derived tabs may override
        /// this to add conditions.
        /// </summary>
        protected virtual bool CanNavigate(NavigationParameter arg)
        {
            return this.HasServo;
        }

        private void ReleaseNotesNavigate(NavigationParameter naviParam)
        {
            string regionName = naviParam.RegionName;
            string targetViewName = naviParam.TargetType.Name;

            _regionManager.RequestNavigate(regionName, targetViewName);
        }

        protected virtual void Navigate(NavigationParameter naviParam)
        {
            StringBuilder builder;

            // Item1 says whether the page may open, and Item2 lists localization keys of the
            // conflicting items. Each key is localized and followed by '、', and the last separator
            // is then removed. Keys for A and B therefore give "A、B" followed by the multi-item
            // warning text, while a single key uses the single-item text.
            var warning = MutexContainer.CanRaise(naviParam.TargetType);
            if (!warning.Item1)
            {
                builder = new StringBuilder();
                warning.Item2.ForEach(s => { builder.Append(_localizationManager.GetString(s) + "、"); });
                builder.Remove(builder.ToString().LastIndexOf('、'), 1);
                if (warning.Item2.Count == 1)
                {
                    builder.Append(_localizationManager.GetString("Mutex_Single_Warning"));
                }
                else
                {
                    builder.Append(_localizationManager.GetString("Mutex_Multi_Warning"));
                }
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString("Warning"),
                    Content = builder.ToString()
                });

                return;
            }
            // Reached only once the check passes; the target is registered before the optional
            // notice and the navigation request.
            MutexContainer.Raise(naviParam.TargetType);

            var regionName = naviParam.RegionName;
            var pageTyp = naviParam.TargetType;
            var param = naviParam.Parameters;
            var pageName = pageTyp.Name;

            // The optional notice uses localization keys for both its title and its text.
            if (!string.IsNullOrEmpty(naviParam.NotifyMessage))
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(naviParam.TitleMessage),
                    Content = _localizationManager.GetString(naviParam.NotifyMessage)
                });
            }

            // The view name is the target type's Name, and the optional parameters are passed
            // along.
            _regionManager.RequestNavigate(regionName, pageName,
                new Action<NavigationResult>(GetResult), param);
        }

        private void GetResult(NavigationResult obj)
        {

        }
    }
}
