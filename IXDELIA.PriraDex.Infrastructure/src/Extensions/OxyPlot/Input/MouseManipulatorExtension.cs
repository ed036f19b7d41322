using System.Reflection;
using global::OxyPlot;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Input
{
    public static class MouseManipulatorExtension
    {
        private static readonly MethodInfo AssignAxesMethod =
            typeof(PlotManipulator<OxyMouseEventArgs>).GetMethod("AssignAxes", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// The start of a press for manipulators that do not call the base Started: picks the X
        /// and Y axes under the position, which the manipulator then reads as XAxis and YAxis.
        /// </summary>
        public static void OnStarted(this MouseManipulator manipulator, ScreenPoint position)
        {
            AssignAxesMethod.Invoke(manipulator, new object[] { position });
        }
    }
}
