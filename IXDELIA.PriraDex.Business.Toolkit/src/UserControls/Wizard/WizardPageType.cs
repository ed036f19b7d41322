using System;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard
{
    /// <summary>
    /// One wizard page: the view type the wizard creates and the motor handed to it.
    /// </summary>
    public class WizardPageType
    {
        public Type Type { get; set; }

        public Motor Motor { get; set; }
    }
}
