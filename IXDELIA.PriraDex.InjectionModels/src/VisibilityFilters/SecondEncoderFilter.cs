/*
 * Controls the visibility of the UI element named SecondEncoderConfig. It is shown unless the
 * servo's name contains AEA, and hidden when the name is null.
 */
using System;
using System.Linq;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.InjectionModels.VisibilityFilters
{
    public class SecondEncoderFilter:IShowUIElementFilter
    {
        public bool ShowElement(IServo servo)
        {
            if (servo.Name == null)
            {
                return false;
            }
            // This is a case-sensitive match, so a name containing only a lowercase aea still
            // shows the element.
            return !servo.Name.Contains("AEA");
        }

        public string ElementName { get; }
    

        public SecondEncoderFilter()
        {
            ElementName = "SecondEncoderConfig";
        }
    }
}
