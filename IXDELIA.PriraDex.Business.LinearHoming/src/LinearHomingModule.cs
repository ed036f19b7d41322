/*
 * Declares the module type for linear homing, which implements IModule and has only an empty
 * constructor.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using NLog;
using System.Windows;

namespace IXDELIA.PriraDex.Business.LinearHoming
{
    /// <summary>
    /// 线性归零
    /// </summary>
    public class LinearHomingModule : IModule
    {


        public LinearHomingModule()
        {
        }


    }
}
