/*
 * Hides the UI element named Cpid when the servo's name contains ED3L, and also when the servo or
 * its name is null. Any other named servo shows it.
 */
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using System;
using System.Linq;

namespace IXDELIA.PriraDex.InjectionModels.VisibilityFilters
{
    public class CpidFilter : IShowUIElementFilter
    {
        public bool ShowElement(IServo servo)
        {
            return servo != null && servo.Name != null && !servo.Name.Contains("ED3L");
        }

        public string ElementName { get; }

        public CpidFilter()
        {
            ElementName = "Cpid";
        }
    }
}
