-- The drive tables the program reads through IXDELIA.PriraDex.Data.Sqlite (DataServiceBase and
-- the static DataService), for one drive model: servo number 10_4_1 (series 10, sub-series 4,
-- parameters version 1). A table is "<prefix>_<servo number>"; a model without its own table
-- reads its parent's ("<prefix>_10_4", then "<prefix>_10"), so another model gets its rows by
-- adding its own tables, or shares these by naming them after the common parent.
-- Columns are the properties the row classes mark [DatabaseColumn] (and [LocalizableDatabaseColumn],
-- which may also have "<column>_<culture>" columns such as "Name_zh-CN"). Enumerations are stored
-- by name where both versions of the program name the member alike (DataType, Authority, pin and
-- signal types) and by number elsewhere.
-- The texts the pages look up in the string tables (Resource.<culture>.xaml of IXDELIA.PriraDex.Utility)
-- are keys there: alarm, monitor and oscilloscope texts "<prefix>_<series>_ID_<Id>_<column>"; the
-- black box offers the oscilloscope's channels under their keys.
-- tools/MakeDatabase turns this script into the encrypted Data/PriraDex.sqlite.

CREATE TABLE `Parameters_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER, `Name` TEXT NOT NULL,
    `Description` TEXT, `DataType` TEXT NOT NULL, `Authority` TEXT NOT NULL, `Address` INTEGER NOT NULL,
    `DefaultValue` INTEGER NOT NULL, `MinValue` INTEGER NOT NULL, `MaxValue` INTEGER NOT NULL,
    `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 1);
INSERT INTO `Parameters_10_4_1` VALUES
    (1, 0, NULL, 'Basic function select switch 0', 'Rotation direction, stop method', 'Hex', 'Common', 0, 0, 0, 4369, NULL, 1),
    (2, 0, 0, 'Rotation direction', '[0] Forward' || char(10) || '[1] Reverse', 'Hex', 'Common', 0, 0, 0, 1, NULL, 1),
    (3, 5, NULL, 'Application function select switch 5', 'Control mode', 'Hex', 'Common', 5, 0, 0, 4095, NULL, 1),
    (4, 5, 1, 'Control mode', '[0] Speed control' || char(10) || 'Analog reference' || char(10) || '[1] Position control' || char(10) || 'Pulse train reference' || char(10) || '[2] Torque control' || char(10) || 'Analog reference', 'Hex', 'Common', 5, 1, 0, 14, NULL, 1),
    (5, 100, NULL, 'Online autotuning setting', NULL, 'Int16', 'Common', 100, 1, 0, 2, NULL, 1),
    (6, 102, NULL, 'Speed loop gain', NULL, 'Int16', 'Common', 102, 160, 1, 10000, 'rad/s', 1),
    (7, 103, NULL, 'Speed loop integral time', NULL, 'Int16', 'Advanced', 103, 200, 1, 5000, '0.1ms', 1),
    (8, 305, NULL, 'JOG speed', NULL, 'Int16', 'Common', 305, 500, 0, 6000, 'rpm', 1),
    (9, 535, NULL, 'Regenerative resistor capacity', NULL, 'Int16', 'Common', 535, 50, 0, 65535, '%', 1),
    (10, 536, NULL, 'Regenerative resistor value', NULL, 'Int16', 'Common', 536, 60, 0, 65535, 'ohm', 1);

