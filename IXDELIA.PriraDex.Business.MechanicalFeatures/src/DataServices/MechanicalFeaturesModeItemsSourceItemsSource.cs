/*
 * Supplies a property grid's drop-down with two mechanical-features modes, each paired with a
 * localized label. GetValues builds the list, and EnumDescription turns each mode's description
 * into resource text.
 */
using IXDELIA.PriraDex.Business.MechanicalFeatures.Models;
using IXDELIA.PriraDex.Global.Shared;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OxyPlot;
using OxyPlot.Series;
using System;

namespace IXDELIA.PriraDex.Business.MechanicalFeatures.DataServices
{
    /// <summary>
    /// 力学特性窗体参数设置类别绑定
    /// </summary>
    public class MechanicalFeaturesModeItemsSourceItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection it = new ItemCollection();
            // Only these two modes are offered, in this order.
            it.Add(MechanicalFeaturesMode.VelocityClosedLoop, EnumDescription(MechanicalFeaturesMode.VelocityClosedLoop));
            it.Add(MechanicalFeaturesMode.HorizontalTorqueVelocity, EnumDescription(MechanicalFeaturesMode.HorizontalTorqueVelocity));
            return it;
        }
        static string EnumDescription(Enum e)
        {
            // The enum's description serves as a resource key, and ResourceManager.GetString
            // returns null when that key is absent.
            return Business.MechanicalFeatures.Properties.Resources.ResourceManager.GetString(Methods.GetEnumDescription(e));
        }
    }       // 力学性能绑定
}
