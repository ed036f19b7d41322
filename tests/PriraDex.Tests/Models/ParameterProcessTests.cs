/*
 * These tests run the parameter processes from the shared ModelsContainer on parameters and drives
 * built here, and check the keys or defaults those processes rewrite. The nested Drive, a
 * USBServo, supplies a servo number and one motor per axis. Copy hands each item and that drive to
 * every IParameterCopyProcess<T> in the resolved list. In the list test, each IParameterProcess
 * instead gets the whole parameter list and an offline servo identified only by its model name.
 */
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using Prism.Ioc;
using Xunit;

namespace PriraDex.Tests.Models
{
    /// <summary>
    /// The parameter processes as ModelModule registers them, run on parameters made here.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class ParameterProcessTests
    {
        /// <summary>A drive of the given number with one motor per axis.</summary>
        private class Drive : USBServo
        {
            /// <summary>
            /// The config provider must exist before the USBServo base constructor runs, so it
            /// comes from a static call in the base initializer rather than from an instance
            /// member.
            /// </summary>
            public Drive(int series, int subSeries, int axes) : base(Provider())
            {
                // The third part is fixed at 1, which is why the expected keys below carry
                // prefixes such as 11_2_1 for Drive(11, 2, 2).
                ServoNumber = new ServoNumber(series, subSeries, 1);
                // Motor numbers run from 0 to axes - 1, so Drive(11, 1, 1) has only motor 0 and
                // serves as the single-axis case.
                for (uint i = 0; i < axes; i++)
                {
                    ((IList<IMotor>)Motors).Add(new Motor($"M{i}", i));
                }
            }

            // Servo reads the container from ServiceLocator when it is made.
            private static ServoConfigProvider Provider()
            {
                return ModelsContainer.Instance.Resolve<ServoConfigProvider>();
            }
        }

        private static Parameter Pn(int primaryNo, string name, string description = "", int axisNo = 0)
        {
            return new Parameter { PrimaryNo = primaryNo, Name = name, Description = description, AxisNo = axisNo };
        }

        /// <summary>
        /// For each item, the processes run in list order, so a later process sees the renames an
        /// earlier one made; the list is resolved again for every item.
        /// </summary>
        private static void Copy<T>(IServo servo, params T[] items)
        {
            foreach (var item in items)
                foreach (var process in ModelsContainer.Instance.Resolve<List<IParameterCopyProcess<T>>>())
                    process.Process(item, servo);
        }

        [Theory]
        [InlineData("ED3L-04AEA", 50, 60)]
        [InlineData("ED3L-15AEA", 40, 80)]
        [InlineData("ED3L-20AMA", 25, 150)]
        [InlineData("ED3L-30AEA", 7, 7)]
        public void ListProcessesSetTheRatingDefaultsOfPn535AndPn536(string name, long pn535, long pn536)
        {
            // The servo is built on a fresh provider rather than the Drive class, because only its
            // model name matters to the list processes.
            var servo = new OfflineServo(new ServoConfigProvider()) { Name = name };
            var parameters = new List<Parameter> { Pn(100, "a"), Pn(535, "b"), Pn(536, "c") };
            // Every default starts at 7, so any parameter a process leaves alone still reads 7.
            parameters.ForEach(p => p.DefaultValue = 7);

            foreach (var process in ModelsContainer.Instance.Resolve<List<IParameterProcess<Parameter>>>())
                process.Process(parameters, servo);

            // For ED3L-04AEA, Pn100 keeps 7 while Pn535 and Pn536 become 50 and 60; for ED3L-30AEA
            // all three keep 7.
            Assert.Equal(new long[] { 7, pn535, pn536 }, parameters.Select(p => p.DefaultValue));
        }

        [Fact]
        public void DolphinPulseMovesTenTwoKeysToElevenTwoOneKeysWithAxisOneKeysForPn511()
        {
            var servo = new Drive(11, 2, 2);
            var axis0 = Pn(511, "10_2Pn511_0_Name", "10_2Pn511_0_Description", 0);
            var axis1 = Pn(511, "10_2Pn511_0_Name", "10_2Pn511_0_Description", 1);
            var nameOnly = Pn(201, "10_2Pn201__Name", "10_2Pn201__Description");
            // This key is already in the 11_2_1 form, yet it still belongs to axis 1.
            var pn528 = Pn(528, "11_2_1_Pn528_1_Name", "11_2_1_Pn528_1_Description", 1);

            Copy(servo, axis0, axis1, nameOnly, pn528);

            // The 10_2 prefix becomes 11_2_1_ on axis 0, and the parameter number is unchanged.
            Assert.Equal("11_2_1_Pn511_0_Name", axis0.Name);
            // On axis 1, the number gains 1000, so Pn511 becomes Pn1511.
            Assert.Equal("11_2_1_Pn1511_0_Description", axis1.Description);
            // Only the name of a key with an empty axis part is moved; its description keeps the
            // old key.
            Assert.Equal(("11_2_1_Pn201_Name", "10_2Pn201__Description"), (nameOnly.Name, nameOnly.Description));
            // A key already in the new form still gets the axis-one number, so Pn528 becomes
            // Pn1528.
            Assert.Equal("11_2_1_Pn1528_1_Name", pn528.Name);
        }

        [Fact]
        public void ParameterProcessGivesAxisOneItsPn1xxxKeysOnMultiAxisDrivesOnly()
        {
            var axis0 = Pn(516, "11_1_1_Pn516_0_Name", "11_1_1_Pn509_Description", 0);
            var axis1 = Pn(516, "11_1_1_Pn516_0_Name", "11_1_1_Pn509_Description", 1);
            var singleAxis = Pn(516, "11_1_1_Pn516_0_Name", "11_1_1_Pn509_Description", 1);

            Copy(new Drive(11, 1, 2), axis0, axis1);
            Copy(new Drive(11, 1, 1), singleAxis);

            // On axis 0, both keys stay as given, including a description that names another
            // parameter (Pn509).
            Assert.Equal(("11_1_1_Pn516_0_Name", "11_1_1_Pn509_Description"), (axis0.Name, axis0.Description));
            // On axis 1 of a two-axis drive, both name and description are rebuilt from Pn1516_0,
            // which drops the Pn509 description.
            Assert.Equal(("11_1_1_Pn1516_0_Name", "11_1_1_Pn1516_0_Description"), (axis1.Name, axis1.Description));
            // Axis 1 of a drive with one motor is left unchanged.
            Assert.Equal("11_1_1_Pn516_0_Name", singleAxis.Name);
        }

        [Fact]
        public void MonitorProcessRenamesAxisOneItemsBySubSeries()
        {
            MonitorParameter Item(string name, uint axis) => new MonitorParameter { Name = name, AxisNumber = axis };
            var sub1 = Item("Monitor_10_ID_24_Name", 1);
            var sub1Axis0 = Item("Monitor_10_ID_24_Name", 0);
            var sub2 = Item("Monitor_10_ID_68_Name", 1);
            var sub2Other = Item("Monitor_10_ID_24_Name", 1);

            Copy(new Drive(11, 1, 2), sub1, sub1Axis0);
            Copy(new Drive(11, 2, 2), sub2, sub2Other);

            // On sub-series 1, ID 24 on axis 1 gains 100, becoming ID_124 under 11_1_1.
            Assert.Equal("Monitor_11_1_1_ID_124_Name", sub1.Name);
            Assert.Equal("Monitor_10_ID_24_Name", sub1Axis0.Name);
            Assert.Equal("Monitor_11_2_1_ID_168_Name", sub2.Name);
            // On sub-series 2, ID 24 is not renamed, but ID 68 is, so which IDs move depends on
            // the sub-series.
            Assert.Equal("Monitor_10_ID_24_Name", sub2Other.Name);
        }
    }
}
