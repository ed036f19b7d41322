/*
 * Sets two ribbon visibilities from events: the parameter-adjust items follow the authority level
 * sent with the authentication event, and the PDO mapping item follows the series of the servo
 * picked through the selection event. ParameterAdjustVisibilty is computed on each read, so the
 * Authority setter raises the change for it rather than for itself. PDO mapping stays collapsed
 * until a selection arrives.
 */
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Windows;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParametersRibbonViewModel : RibbonTabItemViewModel
    {
        private Authority _authority;
        private Visibility _PDOMappingVisibility = Visibility.Collapsed;

        public Visibility PDOMappingVisibility
        {
            get { return _PDOMappingVisibility; }
            set { SetProperty(ref _PDOMappingVisibility, value); }
        }

        public Authority Authority
        {
            get { return _authority; }
            set
            {
                _authority = value;
                RaisePropertyChanged(nameof(ParameterAdjustVisibilty));
            }
        }
        public Visibility ParameterAdjustVisibilty
        {
            get
            {
                // The comparison follows the enum's underlying order: levels below High collapse
                // the items, and High and above show them. The int from the event is cast to
                // Authority without a range check.
                if (Authority < Authority.High)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public ParametersRibbonViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(OnAuthorityChanged);
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(OnSelectedServoChanged);
        }

        private void OnSelectedServoChanged(int obj)
        {
            // A negative index leaves the PDO mapping visibility as it is.
            if (obj < 0)
                return;

            var servoList = this._containerProvider.Resolve<List<IServo>>();

            ServoNumber serverNumber = servoList[obj].ServoNumber;

            // && binds tighter than ||, so this reads as (S3P3R with sub-series 2) or any S3P3N;
            // an S3P3R with sub-series 1 collapses the item.
            if (serverNumber.Series == ServoSeries.S3P3R && serverNumber.SubSeries == 2 ||
                serverNumber.Series == ServoSeries.S3P3N)
            {
                PDOMappingVisibility = Visibility.Visible;
            }
            else
            {
                PDOMappingVisibility = Visibility.Collapsed;
            }
        }

        private void OnConnect(ConnectEventArgs args)
        {
            ServoNumber serverNumber = args.ConnectedServo.ServoNumber;

            if (serverNumber.Series == ServoSeries.S3P3R && serverNumber.SubSeries == 2)
            {
                PDOMappingVisibility = Visibility.Visible;
            }
            else
            {
                PDOMappingVisibility = Visibility.Collapsed;
            }
        }

        private void OnAuthorityChanged(int obj)
        {
            Authority = (Authority)obj;
        }
    }
}
