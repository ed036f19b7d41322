using System;
using System.Reflection;
using System.Reflection.Emit;
using IXDELIA.PriraDex.Business.MainWindow.Models;
using Xunit;

namespace PriraDex.Tests.MainWindow
{
    public class PanelsModelTests
    {
        /// <summary>
        /// The real views need WPF, which Mono lacks: types of the same names stand in for them.
        /// </summary>
        private static readonly ModuleBuilder Views = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName("StandInViews"), AssemblyBuilderAccess.Run).DefineDynamicModule("StandInViews");

        private static Type View(string fullName) => Views.GetType(fullName) ?? Views.DefineType(fullName, TypeAttributes.Public).CreateType();

        [Fact]
        public void WhileTheManualTuningPanelIsOpenNoOtherViewWorkingTheServoOpens()
        {
            var model = new PanelsModel();
            var tuningPanel = View("IXDELIA.PriraDex.Business.ManualParametersTuning.Views.MainPanel");
            var jogDialog = View("IXDELIA.PriraDex.Business.Jog.Views.MainDialog");
            var oscilloscope = View("IXDELIA.PriraDex.Business.Oscilloscope.Views.MainPanel");
            Assert.True(model.CheckManualTurningPanel(tuningPanel));

            model.Panels.Add(new PanelDocument { Content = Activator.CreateInstance(tuningPanel) });

            Assert.False(model.CheckManualTurningPanel(tuningPanel));
            Assert.False(model.CheckManualTurningPanel(jogDialog));
            Assert.True(model.CheckManualTurningPanel(oscilloscope));

            model.Panels.RemoveAt(0);
            Assert.True(model.CheckManualTurningPanel(jogDialog));
        }
    }
}