CREATE TABLE `Alarm_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `Description` TEXT, `Correction_Measures` TEXT, `Remark` TEXT);
INSERT INTO `Alarm_10_4_1` VALUES
    (0, 'Alarm_10_ID_0_Name', 'Alarm_10_ID_0_Description', NULL, NULL),
    (2, 'Alarm_10_ID_2_Name', 'Alarm_10_ID_2_Description', 'Alarm_10_ID_2_Correction_Measures', NULL),
    (4, 'Alarm_10_ID_4_Name', 'Alarm_10_ID_4_Description', 'Alarm_10_ID_4_Correction_Measures', NULL),
    (16, 'Alarm_10_ID_16_Name', 'Alarm_10_ID_16_Description', 'Alarm_10_ID_16_Correction_Measures', NULL),
    (65, 'Alarm_10_ID_65_Name', 'Alarm_10_ID_65_Description', 'Alarm_10_ID_65_Correction_Measures', NULL);

CREATE TABLE `IoConfig_10_4_1` (`Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `Type` TEXT NOT NULL);
INSERT INTO `IoConfig_10_4_1` VALUES
    (0, 'S-ON', 'Di'), (1, 'P-CON', 'Di'), (2, 'P-OT', 'Di'), (3, 'N-OT', 'Di'),
    (4, 'COIN', 'Do'), (5, 'TGON', 'Do'), (6, 'S-RDY', 'Do'), (7, 'ALM', 'Do');

CREATE TABLE `PinConfig_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER NOT NULL,
    `Type` TEXT NOT NULL, `StatePrimaryNo` INTEGER, `StateSubNo` INTEGER);
INSERT INTO `PinConfig_10_4_1` VALUES
    (0, 'CN1_14', 509, 0, 'Di', 512, 0), (1, 'CN1_15', 509, 1, 'Di', 512, 1),
    (2, 'CN1_11', 511, 0, 'Do', 528, 0), (3, 'CN1_12', 511, 1, 'Do', 528, 1);

CREATE TABLE `Monitor_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `AndBy` INTEGER, `CalculateMethod` INTEGER NOT NULL DEFAULT 0,
    `DataType` TEXT NOT NULL, `Type` INTEGER NOT NULL DEFAULT 0, `Unit` TEXT,
    `IsInterfaceDisplay` INTEGER NOT NULL DEFAULT 1);
INSERT INTO `Monitor_10_4_1` VALUES
    (1, 'Monitor_10_ID_1_Name', 0, NULL, 3584, NULL, 0, 'Int16', 0, 'rpm', 1),
    (2, 'Monitor_10_ID_2_Name', 1, NULL, 3585, NULL, 0, 'Int16', 0, 'rpm', 1),
    (3, 'Monitor_10_ID_3_Name', 2, NULL, 3586, NULL, 0, 'Int16', 0, '%', 1),
    (4, 'Monitor_10_ID_4_Name', 5, NULL, 3589, NULL, 0, 'Binary', 1, NULL, 1),
    (5, 'Monitor_10_ID_5_Name', 5, 0, 3589, 1, 0, 'Binary', 1, NULL, 1);

CREATE TABLE `Oscilloscope_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0, `DataType` TEXT NOT NULL,
    `Authority` TEXT NOT NULL, `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 0, `AndBy` INTEGER);
INSERT INTO `Oscilloscope_10_4_1` VALUES
    (47, 'Oscilloscope_10_ID_47_Name', 0, NULL, 3903, 0, 'Int16', 'Common', 'rpm', 0, NULL),
    (48, 'Oscilloscope_10_ID_48_Name', 1, NULL, 3908, 0, 'Int16', 'Common', 'rpm', 0, NULL),
    (49, 'Oscilloscope_10_ID_49_Name', 2, NULL, 3909, 0, 'Int16', 'Common', '%', 0, NULL),
    (50, 'Oscilloscope_10_ID_50_Name', 3, NULL, 3910, 0, 'Int16', 'Advanced', 'pulse', 0, NULL),
    (36, 'Oscilloscope_10_ID_36_Name', 4, NULL, 3856, 0, 'Int16', 'Common', NULL, 0, NULL),
    (23, 'Oscilloscope_10_ID_23_Name', 5, NULL, 3857, 0, 'Int16', 'Common', NULL, 0, NULL),
    (4, 'Oscilloscope_10_ID_4_Name', 6, NULL, 3859, 0, 'Int16', 'Common', NULL, 0, NULL),
    (5, 'Oscilloscope_10_ID_5_Name', 7, NULL, 3862, 0, 'Int', 'Common', 'h', 0, NULL),
    (18, 'Oscilloscope_10_ID_18_Name', 8, NULL, 3872, 0, 'Int16', 'Common', NULL, 0, NULL),
    (46, 'Oscilloscope_10_ID_46_Name', 9, NULL, 3887, 0, 'Int16', 'Common', NULL, 0, NULL),
    (8, 'Oscilloscope_10_ID_8_Name', 10, NULL, 3890, 0, 'Int', 'Common', NULL, 0, NULL),
    (11, 'Oscilloscope_10_ID_11_Name', 11, NULL, 3894, 0, 'Int', 'Common', NULL, 0, NULL);

