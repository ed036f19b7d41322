/*
 * Keeps the feature tree in step with CurrentDevice. On connect, offline series creation,
 * disconnect and user authority change, it copies the device's current ServoFeatures into Model.
 * When Disconnect in DeviceInfoViewModel raises the disconnect event, those features have already
 * been replaced by a new, empty ServoFeatures.
 */
using System;
using IXDELIA.PriraDex.Business.Device.Models;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Device.ViewModels
{
    public class FeaturesTreeViewModel : IViewModel
    {
        #region 属性
        public FeaturesTreeModel Model { get; } = new FeaturesTreeModel();
        #endregion

        #region 构造方法
        /// <summary>
        /// Dispose detaches these four handlers again.
        /// </summary>
        public FeaturesTreeViewModel()
        { 
            Events.ServoConnectedEvent += OnServoConnected;
            Events.CreateOfflineSeriesEvent += OnCreateOfflineSeries;
            Events.ServoDisConnectedEvent += OnServoDisConnected;
            Events.UserAuthorityChangedEvent += OnUserAuthorityChanged;
        }

        public void Dispose()
        {
            Events.ServoConnectedEvent -= OnServoConnected;
            Events.CreateOfflineSeriesEvent -= OnCreateOfflineSeries;
            Events.ServoDisConnectedEvent -= OnServoDisConnected;
            Events.UserAuthorityChangedEvent -= OnUserAuthorityChanged;
        }
        #endregion

        #region 方法
        public void OnLoaded(Motor motor = null)
        {
        }

        /// <summary>
        /// Ignores the series argument; the features are read from CurrentDevice.
        /// </summary>
        private void OnCreateOfflineSeries(object sender, ServoSeries e)
        {
            Model.ServoFeatures = CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void OnServoConnected(object sender, EventArgs e)
        {
            Model.ServoFeatures = CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        private void OnServoDisConnected(object sender, EventArgs e)
        {
            Model.ServoFeatures = CurrentDevice.ServoConfiguration.ServoFeatures;
        }

        /// <summary>
        /// The features are copied again on an authority change, so the tree is rebuilt from the
        /// same object after the user's rights change.
        /// </summary>
        private void OnUserAuthorityChanged(object sender, EventArgs e)
        {
            Model.ServoFeatures = CurrentDevice.ServoConfiguration.ServoFeatures;
        }
        #endregion
    }
}
