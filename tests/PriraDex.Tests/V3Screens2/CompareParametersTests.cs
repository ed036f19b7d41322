using System;
using System.Linq;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Business.ParametersEditor.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    public class CompareParametersTests
    {
        private static Parameter Drive(int address, int? value) => new Parameter { Address = address, PrimaryNo = address, Value = value };

        [Fact]
        public void OnlyParametersWhoseDriveValueDiffersFromTheSavedOneAreListed()
        {
            var viewModel = new CompareParametersViewModel();
            viewModel.OnLoaded(
                new[] { Drive(100, 5), Drive(101, 7), Drive(102, 3), Drive(103, null), Drive(104, 1) },
                new[]
                {
                    new ParameterValue { Address = 100, Value = 5 }, new ParameterValue { Address = 101, Value = 8 },
                    new ParameterValue { Address = 104, Value = 1 }, new ParameterValue { Address = 104, Value = 2 }
                });

            // 101 differs, 102 is not in the saved set; 103 has no value on either side; the first
            // saved 104 matches.
            Assert.Equal(new[] { 101, 102 }, viewModel.Model.ConflictParameters.Select(c => c.Parameter.Address));
            Assert.Equal(new int?[] { 8, null }, viewModel.Model.ConflictParameters.Select(c => c.LocalValue));
            Assert.Throws<ArgumentNullException>(() => viewModel.OnLoaded(null, new ParameterValue[0]));
        }
    }
}