CREATE TABLE `BlackBoxOscilloscope_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0, `DataType` TEXT NOT NULL,
    `Authority` TEXT NOT NULL, `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 0);
INSERT INTO `BlackBoxOscilloscope_10_4_1` VALUES
    (47, 'Oscilloscope_10_ID_47_Name', 0, NULL, 3903, 0, 'Int16', 'Common', 'rpm', 0),
    (49, 'Oscilloscope_10_ID_49_Name', 2, NULL, 3909, 0, 'Int16', 'Common', '%', 0),
    (63, 'Oscilloscope_10_ID_63_Name', 8, NULL, 3916, 0, 'Hex', 'Common', NULL, 0),
    (36, 'Oscilloscope_10_ID_36_Name', 10, NULL, 3856, 0, 'Int16', 'Common', NULL, 0),
    (23, 'Oscilloscope_10_ID_23_Name', 11, NULL, 3857, 0, 'Int16', 'Common', NULL, 0),
    (3, 'Oscilloscope_10_ID_3_Name', 12, NULL, 3858, 0, 'Int16', 'Common', NULL, 0),
    (4, 'Oscilloscope_10_ID_4_Name', 13, NULL, 3859, 0, 'Int16', 'Common', NULL, 0),
    (5, 'Oscilloscope_10_ID_5_Name', 14, NULL, 3862, 0, 'Int', 'Common', 'h', 0),
    (14, 'Oscilloscope_10_ID_14_Name', 15, NULL, 3868, 0, 'Int16', 'Common', NULL, 0),
    (15, 'Oscilloscope_10_ID_15_Name', 16, NULL, 3869, 0, 'Int16', 'Common', NULL, 0),
    (16, 'Oscilloscope_10_ID_16_Name', 17, NULL, 3870, 0, 'Int16', 'Common', NULL, 0),
    (17, 'Oscilloscope_10_ID_17_Name', 18, NULL, 3871, 0, 'Int16', 'Common', NULL, 0),
    (18, 'Oscilloscope_10_ID_18_Name', 19, NULL, 3872, 0, 'Int16', 'Common', NULL, 0),
    (19, 'Oscilloscope_10_ID_19_Name', 20, NULL, 3873, 0, 'Int16', 'Common', NULL, 0),
    (20, 'Oscilloscope_10_ID_20_Name', 21, NULL, 3874, 0, 'Int16', 'Common', NULL, 0),
    (21, 'Oscilloscope_10_ID_21_Name', 22, NULL, 3875, 0, 'Int16', 'Common', NULL, 0),
    (40, 'Oscilloscope_10_ID_40_Name', 23, NULL, 3882, 0, 'Int16', 'Common', NULL, 0),
    (43, 'Oscilloscope_10_ID_43_Name', 24, NULL, 3884, 0, 'Int16', 'Common', NULL, 0),
    (44, 'Oscilloscope_10_ID_44_Name', 25, NULL, 3885, 0, 'Int16', 'Common', NULL, 0),
    (45, 'Oscilloscope_10_ID_45_Name', 26, NULL, 3886, 0, 'Int16', 'Common', NULL, 0),
    (46, 'Oscilloscope_10_ID_46_Name', 27, NULL, 3887, 0, 'Int16', 'Common', NULL, 0),
    (8, 'Oscilloscope_10_ID_8_Name', 28, NULL, 3890, 0, 'Int', 'Common', NULL, 0),
    (11, 'Oscilloscope_10_ID_11_Name', 29, NULL, 3894, 0, 'Int', 'Common', NULL, 0),
    (64, 'Oscilloscope_10_ID_64_Name', 30, NULL, 3898, 0, 'Int16', 'Common', '%', 0),
    (58, 'Oscilloscope_10_ID_58_Name', 31, NULL, 3899, 0, 'Int16', 'Common', 'pulse', 0),
    (48, 'Oscilloscope_10_ID_48_Name', 32, NULL, 3908, 0, 'Int16', 'Common', 'rpm', 0),
    (50, 'Oscilloscope_10_ID_50_Name', 33, NULL, 3910, 0, 'Int16', 'Common', 'pulse', 0),
    (51, 'Oscilloscope_10_ID_51_Name', 34, NULL, 3911, 0, 'Int16', 'Common', 'V', 0),
    (52, 'Oscilloscope_10_ID_52_Name', 35, NULL, 3912, 0, 'Int16', 'Common', '%', 0),
    (55, 'Oscilloscope_10_ID_55_Name', 36, NULL, 3914, 0, 'Int16', 'Common', '℃', 0);

