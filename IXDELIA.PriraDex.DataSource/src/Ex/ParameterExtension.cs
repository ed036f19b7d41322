/*
 * Maps DataSource model parameters to data-model parameters, building a new list of new objects in
 * the same order.
 */
using IXDELIA.PriraDex.DataSource.Model;
using IXDELIA.PriraDex.Models.DataModels;
using System.Collections.Generic;

namespace IXDELIA.PriraDex.DataSource.Ex
{
    public static class ParameterExtension
    {
        public static List<Models.DataModels.Parameter> ToParameters(this List<Model.Parameter> parameters)
        {
            List<Models.DataModels.Parameter> dparameters = new List<Models.DataModels.Parameter>();
            // A null list throws NullReferenceException; an empty one returns an empty list.
            foreach (var p in parameters)
            {
                // Only these twelve properties are copied; every other target property is left as
                // the target's constructor sets it.
                Models.DataModels.Parameter m = new Models.DataModels.Parameter
                {
                    PrimaryNo = p.PrimaryNo,
                    SubNo = p.SubNo,
                    Authority = p.Authority,
                    DataType = p.DataType,
                    Name = p.Name,
                    MinValue = p.MinValue,
                    MaxValue = p.MaxValue,
                    DefaultValue = p.DefaultValue,
                    Unit = p.Unit,
                    Address = p.Address,
                    Description = p.Description,
                    Property = p.Property
                };
                dparameters.Add(m);
            }
            return dparameters;
        }
    }
}
