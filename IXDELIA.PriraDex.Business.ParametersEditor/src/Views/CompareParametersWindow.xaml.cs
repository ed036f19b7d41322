/*
 * A window that hands the online parameters and the other parameter values to its view model's
 * OnLoaded once the dispatcher reaches Input-priority work.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Views
{
    public partial class CompareParametersWindow
    {
        public CompareParametersWindow(IEnumerable<Parameter> parameters, IEnumerable<ParameterValue> otherParameters)
        {
            InitializeComponent();

            // DataContext is read when the queued action runs, not here. If it is not an
            // ICompareParametersViewModel, nothing is loaded.
            Dispatcher?.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                (DataContext as ICompareParametersViewModel)?.OnLoaded(parameters, otherParameters);
            }));
        }
    }
}
