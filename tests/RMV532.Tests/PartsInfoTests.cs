/*
 * Exercises clsPartsInfo, whose cells are addressed by tree name, group, column and row, and which
 * decodes and encodes the static 262-byte clsPartsInfo.bSystem. The block, and the tables that the
 * static Full_PhoneBook and Full_AlarmMessage fill, are reached through the class rather than an
 * instance. These tests therefore rely on the assembly-wide switch-off of parallel runs. They pin
 * each table's rows, the block's byte layout, the defaults, and how groups move.
 */
using System;
using System.Linq;
using System.Text;
using SMS_Utility;
using Xunit;

namespace RMV532.Tests
{
    public class PartsInfoTests
    {
        private readonly clsPartsInfo PartsInfo = new clsPartsInfo();
        private const string SYS = "System", PBOOK = "Phone Book", ALARM = "Alarm Message";

        [Fact]
        public void CellsAreReadAndSetByTreeName()
        {
            // Column 1 holds a row's value and column 0 its name. RS232 group 1 names itself COM2
            // in row 0.
            PartsInfo.SetGridData(SYS, 0, 1, 3, "502");
            PartsInfo.SetGridData("RS232", 1, 1, 4, "19200");
            PartsInfo.SetGridData(PBOOK, 9, 1, 10, "0911");
            PartsInfo.SetGridData(ALARM, 7, 1, 15, "on");
            Assert.Equal("502", PartsInfo.GetGridData(SYS, 0, 1, 3));
            Assert.Equal("Remote Server Port", PartsInfo.GetGridData(SYS, 0, 0, 3));
            Assert.Equal("19200", PartsInfo.GetGridData("RS232", 1, 1, 4));
            Assert.Equal("COM2", PartsInfo.GetGridData("RS232", 1, 1, 0));
            Assert.Equal("0911", PartsInfo.GetGridData(PBOOK, 9, 1, 10));
            Assert.Equal("on", PartsInfo.GetGridData(ALARM, 7, 1, 15));
            // An unknown tree name, phone book group 10 or alarm group 8 gives an empty string,
            // not an exception.
            Assert.Equal("", PartsInfo.GetGridData("Other", 0, 1, 3));
            Assert.Equal("", PartsInfo.GetGridData(PBOOK, 10, 1, 0));
            Assert.Equal("", PartsInfo.GetGridData(ALARM, 8, 1, 0));
        }

        [Fact]
        public void DeviceBlockDecodesAndEncodesBack()
        {
            byte[] Block = new byte[262];
            Encoding.ASCII.GetBytes("203.0.113.9", 0, 11, Block, 2);
            Block[34] = 0x2A; Block[35] = 0xF8;
            Encoding.ASCII.GetBytes("APN", 0, 3, Block, 100);
            // Byte 132 lies past the APN text and no table value keeps it, so encoding writes 0
            // there.
            Block[132] = 0xFF;
            Block[202] = 10; Block[203] = 0x03;
            // 0x4B differs from the other tests' 0x43 only in bit 3, and reads as 2 stop bits. Its
            // top three bits, 2, still read as even.
            Block[204] = 6; Block[205] = 0x4B;
            Block[243] = 127; Block[244] = 22;
            Block[257] = 2; Block[261] = 7;
            Array.Copy(Block, clsPartsInfo.bSystem, 262);
            PartsInfo.MAddr_To_PartsInfo();
            // Zero heartbeat bytes at 240-241 still give 10 in row 9, and encoding then writes
            // that 10 back to 241.
            Assert.Equal(new[] { "VxComm Mode", "7", "203.0.113.9", "11000", "", "", "APN", "127.0.0.22", "", "10", "0", "2" },
                new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }.Select(Row => PartsInfo.GetGridData(SYS, 0, 1, Row)));
            // Port rows here run name, data bits, stop bits, parity, baud, unlike the form, which
            // puts baud second.
            Assert.Equal(new[] { "COM1", "8", "1", "none", "115200" }, new[] { 0, 1, 2, 3, 4 }.Select(Row => PartsInfo.GetGridData("RS232", 0, 1, Row)));
            Assert.Equal(new[] { "COM2", "8", "2", "even", "9600" }, new[] { 0, 1, 2, 3, 4 }.Select(Row => PartsInfo.GetGridData("RS232", 1, 1, Row)));

            // This byte is changed after decoding, so the round trip shows that encoding
            // overwrites it with 0.
            clsPartsInfo.bSystem[150] = 0x55;
            PartsInfo.PartsInfo_To_MAddr();
            Block[132] = 0; Block[241] = 10;
            Assert.Equal(Block, clsPartsInfo.bSystem);
        }

