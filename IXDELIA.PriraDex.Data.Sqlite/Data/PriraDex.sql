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

-- Parameters: Name and Description are string keys (<servo number>_Pn<3-digit number>[_<sub>]_Name and
-- _Description) with their texts in IXDELIA.PriraDex.Utility's Resource.<culture>.xaml; Address is
-- 496 + 2 x PrimaryNo. tools/MakeDatabase also writes these rows as the parameter editor's file
-- Modules/DataJson/<servo number>_Pn.json.
CREATE TABLE `Parameters_10_4_1` (
    `Id` INTEGER PRIMARY KEY, `PrimaryNo` INTEGER NOT NULL, `SubNo` INTEGER, `Name` TEXT NOT NULL,
    `Description` TEXT, `DataType` TEXT NOT NULL, `Authority` TEXT NOT NULL, `Address` INTEGER NOT NULL,
    `DefaultValue` INTEGER NOT NULL, `MinValue` INTEGER NOT NULL, `MaxValue` INTEGER NOT NULL,
    `Unit` TEXT, `Property` INTEGER NOT NULL DEFAULT 1);
INSERT INTO `Parameters_10_4_1` VALUES
    (1, 0, NULL, '10_4_1_Pn000_Name', '10_4_1_Pn000_Description', 'Hex', 'Common', 496, 0, 0, 4369, NULL, 1),
    (2, 0, 0, '10_4_1_Pn000_0_Name', '10_4_1_Pn000_0_Description', 'Hex', 'Common', 496, 0, 0, 1, NULL, 1),
    (3, 0, 1, '10_4_1_Pn000_1_Name', '10_4_1_Pn000_1_Description', 'Hex', 'Common', 496, 0, 0, 1, NULL, 1),
    (4, 0, 2, '10_4_1_Pn000_2_Name', '10_4_1_Pn000_2_Description', 'Hex', 'Common', 496, 0, 0, 1, NULL, 1),
    (5, 1, NULL, '10_4_1_Pn001_Name', '10_4_1_Pn001_Description', 'Hex', 'Common', 498, 0, 0, 4369, NULL, 1),
    (6, 1, 0, '10_4_1_Pn001_0_Name', '10_4_1_Pn001_0_Description', 'Hex', 'Common', 498, 0, 0, 1, NULL, 1),
    (7, 3, NULL, '10_4_1_Pn003_Name', '10_4_1_Pn003_Description', 'Hex', 'Common', 502, 0, 0, 50, NULL, 1),
    (8, 3, 0, '10_4_1_Pn003_0_Name', '10_4_1_Pn003_0_Description', 'Hex', 'Common', 502, 0, 0, 2, NULL, 1),
    (9, 3, 1, '10_4_1_Pn003_1_Name', '10_4_1_Pn003_1_Description', 'Hex', 'Common', 502, 0, 0, 3, NULL, 1),
    (10, 4, NULL, '10_4_1_Pn004_Name', '10_4_1_Pn004_Description', 'Hex', 'Common', 504, 0, 0, 5, NULL, 1),
    (11, 4, 0, '10_4_1_Pn004_0_Name', '10_4_1_Pn004_0_Description', 'Hex', 'Common', 504, 0, 0, 5, NULL, 1),
    (12, 5, NULL, '10_4_1_Pn005_Name', '10_4_1_Pn005_Description', 'Hex', 'Common', 506, 16, 0, 13295, NULL, 1),
    (13, 5, 1, '10_4_1_Pn005_1_Name', '10_4_1_Pn005_1_Description', 'Hex', 'Common', 506, 1, 0, 14, NULL, 1),
    (14, 100, NULL, '10_4_1_Pn100_Name', '10_4_1_Pn100_Description', 'Int16', 'Common', 696, 1, 0, 2, NULL, 1),
    (15, 101, NULL, '10_4_1_Pn101_Name', '10_4_1_Pn101_Description', 'UInt16', 'Common', 698, 40, 0, 500, 'Hz', 1),
    (16, 102, NULL, '10_4_1_Pn102_Name', '10_4_1_Pn102_Description', 'Int16', 'Common', 700, 160, 1, 10000, 'rad/s', 1),
    (17, 103, NULL, '10_4_1_Pn103_Name', '10_4_1_Pn103_Description', 'Int16', 'Advanced', 702, 200, 1, 5000, '0.1ms', 1),
    (18, 104, NULL, '10_4_1_Pn104_Name', '10_4_1_Pn104_Description', 'UInt16', 'Common', 704, 40, 1, 2000, '1/s', 1),
    (19, 105, NULL, '10_4_1_Pn105_Name', '10_4_1_Pn105_Description', 'UInt16', 'Common', 706, 50, 0, 2500, '0.01ms', 1),
    (20, 106, NULL, '10_4_1_Pn106_Name', '10_4_1_Pn106_Description', 'UInt16', 'Common', 708, 100, 0, 20000, '%', 1),
    (21, 107, NULL, '10_4_1_Pn107_Name', '10_4_1_Pn107_Description', 'UInt16', 'Common', 710, 160, 1, 10000, 'rad/s', 1),
    (22, 108, NULL, '10_4_1_Pn108_Name', '10_4_1_Pn108_Description', 'UInt16', 'Common', 712, 200, 1, 5000, '0.1ms', 1),
    (23, 109, NULL, '10_4_1_Pn109_Name', '10_4_1_Pn109_Description', 'UInt16', 'Common', 714, 40, 1, 2000, '1/s', 1),
    (24, 110, NULL, '10_4_1_Pn110_Name', '10_4_1_Pn110_Description', 'UInt16', 'Common', 716, 50, 0, 2500, '0.01ms', 1),
    (25, 111, NULL, '10_4_1_Pn111_Name', '10_4_1_Pn111_Description', 'UInt16', 'Common', 718, 0, 0, 300, 'rpm', 1),
    (26, 112, NULL, '10_4_1_Pn112_Name', '10_4_1_Pn112_Description', 'UInt16', 'Common', 720, 0, 0, 100, '%', 1),
    (27, 113, NULL, '10_4_1_Pn113_Name', '10_4_1_Pn113_Description', 'UInt16', 'Common', 722, 0, 0, 640, '0.1ms', 1),
    (28, 114, NULL, '10_4_1_Pn114_Name', '10_4_1_Pn114_Description', 'UInt16', 'Common', 724, 0, 0, 100, '%', 1),
    (29, 115, NULL, '10_4_1_Pn115_Name', '10_4_1_Pn115_Description', 'UInt16', 'Common', 726, 0, 0, 640, '0.1ms', 1),
    (30, 121, NULL, '10_4_1_Pn121_Name', '10_4_1_Pn121_Description', 'UInt16', 'Common', 738, 100, 10, 1000, '%', 1),
    (31, 122, NULL, '10_4_1_Pn122_Name', '10_4_1_Pn122_Description', 'UInt16', 'Common', 740, 0, 0, 100, '%', 1),
    (32, 123, NULL, '10_4_1_Pn123_Name', '10_4_1_Pn123_Description', 'Int16', 'Common', 742, 0, -10000, 10000, '0.1Hz', 1),
    (33, 124, NULL, '10_4_1_Pn124_Name', '10_4_1_Pn124_Description', 'UInt16', 'Common', 744, 100, 1, 1000, '%', 1),
    (34, 125, NULL, '10_4_1_Pn125_Name', '10_4_1_Pn125_Description', 'UInt16', 'Common', 746, 500, 10, 20000, '0.1/s', 1),
    (35, 126, NULL, '10_4_1_Pn126_Name', '10_4_1_Pn126_Description', 'UInt16', 'Common', 748, 1000, 500, 2000, '0.1%', 1),
    (36, 127, NULL, '10_4_1_Pn127_Name', '10_4_1_Pn127_Description', 'UInt16', 'Common', 750, 1000, 0, 10000, '0.1%', 1),
    (37, 130, NULL, '10_4_1_Pn130_Name', '10_4_1_Pn130_Description', 'Int16', 'Advanced', 756, 0, -1000, 1000, '0.1%', 1),
    (38, 132, NULL, '10_4_1_Pn132_Name', '10_4_1_Pn132_Description', 'UInt16', 'Advanced', 760, 0, 0, 1000, '0.1%/1000rpm', 1),
    (39, 135, NULL, '10_4_1_Pn135_Name', '10_4_1_Pn135_Description', 'UInt16', 'Common', 766, 0, 0, 65535, 'ms', 1),
    (40, 136, NULL, '10_4_1_Pn136_Name', '10_4_1_Pn136_Description', 'UInt16', 'Common', 768, 1, 0, 1, NULL, 1),
    (41, 137, NULL, '10_4_1_Pn137_Name', '10_4_1_Pn137_Description', 'UInt16', 'Common', 770, 4, 0, 4, NULL, 1),
    (42, 138, NULL, '10_4_1_Pn138_Name', '10_4_1_Pn138_Description', 'UInt16', 'Common', 772, 1, 0, 2, NULL, 1),
    (43, 139, NULL, '10_4_1_Pn139_Name', '10_4_1_Pn139_Description', 'UInt16', 'Common', 774, 0, 0, 65535, '0.01ms', 1),
    (44, 140, NULL, '10_4_1_Pn140_Name', '10_4_1_Pn140_Description', 'UInt16', 'Common', 776, 0, 0, 65535, '0.01ms', 1),
    (45, 141, NULL, '10_4_1_Pn141_Name', '10_4_1_Pn141_Description', 'UInt16', 'Common', 778, 1000, 100, 3000, 'rpm', 1),
    (46, 142, NULL, '10_4_1_Pn142_Name', '10_4_1_Pn142_Description', 'UInt16', 'Common', 780, 100, 10, 1000, 'ms', 1),
    (47, 146, NULL, '10_4_1_Pn146_Name', '10_4_1_Pn146_Description', 'UInt16', 'Common', 788, 0, 0, 1, NULL, 1),
    (48, 147, NULL, '10_4_1_Pn147_Name', '10_4_1_Pn147_Description', 'UInt16', 'Common', 790, 10000, 0, 65535, 'reference unit', 1),
    (49, 148, NULL, '10_4_1_Pn148_Name', '10_4_1_Pn148_Description', 'UInt16', 'Common', 792, 10000, 0, 65535, 'reference unit', 1),
    (50, 151, NULL, '10_4_1_Pn151_Name', '10_4_1_Pn151_Description', 'UInt16', 'Common', 798, 5000, 50, 5000, 'Hz', 1),
    (51, 152, NULL, '10_4_1_Pn152_Name', '10_4_1_Pn152_Description', 'UInt16', 'Common', 800, 70, 50, 1000, '0.01', 1),
    (52, 153, NULL, '10_4_1_Pn153_Name', '10_4_1_Pn153_Description', 'UInt16', 'Common', 802, 0, 0, 1000, '0.001', 1),
    (53, 154, NULL, '10_4_1_Pn154_Name', '10_4_1_Pn154_Description', 'UInt16', 'Common', 804, 5000, 50, 5000, 'Hz', 1),
    (54, 155, NULL, '10_4_1_Pn155_Name', '10_4_1_Pn155_Description', 'UInt16', 'Common', 806, 70, 50, 1000, '0.01', 1),
    (55, 164, NULL, '10_4_1_Pn164_Name', '10_4_1_Pn164_Description', 'Int16', 'Common', 824, 100, -30000, 30000, '0.1rev', 1),
    (56, 165, NULL, '10_4_1_Pn165_Name', '10_4_1_Pn165_Description', 'UInt16', 'Common', 826, 500, 1, 6000, 'rpm', 1),
    (57, 166, NULL, '10_4_1_Pn166_Name', '10_4_1_Pn166_Description', 'UInt16', 'Common', 828, 100, 2, 10000, 'ms', 1),
    (58, 167, NULL, '10_4_1_Pn167_Name', '10_4_1_Pn167_Description', 'UInt16', 'Common', 830, 100, 0, 10000, 'ms', 1),
    (59, 168, NULL, '10_4_1_Pn168_Name', '10_4_1_Pn168_Description', 'Int16', 'Common', 832, -100, -30000, 30000, '0.1rev', 1),
    (60, 169, NULL, '10_4_1_Pn169_Name', '10_4_1_Pn169_Description', 'UInt16', 'Common', 834, 500, 1, 6000, 'rpm', 1),
    (61, 170, NULL, '10_4_1_Pn170_Name', '10_4_1_Pn170_Description', 'UInt16', 'Common', 836, 100, 2, 10000, 'ms', 1),
    (62, 171, NULL, '10_4_1_Pn171_Name', '10_4_1_Pn171_Description', 'UInt16', 'Common', 838, 100, 0, 10000, 'ms', 1),
    (63, 172, NULL, '10_4_1_Pn172_Name', '10_4_1_Pn172_Description', 'UInt16', 'Common', 840, 0, 0, 20000, '%', 1),
    (64, 173, NULL, '10_4_1_Pn173_Name', '10_4_1_Pn173_Description', 'UInt16', 'Common', 842, 50, 0, 500, '%', 1),
    (65, 174, NULL, '10_4_1_Pn174_Name', '10_4_1_Pn174_Description', 'UInt16', 'Common', 844, 100, 50, 500, '%', 1),
    (66, 175, NULL, '10_4_1_Pn175_Name', '10_4_1_Pn175_Description', 'UInt16', 'Common', 846, 0, 0, 1, NULL, 1),
    (67, 181, NULL, '10_4_1_Pn181_Name', '10_4_1_Pn181_Description', 'UInt16', 'Common', 858, 1000, 10, 20000, '0.1Hz', 1),
    (68, 182, NULL, '10_4_1_Pn182_Name', '10_4_1_Pn182_Description', 'UInt16', 'Common', 860, 100, 0, 1000, '%', 1),
    (69, 183, NULL, '10_4_1_Pn183_Name', '10_4_1_Pn183_Description', 'UInt16', 'Common', 862, 0, 0, 1000, '0.1%', 1),
    (70, 184, NULL, '10_4_1_Pn184_Name', '10_4_1_Pn184_Description', 'UInt16', 'Common', 864, 1000, 10, 20000, '0.1Hz', 1),
    (71, 185, NULL, '10_4_1_Pn185_Name', '10_4_1_Pn185_Description', 'UInt16', 'Common', 866, 100, 0, 1000, '%', 1),
    (72, 186, NULL, '10_4_1_Pn186_Name', '10_4_1_Pn186_Description', 'UInt16', 'Common', 868, 0, 0, 1000, '0.1%', 1),
    (73, 187, NULL, '10_4_1_Pn187_Name', '10_4_1_Pn187_Description', 'UInt16', 'Common', 870, 1000, 10, 20000, '0.1Hz', 1),
    (74, 188, NULL, '10_4_1_Pn188_Name', '10_4_1_Pn188_Description', 'UInt16', 'Common', 872, 100, 0, 1000, '%', 1),
    (75, 189, NULL, '10_4_1_Pn189_Name', '10_4_1_Pn189_Description', 'UInt16', 'Common', 874, 0, 0, 1000, '0.1%', 1),
    (76, 200, NULL, '10_4_1_Pn200_Name', '10_4_1_Pn200_Description', 'UInt16', 'Common', 896, 0, 0, 2, NULL, 1),
    (77, 210, NULL, '10_4_1_Pn210_Name', '10_4_1_Pn210_Description', 'UInt16', 'Advanced', 916, 0, 0, 1, NULL, 1),
    (78, 211, NULL, '10_4_1_Pn211_Name', '10_4_1_Pn211_Description', 'Hex', 'Advanced', 918, 0, 0, 1, NULL, 1),
    (79, 211, 0, '10_4_1_Pn211_0_Name', '10_4_1_Pn211_0_Description', 'Hex', 'Advanced', 918, 0, 0, 1, NULL, 1),
    (80, 212, NULL, '10_4_1_Pn212_Name', '10_4_1_Pn212_Description', 'UInt16', 'Advanced', 920, 17, 13, 23, 'bit', 1),
    (81, 213, NULL, '10_4_1_Pn213_Name', '10_4_1_Pn213_Description', 'UInt16', 'Common', 922, 1, 1, 65535, NULL, 1),
    (82, 214, NULL, '10_4_1_Pn214_Name', '10_4_1_Pn214_Description', 'UInt16', 'Common', 924, 1, 1, 65535, NULL, 1),
    (83, 215, NULL, '10_4_1_Pn215_Name', '10_4_1_Pn215_Description', 'UInt16', 'Common', 926, 0, 0, 65535, '0.1ms', 1),
    (84, 223, NULL, '10_4_1_Pn223_Name', '10_4_1_Pn223_Description', 'UInt16', 'Common', 942, 1, 0, 1000, NULL, 1),
    (85, 224, NULL, '10_4_1_Pn224_Name', '10_4_1_Pn224_Description', 'UInt16', 'Common', 944, 0, 0, 1, NULL, 1),
    (86, 305, NULL, '10_4_1_Pn305_Name', '10_4_1_Pn305_Description', 'Int16', 'Common', 1106, 500, 0, 6000, 'rpm', 1),
    (87, 306, NULL, '10_4_1_Pn306_Name', '10_4_1_Pn306_Description', 'UInt16', 'Common', 1108, 0, 0, 10000, 'ms', 1),
    (88, 307, NULL, '10_4_1_Pn307_Name', '10_4_1_Pn307_Description', 'UInt16', 'Common', 1110, 0, 0, 10000, 'ms', 1),
    (89, 308, NULL, '10_4_1_Pn308_Name', '10_4_1_Pn308_Description', 'UInt16', 'Common', 1112, 0, 0, 65535, '0.01ms', 1),
    (90, 309, NULL, '10_4_1_Pn309_Name', '10_4_1_Pn309_Description', 'UInt16', 'Common', 1114, 0, 0, 65535, '0.01ms', 1),
    (91, 310, NULL, '10_4_1_Pn310_Name', '10_4_1_Pn310_Description', 'UInt16', 'Common', 1116, 0, 0, 10000, 'ms', 1),
    (92, 311, NULL, '10_4_1_Pn311_Name', '10_4_1_Pn311_Description', 'UInt16', 'Common', 1118, 0, 0, 1, NULL, 1),
    (93, 401, NULL, '10_4_1_Pn401_Name', '10_4_1_Pn401_Description', 'UInt16', 'Common', 1298, 100, 0, 65535, '0.01ms', 1),
    (94, 402, NULL, '10_4_1_Pn402_Name', '10_4_1_Pn402_Description', 'UInt16', 'Common', 1300, 300, 0, 800, '%', 1),
    (95, 509, NULL, '10_4_1_Pn509_Name', '10_4_1_Pn509_Description', 'Hex', 'Common', 1514, 16, 0, 13107, NULL, 1),
    (96, 511, NULL, '10_4_1_Pn511_Name', '10_4_1_Pn511_Description', 'Hex', 'Common', 1518, 16, 0, 13107, NULL, 1),
    (97, 512, NULL, '10_4_1_Pn512_Name', '10_4_1_Pn512_Description', 'Hex', 'Common', 1520, 0, 0, 15, NULL, 1),
    (98, 522, NULL, '10_4_1_Pn522_Name', '10_4_1_Pn522_Description', 'UInt16', 'Common', 1540, 0, 0, 1, NULL, 1),
    (99, 526, NULL, '10_4_1_Pn526_Name', '10_4_1_Pn526_Description', 'UInt16', 'Common', 1548, 100, 1, 100, '%', 1),
    (100, 527, NULL, '10_4_1_Pn527_Name', '10_4_1_Pn527_Description', 'UInt16', 'Common', 1550, 100, 10, 100, '%', 1),
    (101, 528, NULL, '10_4_1_Pn528_Name', '10_4_1_Pn528_Description', 'Hex', 'Common', 1552, 0, 0, 15, NULL, 1),
    (102, 535, NULL, '10_4_1_Pn535_Name', '10_4_1_Pn535_Description', 'UInt16', 'Common', 1566, 50, 0, 65535, '%', 1),
    (103, 536, NULL, '10_4_1_Pn536_Name', '10_4_1_Pn536_Description', 'UInt16', 'Common', 1568, 60, 0, 65535, 'ohm', 1),
    (104, 720, NULL, '10_4_1_Pn720_Name', '10_4_1_Pn720_Description', 'UInt16', 'Common', 1936, 1, 1, 35, NULL, 1),
    (105, 721, NULL, '10_4_1_Pn721_Name', '10_4_1_Pn721_Description', 'UInt16', 'Common', 1938, 100, 1, 3000, 'rpm', 1),
    (106, 722, NULL, '10_4_1_Pn722_Name', '10_4_1_Pn722_Description', 'UInt16', 'Common', 1940, 10, 1, 1000, 'rpm', 1),
    (107, 723, NULL, '10_4_1_Pn723_Name', '10_4_1_Pn723_Description', 'UInt16', 'Common', 1942, 100, 0, 10000, 'ms', 1),
    (108, 724, NULL, '10_4_1_Pn724_Name', '10_4_1_Pn724_Description', 'Int16', 'Common', 1944, 0, -32768, 32767, 'reference unit', 1),
    (109, 804, NULL, '10_4_1_Pn804_Name', '10_4_1_Pn804_Description', 'UInt16', 'Advanced', 2104, 400, 1, 65535, 'W', 1),
    (110, 805, NULL, '10_4_1_Pn805_Name', '10_4_1_Pn805_Description', 'UInt16', 'Advanced', 2106, 220, 1, 1000, 'V', 1),
    (111, 806, NULL, '10_4_1_Pn806_Name', '10_4_1_Pn806_Description', 'UInt16', 'Advanced', 2108, 3000, 1, 10000, 'rpm', 1),
    (112, 807, NULL, '10_4_1_Pn807_Name', '10_4_1_Pn807_Description', 'UInt16', 'Advanced', 2110, 6000, 1, 10000, 'rpm', 1),
    (113, 810, NULL, '10_4_1_Pn810_Name', '10_4_1_Pn810_Description', 'UInt16', 'Advanced', 2116, 127, 1, 65535, '0.01N·m', 1),
    (114, 812, NULL, '10_4_1_Pn812_Name', '10_4_1_Pn812_Description', 'UInt16', 'Advanced', 2120, 28, 1, 65535, '0.1A', 1),
    (115, 813, NULL, '10_4_1_Pn813_Name', '10_4_1_Pn813_Description', 'UInt16', 'Advanced', 2122, 84, 1, 65535, '0.1A', 1),
    (116, 814, NULL, '10_4_1_Pn814_Name', '10_4_1_Pn814_Description', 'UInt16', 'Advanced', 2124, 26, 1, 65535, '0.01kg·cm²', 1),
    (117, 815, NULL, '10_4_1_Pn815_Name', '10_4_1_Pn815_Description', 'UInt16', 'Advanced', 2126, 5, 1, 64, NULL, 1),
    (118, 831, NULL, '10_4_1_Pn831_Name', '10_4_1_Pn831_Description', 'UInt16', 'Advanced', 2158, 150, 1, 65535, '0.01ohm', 1),
    (119, 832, NULL, '10_4_1_Pn832_Name', '10_4_1_Pn832_Description', 'UInt16', 'Advanced', 2160, 300, 1, 65535, '0.01mH', 1),
    (120, 841, NULL, '10_4_1_Pn841_Name', '10_4_1_Pn841_Description', 'UInt16', 'Common', 2178, 5000, 0, 65535, '0.0001', 1),
    (121, 842, NULL, '10_4_1_Pn842_Name', '10_4_1_Pn842_Description', 'UInt16', 'Common', 2180, 10000, 0, 65535, '0.0001', 1),
    (122, 843, NULL, '10_4_1_Pn843_Name', '10_4_1_Pn843_Description', 'UInt16', 'Common', 2182, 11500, 0, 65535, '0.0001', 1),
    (123, 877, NULL, '10_4_1_Pn877_Name', '10_4_1_Pn877_Description', 'UInt16', 'Advanced', 2250, 0, 0, 2, NULL, 1),
    (124, 878, NULL, '10_4_1_Pn878_Name', '10_4_1_Pn878_Description', 'UInt16', 'Advanced', 2252, 100, 1, 65535, '0.1mV/rpm', 1),
    (125, 880, NULL, '10_4_1_Pn880_Name', '10_4_1_Pn880_Description', 'UInt16', 'Advanced', 2256, 45, 1, 65535, '0.01N·m/A', 1),
    (126, 881, NULL, '10_4_1_Pn881_Name', '10_4_1_Pn881_Description', 'UInt16', 'Advanced', 2258, 0, 0, 3600, '0.1deg', 1),
    (127, 885, NULL, '10_4_1_Pn885_Name', '10_4_1_Pn885_Description', 'Hex', 'Advanced', 2266, 0, 0, 65535, NULL, 1),
    (128, 895, NULL, '10_4_1_Pn895_Name', '10_4_1_Pn895_Description', 'Hex', 'Advanced', 2286, 0, 0, 3, NULL, 1),
    (129, 940, NULL, '10_4_1_Pn940_Name', '10_4_1_Pn940_Description', 'UInt16', 'Advanced', 2376, 0, 0, 1, NULL, 1),
    (130, 966, NULL, '10_4_1_Pn966_Name', '10_4_1_Pn966_Description', 'Int32', 'Advanced', 2428, 0, -2147483648, 2147483647, 'reference unit', 1),
    (131, 967, NULL, '10_4_1_Pn967_Name', '10_4_1_Pn967_Description', 'Int32', 'Advanced', 2430, 0, -2147483648, 2147483647, 'reference unit', 1),
    (132, 968, NULL, '10_4_1_Pn968_Name', '10_4_1_Pn968_Description', 'Int32', 'Advanced', 2432, 0, -2147483648, 2147483647, 'reference unit', 1),
    (133, 969, NULL, '10_4_1_Pn969_Name', '10_4_1_Pn969_Description', 'Int32', 'Advanced', 2434, 0, -2147483648, 2147483647, 'reference unit', 1),
    (134, 970, NULL, '10_4_1_Pn970_Name', '10_4_1_Pn970_Description', 'Int32', 'Advanced', 2436, 0, -2147483648, 2147483647, 'reference unit', 1),
    (135, 971, NULL, '10_4_1_Pn971_Name', '10_4_1_Pn971_Description', 'Int32', 'Advanced', 2438, 0, -2147483648, 2147483647, 'reference unit', 1),
    (136, 972, NULL, '10_4_1_Pn972_Name', '10_4_1_Pn972_Description', 'Int32', 'Advanced', 2440, 0, -2147483648, 2147483647, 'reference unit', 1),
    (137, 973, NULL, '10_4_1_Pn973_Name', '10_4_1_Pn973_Description', 'Int32', 'Advanced', 2442, 0, -2147483648, 2147483647, 'reference unit', 1),
    (138, 974, NULL, '10_4_1_Pn974_Name', '10_4_1_Pn974_Description', 'Int32', 'Advanced', 2444, 0, -2147483648, 2147483647, 'reference unit', 1),
    (139, 975, NULL, '10_4_1_Pn975_Name', '10_4_1_Pn975_Description', 'Int32', 'Advanced', 2446, 0, -2147483648, 2147483647, 'reference unit', 1),
    (140, 976, NULL, '10_4_1_Pn976_Name', '10_4_1_Pn976_Description', 'Int16', 'Advanced', 2448, 0, -32768, 32767, 'reference unit', 1),
    (141, 977, NULL, '10_4_1_Pn977_Name', '10_4_1_Pn977_Description', 'Int16', 'Advanced', 2450, 0, -32768, 32767, 'reference unit', 1),
    (142, 978, NULL, '10_4_1_Pn978_Name', '10_4_1_Pn978_Description', 'Int16', 'Advanced', 2452, 0, -32768, 32767, 'reference unit', 1),
    (143, 979, NULL, '10_4_1_Pn979_Name', '10_4_1_Pn979_Description', 'Int16', 'Advanced', 2454, 0, -32768, 32767, 'reference unit', 1),
    (144, 980, NULL, '10_4_1_Pn980_Name', '10_4_1_Pn980_Description', 'Int16', 'Advanced', 2456, 0, -32768, 32767, 'reference unit', 1),
    (145, 981, NULL, '10_4_1_Pn981_Name', '10_4_1_Pn981_Description', 'Int16', 'Advanced', 2458, 0, -32768, 32767, 'reference unit', 1),
    (146, 982, NULL, '10_4_1_Pn982_Name', '10_4_1_Pn982_Description', 'Int16', 'Advanced', 2460, 0, -32768, 32767, 'reference unit', 1),
    (147, 983, NULL, '10_4_1_Pn983_Name', '10_4_1_Pn983_Description', 'Int16', 'Advanced', 2462, 0, -32768, 32767, 'reference unit', 1),
    (148, 984, NULL, '10_4_1_Pn984_Name', '10_4_1_Pn984_Description', 'Int16', 'Advanced', 2464, 0, -32768, 32767, 'reference unit', 1),
    (149, 985, NULL, '10_4_1_Pn985_Name', '10_4_1_Pn985_Description', 'Int16', 'Advanced', 2466, 0, -32768, 32767, 'reference unit', 1);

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
    (5, 'Oscilloscope_10_ID_5_Name', 7, NULL, 3862, 2, 'Int', 'Common', 'h', 0, NULL),
    (18, 'Oscilloscope_10_ID_18_Name', 8, NULL, 3872, 0, 'Int16', 'Common', NULL, 0, NULL),
    (46, 'Oscilloscope_10_ID_46_Name', 9, NULL, 3887, 0, 'Int16', 'Common', NULL, 0, NULL),
    (8, 'Oscilloscope_10_ID_8_Name', 10, NULL, 3890, 2, 'Int', 'Common', NULL, 0, NULL),
    (11, 'Oscilloscope_10_ID_11_Name', 11, NULL, 3894, 2, 'Int', 'Common', NULL, 0, NULL);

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
    (5, 'Oscilloscope_10_ID_5_Name', 14, NULL, 3862, 2, 'Int', 'Common', 'h', 0),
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
    (8, 'Oscilloscope_10_ID_8_Name', 28, NULL, 3890, 2, 'Int', 'Common', NULL, 0),
    (11, 'Oscilloscope_10_ID_11_Name', 29, NULL, 3894, 2, 'Int', 'Common', NULL, 0),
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
    (1, 'Control word', 0, NULL, 24640, 'Hex', 0, 1, 1),
    (2, 'Target speed', 1, NULL, 24831, 'Int16', 0, 1, 1),
    (3, 'Status word', 2, NULL, 24641, 'Hex', 0, 0, 1),
    (4, 'Actual speed', 3, NULL, 24684, 'Int16', 0, 0, 1);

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