-- DatagramType: 0 receive, 1 send.
CREATE TABLE `Datagram_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `DataType` TEXT NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0,
    `DatagramType` INTEGER NOT NULL, `Groups` INTEGER NOT NULL);
INSERT INTO `Datagram_10_4_1` VALUES
    (1, 'Control word', 0, NULL, 24640, 'Hex', 6, 1, 1),
    (2, 'Target speed', 1, NULL, 24831, 'Int16', 6, 1, 1),
    (3, 'Status word', 2, NULL, 24641, 'Hex', 6, 0, 1),
    (4, 'Actual speed', 3, NULL, 24684, 'Int16', 6, 0, 1);

CREATE TABLE `DatagramDecoder_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `Address` INTEGER NOT NULL, `Group` INTEGER NOT NULL);
INSERT INTO `DatagramDecoder_10_4_1` VALUES
    (1, 'Ready to switch on', 24641, 1), (2, 'Switched on', 24641, 1), (3, 'Operation enabled', 24641, 1);

-- The tables the parameter adjustment page edits through Ixdelia.Db.Orm (Parameter_E, one per entry
-- of its model list): "Parameter_10" (ED3L, the series of 10_4_1) holds the rows of Parameters_10_4_1;
-- the other models have none here.
CREATE TABLE `Parameter_10` (
    `Id` INTEGER PRIMARY KEY, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER, `Name` TEXT NOT NULL,
    `Description` TEXT, `DataType` TEXT NOT NULL, `Authority` TEXT NOT NULL, `Address` INTEGER NOT NULL,
    `DefaultValue` INTEGER NOT NULL, `MinValue` INTEGER NOT NULL, `MaxValue` INTEGER NOT NULL,
    `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 1, `Name_zh_CN` TEXT, `Description_zh_CN` TEXT);
CREATE TABLE `Parameter_2` AS SELECT * FROM `Parameter_10` WHERE 0;
CREATE TABLE `Parameter_10_2` AS SELECT * FROM `Parameter_10` WHERE 0;
CREATE TABLE `Parameter_2_4_1` AS SELECT * FROM `Parameter_10` WHERE 0;
INSERT INTO `Parameter_10` (`Id`, `PrimaryNo`, `SubNo`, `Name`, `Description`, `DataType`, `Authority`,
    `Address`, `DefaultValue`, `MinValue`, `MaxValue`, `Unit`, `Property`)
    SELECT `Id`, `PrimaryNo`, `SubNo`, `Name`, `Description`, `DataType`, `Authority`,
    `Address`, `DefaultValue`, `MinValue`, `MaxValue`, `Unit`, `Property` FROM `Parameters_10_4_1`;