        [Fact]
        public void DefaultDataSetsEveryTable()
        {
            // The phone book is filled and an alarm cell edited first, so DefaultData is seen to
            // clear the phone book and reset the alarm cells.
            clsPartsInfo.Full_PhoneBook();
            PartsInfo.SetGridData(ALARM, 3, 1, 9, "True");
            PartsInfo.DefaultData();
            Assert.Equal(new[] { "Modbus RTU", "1", "Enable", "Disable", "Disable" }, new[] { 0, 1, 2, 3, 4 }.Select(Row => PartsInfo.GetGridData(SYS, 0, 1, Row)));
            Assert.Equal(new[] { "8", "1", "none", "9600" }, new[] { 1, 2, 3, 4 }.Select(Row => PartsInfo.GetGridData("RS232", 1, 1, Row)));
            Assert.Equal("", PartsInfo.GetGridData(PBOOK, 9, 1, 10));
            Assert.Equal("False", PartsInfo.GetGridData(ALARM, 3, 1, 9));
            Assert.Equal("0", PartsInfo.GetGridData(ALARM, 3, 8, 5));
        }

        [Fact]
        public void PhoneBookGroupsMoveAndClear()
        {
            clsPartsInfo.Full_PhoneBook();
            Assert.Equal("電話群組2", PartsInfo.GetGridData(PBOOK, 2, 1, 0));
            PartsInfo.SetGridData(PBOOK, 2, 1, 10, "0922");
            // The first argument is the target: group 2's name and number land in group 0.
            PartsInfo.MovePhoneBookData(0, 2);
            Assert.Equal("電話群組2", PartsInfo.GetGridData(PBOOK, 0, 1, 0));
            Assert.Equal("0922", PartsInfo.GetGridData(PBOOK, 0, 1, 10));

            PartsInfo.ClearPhoneBookData(0);
            for (int Row = 0; Row < clsPartsInfo.iPhoneBookLen; Row++)
                Assert.Equal("", PartsInfo.GetGridData(PBOOK, 0, 1, Row));
            Assert.Equal("0900000000", PartsInfo.GetGridData(PBOOK, 1, 1, 10));
        }

        [Fact]
        public void AlarmGroupsAddDeleteAndFlagAllGroups()
        {
            PartsInfo.DefaultData();
            clsPartsInfo.Full_AlarmMessage();
            Assert.StartsWith("Channel003 off;", PartsInfo.GetGridData(ALARM, 3, 1, 2));

            PartsInfo.SetGridData(ALARM, 0, 1, 5, "True");
            foreach (string Name in new[] { "A", "B", "C" })
                PartsInfo.Add_GroupInAlarmMsg(Name, Name[0] - 'A');
            Assert.Equal("1", PartsInfo.GetGridData(ALARM, 0, 8, 5));
            Assert.Equal(new[] { "B", "1", "True" }, new[] { 0, 8, 1 }.Select(Column => PartsInfo.GetGridData(ALARM, 0, Column, 7)));
            Assert.Equal("False", PartsInfo.GetGridData(ALARM, 1, 1, 7));

            // Row 5 of channel 0 stays True while row 7 holds True, and turns False once row 7
            // does. Channel 1, with False in row 7, stays False.
            PartsInfo.IfEnbAllGroupInAlarmMsg();
            Assert.Equal(new[] { "True", "False" }, new[] { 0, 1 }.Select(Channel => PartsInfo.GetGridData(ALARM, Channel, 1, 5)));
            PartsInfo.SetGridData(ALARM, 0, 1, 7, "False");
            PartsInfo.IfEnbAllGroupInAlarmMsg();
            Assert.Equal("False", PartsInfo.GetGridData(ALARM, 0, 1, 5));

            // Deleting with (0, 2) leaves B and C in rows 6 and 7 of channel 1, each with 1 in
            // column 8, and 0 in row 8.
            PartsInfo.Del_GroupInAlarmMsg(0, 2);
            Assert.Equal(new[] { "B", "C" }, new[] { 6, 7 }.Select(Row => PartsInfo.GetGridData(ALARM, 1, 0, Row)));
            Assert.Equal(new[] { "1", "1", "0" }, new[] { 6, 7, 8 }.Select(Row => PartsInfo.GetGridData(ALARM, 1, 8, Row)));

            PartsInfo.Del_GroupInAlarmMsg(0, 0);
            Assert.Equal(new[] { "0", "0" }, new[] { 5, 6 }.Select(Row => PartsInfo.GetGridData(ALARM, 1, 8, Row)));
        }
    }
}
