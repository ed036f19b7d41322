/*
 * Backs the PDO mapping page: from what the base class loads it keeps only Pn030 and parameters
 * numbered 1200 and above, the set the editor page removes for VDN500 sub-series 2. Authority,
 * connection and closing are handled the same way as in ParameterEditorViewModel.
 */
using Ixdelia.DataModel.Generic;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Linq;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterPDOMappingViewModel : ParameterViewModel
    {
        /// <summary>
        /// 获取或设置用户获取电机参数的权限。
        /// </summary>
        private Authority _authority;

        public Authority Authority
        {
            get { return _authority; }
            set
            {
                // Authority is applied only while a connected servo is in CoreStop and the value
                // changes. The editability update runs without being awaited.
                if (_connectedServo != null && _connectedServo.Status == ServoStatus.CoreStop && value != _authority)
                {
                    _authority = value;
#pragma warning disable 4014
                    OnUserAuthorityEditChanged();
#pragma warning restore 4014
                }
            }
        }

        #region Constructors

        public ParameterPDOMappingViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            TitleKey = "Parameters_PDOMapping";
            Icon = Controls.XamlIcon.XamlEnum.Setting;
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(AuthorityChanged);
        }
        #endregion Constructors

        protected override void LoadParametersFromDatabaseAsync(ServoNumber servoNumber)
        {
            base.LoadParametersFromDatabaseAsync(servoNumber);
            // The filter is copied before Clear, then re-added one by one, so the same collection
            // instance stays bound to the view.
            var list = Model.Parameters.Where(s => s.PrimaryNo == 30 || s.PrimaryNo >= 1200).ToList();
            Model.Parameters.Clear();
            list.ForEach(Model.Parameters.Add);
        }
        private void OnConnected(ConnectEventArgs args)
        {

            // Only an event for the servo already held updates the reference and the enabled
            // state.
            if (args.ConnectedServo.Equals(_connectedServo))
            {
                _connectedServo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        protected virtual void AuthorityChanged(int obj)
        {
            Authority = (Authority)obj;
        }
        /// <summary>
        /// Removes the connection, authentication and localization subscriptions and always allows
        /// closing.
        /// </summary>
        public override bool OnClosing(Prism.Regions.IRegion region)
        {
            this._eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            this._eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(AuthorityChanged);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }

    }
}
