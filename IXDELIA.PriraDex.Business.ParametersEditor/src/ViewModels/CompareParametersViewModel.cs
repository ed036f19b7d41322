/*
 * Compares parameter values read online against local values matched by address and collects every
 * mismatch into the model's conflict list. The list can then be saved to a text file. OnLoaded
 * must run before SaveResultCommand for the file to hold any conflicts. Each OnLoaded call appends
 * to the same list without clearing it, so calling it twice can duplicate entries. Saving writes
 * one line per conflict, then a blank line and a footer, and finally opens the folder that holds
 * the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;

namespace IXDELIA.PriraDex.Business.ParametersEditor.ViewModels
{
    public class CompareParametersViewModel : ICompareParametersViewModel
    {
        public CompareParametersModel Model { get; } = new CompareParametersModel();

        public CompareParametersViewModel()
        {
            SaveResultCommand = new RelayCommand(SaveResult);
        }

        public ICommand SaveResultCommand { get; }

        private void SaveResult()
        {
            var dlg = new SaveFileDialog
            {
                Filter = "Parameters Data Files|*.txt|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(Properties.Resources.CompareParameters)
            };

            var result = dlg.ShowDialog();
            if (result == true)
            {
                string filePath = dlg.FileName;
                // Passing false for append overwrites an existing file, and Encoding.Unicode
                // writes UTF-16 text.
                var writer = new StreamWriter(filePath, false, Encoding.Unicode);

                foreach (ConflictValueParameterDescription item in Model.ConflictParameters)
                {
                    // WriteLine(object) writes the item's ToString text, so the line format is set
                    // by ConflictValueParameterDescription.
                    writer.WriteLine(item);
                }

                writer.WriteLine();
                writer.WriteLine(Properties.Resources.SaveConflictValueParametersFooter);
                writer.Close();

                // Open a Explorer window with the File Selected.
                Methods.OpenContainingFolder(filePath);
            }
        }

        public void OnLoaded(IEnumerable<Parameter> onlineParameters, IEnumerable<ParameterValue> localParameters)
        {
            if (onlineParameters == null || localParameters == null)
            {
                // Either null collection aborts the comparison before any conflict is added.
                throw new ArgumentNullException();
            }

            // The local values are materialized once so that each online parameter's search does
            // not enumerate the source again.
            var localParametersList = localParameters.ToList();

            // Just comparing the current drive parameters against the LocalReferenceFile
            foreach (Parameter parameter in onlineParameters)
            {
                // This is a linear search that takes the first local value with the same Address.
                // Later duplicates are ignored, and no match gives null.
                ParameterValue localParameter = (from p in localParametersList
                                                 where p.Address == parameter.Address
                                                 select p).FirstOrDefault();

                // Remember that input values can be nulls
                var localParameterValue = localParameter?.Value;
                var driveParameterValue = parameter.Value;

                // When no local value matches, the local side is null, so the parameter is
                // reported unless its online value is also null.
                if (localParameterValue != driveParameterValue)
                {
                    // Isn't the same value
                    Model.ConflictParameters.Add(new ConflictValueParameterDescription(parameter, localParameter?.Value));
                }
            }
        }
    }
}
