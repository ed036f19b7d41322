-- The drive tables the program reads through IXDELIA.PriraDex.Data.Sqlite (DataServiceBase and
-- the static DataService), for one drive model: servo number 10_4_1 (series 10, sub-series 4,
-- parameters version 1). A table is "<prefix>_<servo number>"; a model without its own table
-- reads its parent's ("<prefix>_10_4", then "<prefix>_10"), so another model gets its rows by
-- adding its own tables, or shares these by naming them after the common parent.
-- Columns are the properties the row classes mark [DatabaseColumn] (and [LocalizableDatabaseColumn],
-- which may also have "<column>_<culture>" columns such as "Name_zh-CN"). Enumerations are stored
-- by name where both versions of the program name the member alike (DataType, Authority, pin and
-- signal types) and by number elsewhere.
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
    (0, 'Normal', 'No alarm', NULL, NULL),
    (2, 'Parameters checksum error', 'The parameter data in the drive is damaged.', 'Reset the parameters to default.', NULL),
    (4, 'Parameter setting error', 'A parameter is outside its range.', 'Correct the parameter.', NULL),
    (16, 'Overcurrent', 'The output current is too high.', 'Check the motor wiring.', NULL),
    (65, 'Encoder disconnected', 'No encoder signal.', 'Check the encoder cable.', NULL);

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
    (1, 'Speed feedback', 0, NULL, 3584, NULL, 0, 'Int16', 0, 'rpm', 1),
    (2, 'Speed reference', 1, NULL, 3585, NULL, 0, 'Int16', 0, 'rpm', 1),
    (3, 'Torque reference', 2, NULL, 3586, NULL, 0, 'Int16', 0, '%', 1),
    (4, 'Input signal monitor', 5, NULL, 3589, NULL, 0, 'Binary', 1, NULL, 1),
    (5, 'S-ON', 5, 0, 3589, 1, 0, 'Binary', 1, NULL, 1);

CREATE TABLE `Oscilloscope_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0, `DataType` TEXT NOT NULL,
    `Authority` TEXT NOT NULL, `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 0, `AndBy` INTEGER);
INSERT INTO `Oscilloscope_10_4_1` VALUES
    (1, 'Speed feedback', 0, NULL, 0, 0, 'Int16', 'Common', 'rpm', 0, NULL),
    (2, 'Speed reference', 1, NULL, 1, 0, 'Int16', 'Common', 'rpm', 0, NULL),
    (3, 'Torque reference', 2, NULL, 2, 0, 'Int16', 'Common', '%', 0, NULL),
    (4, 'Position error', 3, NULL, 3, 0, 'Int16', 'Advanced', 'pulse', 0, NULL);

CREATE TABLE `BlackBoxOscilloscope_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0, `DataType` TEXT NOT NULL,
    `Authority` TEXT NOT NULL, `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 0);
INSERT INTO `BlackBoxOscilloscope_10_4_1` VALUES
    (1, 'Speed feedback', 0, NULL, 0, 0, 'Int16', 'Common', 'rpm', 0),
    (2, 'Torque reference', 2, NULL, 2, 0, 'Int16', 'Common', '%', 0),
    (3, 'Alarm code', 8, NULL, 8, 0, 'Hex', 'Common', NULL, 0);

-- DatagramType: 0 receive, 1 send.
CREATE TABLE `Datagram_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER,
    `Address` INTEGER NOT NULL, `DataType` TEXT NOT NULL, `CalculateMethod` INTEGER NOT NULL DEFAULT 0,
    `DatagramType` INTEGER NOT NULL, `Groups` INTEGER NOT NULL);
INSERT INTO `Datagram_10_4_1` VALUES
    (1, 'Control word', 0, NULL, 24640, 'Hex', 0, 1, 1),
    (2, 'Target speed', 1, NULL, 24831, 'Int16', 0, 1, 1),
    (3, 'Status word', 2, NULL, 24641, 'Hex', 0, 0, 1),
    (4, 'Actual speed', 3, NULL, 24684, 'Int16', 0, 0, 1);

CREATE TABLE `DatagramDecoder_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `Name` TEXT NOT NULL, `Address` INTEGER NOT NULL, `Group` INTEGER NOT NULL);
INSERT INTO `DatagramDecoder_10_4_1` VALUES
    (1, 'Ready to switch on', 24641, 1), (2, 'Switched on', 24641, 1), (3, 'Operation enabled', 24641, 1);
