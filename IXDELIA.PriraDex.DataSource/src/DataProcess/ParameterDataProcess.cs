using System;
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.DataSource.Enums;
using IXDELIA.PriraDex.DataSource.Interfaces;
using IXDELIA.PriraDex.DataSource.Model;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.DataSource.DataProcess
{
    /// <summary>
    /// Applies the update rows of a parameter file to the servo and takes them out of the list.
    /// The servo name gives the conditions: in "ED3L-04AEA" the two characters after '-' are the
    /// power (P04), the next is the supply (A: 200V, D: 400V) and the next the series letter (E).
    /// </summary>
    public class ParameterDataProcess : IDataProcess<Parameter>
    {
        public void ProcessData(List<Parameter> parameters, IServo servo)
        {
            var updates = parameters.Where(p => p.ParameterUpdate != null).Select(p => p.ParameterUpdate).ToList();
            parameters.RemoveAll(p => p.ParameterUpdate != null);

            foreach (var update in updates.Where(u => Applies(u, servo?.Name)))
            {
                var index = parameters.FindIndex(p => p.PrimaryNo == update.PrimaryNo && p.SubNo == update.SubNo);
                switch (update.ParameterUpdateType)
                {
                    case ParameterUpdateType.AddData:
                        parameters.Add(update);
                        break;
                    case ParameterUpdateType.DeleData:
                        if (index >= 0) parameters.RemoveAt(index);
                        break;
                    case ParameterUpdateType.UpdateDataBin:
                        // The new data replaces the row; the recipe flag stays the row's.
                        if (index >= 0)
                        {
                            update.IsInRecipe = parameters[index].IsInRecipe;
                            parameters[index] = update;
                        }
                        break;
                    case ParameterUpdateType.UpdateResource:
                        if (index >= 0)
                        {
                            parameters[index].Name = update.Name;
                            parameters[index].Description = update.Description;
                        }
                        break;
                }
            }
        }

        private static bool Applies(ParameterUpdate update, string servoName)
        {
            var model = servoName?.Split('-').ElementAtOrDefault(1) ?? string.Empty;
            if (update.Power.Count > 0 && !(model.Length >= 2 && Enum.TryParse("P" + model.Substring(0, 2), out Power power) && update.Power.Contains(power)))
                return false;
            if (update.Voltage != null && !(model.Length >= 3 && update.Voltage == (model[2] == 'D' ? Voltage.Summit : Voltage.Shine)))
                return false;
            if (update.Series != null && !(model.Length >= 4 && update.Series.ToString() == model[3].ToString()))
                return false;
            return true;
        }
    }
}
