/*
 * Holds a device's editable configuration in three binding lists: one of system settings and one
 * for each serial port. It moves that configuration between a WinForms DataGridView, text files
 * and a raw configuration byte buffer. DataGrid_Init must run first, because it attaches the
 * drop-down choice lists that the grid builder, the decoder and the encoder all index into.
 * ReadDataDecode turns a buffer into display strings in the lists, and WriteDataEncode packs those
 * strings back into a buffer at the fixed Address_ offsets. The file methods save and load the
 * same values as 20 plain text lines in a fixed row order. The Check methods validate edited cells
 * and restore a default when one is out of range.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace RMV_Utility
{
    class CDataGrid
    {
        /// <summary>
        /// In Write, the contents of this stream are copied to the chosen file ahead of the text
        /// lines.
        /// </summary>
        private MemoryStream userInput = new MemoryStream();
        /// <summary>
        /// WriteAS and Write share this one dialog, so properties set by one call stay in effect
        /// for later calls of the other. For example, CreatePrompt and OverwritePrompt set by Write
        /// still apply when WriteAS runs afterwards.
        /// </summary>
        SaveFileDialog mySaveFileDialog = new SaveFileDialog();
        
        private const int SerialPort_Max = 2;
        /// <summary>
        /// These are byte offsets into the configuration buffer, used by both the decode and the
        /// encode methods. 16-bit values are big-endian, with the high byte at the offset. Text
        /// fields run up to 32 bytes from their offset, or 8 for the alias. For example, the
        /// heartbeat fills 0x0F0–0x0F1, the virtual IP 0x0F2–0x0F5 and the alias 0x0F6–0x0FD, which
        /// ends just before the end method at 0x0FE.
        /// </summary>
        private const int Address_NetID = 0x105;            // 261
        private const int Address_DeviceFunction = 0x001;
        private const int Address_RemoteServerIP = 0x002;
        private const int Address_RemoteServerPort = 0x022;
        private const int Address_InternetUserName = 0x024;
        private const int Address_InternetPassword = 0x044;
        private const int Address_InternetAPN = 0x064;
        private const int Address_VirtualIP = 0x0F2;
        private const int Address_ModuleAlias = 0x0f6;
        private const int Address_HeartbeatTime = 0x0F0;
        private const int Address_EndMethod = 0x0FE;
        private const int Address_EndParam = 0x100;
        /// <summary>
        /// This is not used as a direct address: each port's two bytes start at (0x065 + port) * 2.
        /// Port 0 therefore uses 0xCA–0xCB and port 1 uses 0xCC–0xCD.
        /// </summary>
        private const int Address_SerialPort = 0x065;

        /// <summary>
        /// The row order is fixed, and every other method addresses rows by index, from 0 for Net
        /// ID to 11 for Com End Param. Reordering or inserting a row would shift the file layout,
        /// the buffer decode and encode, and the check methods. The Value strings here are the same
        /// defaults that New restores.
        /// </summary>
        BindingList<SystemConfig> SystemGrid = new BindingList<SystemConfig>() 
        {  
            new SystemConfig(){Parameters="Net ID", Value="1", Intruction="Read only"}, 
            new SystemConfig(){Parameters="Function", Value="VxComm", Intruction="The parameter decide device function. VxComm:Virtual Serial Port, Modbus TCP/RTU Converter:Modbus TCP Server to Modbus RTU slave function."}, 
            new SystemConfig(){Parameters="Remote Server", Value="1.2.3.4", Intruction="Type remote server's IP or domain name (max. 32 characters)"},
            new SystemConfig(){Parameters="Remote Server Port", Value="11000", Intruction="Type remote server's port. 1 ~ 65535"}, 
            new SystemConfig(){Parameters="Internet User Name", Value="GUEST", Intruction="This parameter must be provided by your carrier"},
            new SystemConfig(){Parameters="Internet Password", Value="GUEST", Intruction="This parameter must be provided by your carrier"}, 
            new SystemConfig(){Parameters="Internet APN", Value="INTERNET", Intruction="This parameter must be provided by your carrier"},
            new SystemConfig(){Parameters="Virtual IP", Value="127.0.0.22", Intruction="This parameter must be not the same with other GT-541. Range: 127.0.0.2 ~ 127.255.255.254"},
            new SystemConfig(){Parameters="Device Alias", Value="RMV Series", Intruction="Module's alias, max. 7 characters"}, 
            new SystemConfig(){Parameters="Heartbeat Time", Value="10", Intruction="Heartbeat Time keeps this connection that is alive. Unit:sec. 10 ~ 65535."}, 
            new SystemConfig(){Parameters="Com End Method", Value="Time", Intruction="This parameter means the com data end method. Time: Fixed time (Range: 2 ~ 65535 ms), length: Fixed length (Range: 1 ~ 1000), char: Fixed end of the byte (Range: 0 ~ 255)"},
            new SystemConfig(){Parameters="Com End Param.", Value="2", Intruction="This parameter means the parameter of the com data end method. Fixed time (Range: 2 ~ 65535 ms), Fixed length (Range: 1 ~ 1000), Fixed end of the byte (Range: 0 ~ 255)"},
        };

        /// <summary>
        /// Row 0 holds the port name, which is never saved, loaded, decoded or encoded. Rows 1–4
        /// are BaudRate, Data Bit, Stop Bit and Parity. Port2Grid uses the same layout with COM2.
        /// </summary>
        BindingList<SystemConfig> Port1Grid = new BindingList<SystemConfig>() 
        {  
            new SystemConfig(){Parameters="Port Name", Value="COM1", Intruction="Read only"}, 
            new SystemConfig(){Parameters="BaudRate", Value="115200", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Data Bit", Value="8", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Stop Bit", Value="1", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Parity", Value="None", Intruction="it's only support Modbus gateway function"}, 
        };

        BindingList<SystemConfig> Port2Grid = new BindingList<SystemConfig>() 
        {  
            new SystemConfig(){Parameters="Port Name", Value="COM2", Intruction="Read only"}, 
            new SystemConfig(){Parameters="BaudRate", Value="115200", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Data Bit", Value="8", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Stop Bit", Value="1", Intruction="it's only support Modbus gateway function"}, 
            new SystemConfig(){Parameters="Parity", Value="None", Intruction="it's only support Modbus gateway function"}, 
        };

        /// <summary>
        /// Asks for a file and writes the 20 values one per line: all 12 system rows, then rows 1–4
        /// of port 1, then rows 1–4 of port 2. Load reads them back in exactly this order. The
        /// values come from the lists, not from the grid argument. Cancelling the dialog writes
        /// nothing.
        /// </summary>
        public void WriteAS(DataGridView FormDataGrid)
        {
            mySaveFileDialog.Title = "Save As File";
            mySaveFileDialog.InitialDirectory = @"C:\";
            mySaveFileDialog.Filter = "Word File(*.txt) |*.txt|Other File(*.*)|*.*";
            mySaveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);


            if (mySaveFileDialog.ShowDialog() == DialogResult.OK)
            {
                Stream myStream;

                if ((myStream = mySaveFileDialog.OpenFile()) != null)
                {
                    StreamWriter sw = null;
                    sw = new StreamWriter(myStream);
                    // Only IOException is caught, and it is printed to the console. The writer is
                    // closed after the try, and closing it flushes the buffered lines to the file.
                    try
                    {
                        sw.WriteLine(SystemGrid[0].Value);
                        sw.WriteLine(SystemGrid[1].Value);
                        sw.WriteLine(SystemGrid[2].Value);
                        sw.WriteLine(SystemGrid[3].Value);
                        sw.WriteLine(SystemGrid[4].Value);
                        sw.WriteLine(SystemGrid[5].Value);
                        sw.WriteLine(SystemGrid[6].Value);
                        sw.WriteLine(SystemGrid[7].Value);
                        sw.WriteLine(SystemGrid[8].Value);
                        sw.WriteLine(SystemGrid[9].Value);
                        sw.WriteLine(SystemGrid[10].Value);
                        sw.WriteLine(SystemGrid[11].Value);

                        sw.WriteLine(Port1Grid[1].Value);
                        sw.WriteLine(Port1Grid[2].Value);
                        sw.WriteLine(Port1Grid[3].Value);
                        sw.WriteLine(Port1Grid[4].Value);

                        sw.WriteLine(Port2Grid[1].Value);
                        sw.WriteLine(Port2Grid[2].Value);
                        sw.WriteLine(Port2Grid[3].Value);
                        sw.WriteLine(Port2Grid[4].Value);
                    }
                    catch (IOException IOException)
                    {
                        Console.WriteLine(IOException.ToString());
                    }
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Writes the same 20-line layout as WriteAS. The difference is that this dialog prompts
        /// before creating a new file or overwriting an existing one.
        /// </summary>
        public void Write(DataGridView FormDataGrid)
        {

            mySaveFileDialog.CreatePrompt = true;
            mySaveFileDialog.OverwritePrompt = true;
            mySaveFileDialog.Title = "Save File";
            mySaveFileDialog.Filter = "Word File(*.txt) |*.txt|Other File(*.*)|*.*";
            DialogResult myDlgResult = mySaveFileDialog.ShowDialog();

            if (myDlgResult == DialogResult.OK)
            {
                Stream myStream = mySaveFileDialog.OpenFile();
                userInput.Position = 0;
                // The bytes copied from userInput come first in the file, and the StreamWriter
                // then writes its lines after them.
                userInput.WriteTo(myStream);

                StreamWriter sw = null;
                sw = new StreamWriter(myStream);
                try
                {
                    sw.WriteLine(SystemGrid[0].Value);
                    sw.WriteLine(SystemGrid[1].Value);
                    sw.WriteLine(SystemGrid[2].Value);
                    sw.WriteLine(SystemGrid[3].Value);
                    sw.WriteLine(SystemGrid[4].Value);
                    sw.WriteLine(SystemGrid[5].Value);
                    sw.WriteLine(SystemGrid[6].Value);
                    sw.WriteLine(SystemGrid[7].Value);
                    sw.WriteLine(SystemGrid[8].Value);
                    sw.WriteLine(SystemGrid[9].Value);
                    sw.WriteLine(SystemGrid[10].Value);
                    sw.WriteLine(SystemGrid[11].Value);

                    sw.WriteLine(Port1Grid[1].Value);
                    sw.WriteLine(Port1Grid[2].Value);
                    sw.WriteLine(Port1Grid[3].Value);
                    sw.WriteLine(Port1Grid[4].Value);

                    sw.WriteLine(Port2Grid[1].Value);
                    sw.WriteLine(Port2Grid[2].Value);
                    sw.WriteLine(Port2Grid[3].Value);
                    sw.WriteLine(Port2Grid[4].Value);
                    
                }
                catch (IOException IOException)
                {
                    Console.WriteLine(IOException.ToString());
                }
                sw.Close();

                myStream.Close();
            }
        }

        /// <summary>
        /// Reads the 20-line layout written by WriteAS and Write back into the lists, in the same
        /// order. Each line is stored as it is, with no checks. If the file has fewer than 20
        /// lines, the remaining Values become null, because ReadLine returns null at the end of the
        /// stream.
        /// </summary>
        public void Load(DataGridView FormDataGrid)
        {
            OpenFileDialog loadFileDialog = new OpenFileDialog();
            loadFileDialog.InitialDirectory = @"c:\\";
            loadFileDialog.Filter = "Word file(*.txt) |*.txt|Other file(*.*)|*.*";
            loadFileDialog.ShowReadOnly = true;

            if (loadFileDialog.ShowDialog() == DialogResult.OK)
            {
                Stream myStream;
                if ((myStream = loadFileDialog.OpenFile()) != null)
                {

                    StreamReader sr = new StreamReader(myStream);
                    SystemGrid[0].Value = sr.ReadLine();
                    SystemGrid[1].Value = sr.ReadLine();
                    SystemGrid[2].Value = sr.ReadLine();
                    SystemGrid[3].Value = sr.ReadLine();
                    SystemGrid[4].Value = sr.ReadLine();
                    SystemGrid[5].Value = sr.ReadLine();
                    SystemGrid[6].Value = sr.ReadLine();
                    SystemGrid[7].Value = sr.ReadLine();
                    SystemGrid[8].Value = sr.ReadLine();
                    SystemGrid[9].Value = sr.ReadLine();
                    SystemGrid[10].Value = sr.ReadLine();
                    SystemGrid[11].Value = sr.ReadLine();

                    Port1Grid[1].Value = sr.ReadLine();
                    Port1Grid[2].Value = sr.ReadLine();
                    Port1Grid[3].Value = sr.ReadLine();
                    Port1Grid[4].Value = sr.ReadLine();

                    Port2Grid[1].Value = sr.ReadLine();
                    Port2Grid[2].Value = sr.ReadLine();
                    Port2Grid[3].Value = sr.ReadLine();
                    Port2Grid[4].Value = sr.ReadLine();
                    
                }
            }
        }

        /// <summary>
        /// Resets the system rows and the port rows 1–4 to the same defaults as the field
        /// initializers. This happens only after the user confirms a file in the dialog and a
        /// stream opens; cancelling leaves every value untouched. The port name rows are not
        /// touched.
        /// </summary>
        public void New(DataGridView FormDataGrid)
        {
            SaveFileDialog NewFileDialog = new SaveFileDialog();
            NewFileDialog.Title = "儲存檔案";

            NewFileDialog.InitialDirectory = @"c:\\";
            NewFileDialog.Filter = "文字檔(*.txt) |*.txt|其它檔案(*.*)|*.*";
            if (NewFileDialog.ShowDialog() == DialogResult.OK)
            {
                Stream myStream;
                if ((myStream = NewFileDialog.OpenFile()) != null)
                {
                    StreamWriter sw = null;
                    sw = new StreamWriter(myStream);
                    try
                    {
                        SystemGrid[0].Value = "1";
                        SystemGrid[1].Value = "VxComm";
                        SystemGrid[2].Value = "1.2.3.4";
                        SystemGrid[3].Value = "11000";
                        SystemGrid[4].Value = "GUEST";
                        SystemGrid[5].Value = "GUEST";
                        SystemGrid[6].Value = "INTERNET";
                        SystemGrid[7].Value = "127.0.0.22";
                        SystemGrid[8].Value = "RMV Series";
                        SystemGrid[9].Value = "10";
                        SystemGrid[10].Value = "Time";
                        SystemGrid[11].Value = "2";

                        Port1Grid[1].Value = "115200";
                        Port1Grid[2].Value = "8";
                        Port1Grid[3].Value = "1";
                        Port1Grid[4].Value = "None";

                        Port2Grid[1].Value = "115200";
                        Port2Grid[2].Value = "8";
                        Port2Grid[3].Value = "1";
                        Port2Grid[4].Value = "None";
                    }
                    catch (IOException IOException)
                    {
                        Console.WriteLine(IOException.ToString());
                    }
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Must run before the grid update and decode methods. It flags which rows become combo
        /// cells and fills their choice lists, and DataDecode_SYS indexes the ComboxText of rows 1
        /// and 10 directly. The grid argument is not used.
        /// </summary>
        public void DataGrid_Init(DataGridView FormDataGrid)
        {
            ParamInit_SYS();
            ParamInit_Port(Port1Grid);
            ParamInit_Port(Port2Grid);
        }

        /// <summary>
        /// Binds the system list to the grid and then swaps in the combo cells. The binding must
        /// come first, because DataGridUpdate addresses grid cells by the list's row indexes, and
        /// those grid rows exist only once DataSource is set.
        /// </summary>
        public void DataGridUpdate_SYS(DataGridView FormDataGrid)
        {
            try
            {
                // Turning this off stops the grid from showing the extra new-row line, so grid
                // rows match list rows one to one.
                FormDataGrid.AllowUserToAddRows = false;

                FormDataGrid.DataSource = SystemGrid;

                DataGridUpdate(FormDataGrid, SystemGrid);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataGridUpdate_SYS ==> " + ex.Message);
            }
        }

        /// <summary>
        /// PortNum 0 selects Port1Grid and 1 selects Port2Grid. Any other number leaves the grid's
        /// data source as it was.
        /// </summary>
        public void DataGridUpdate_Port(DataGridView FormDataGrid, int PortNum)
        {
            try
            {
                FormDataGrid.AllowUserToAddRows = false;

                if (PortNum == 0)
                {
                    FormDataGrid.DataSource = Port1Grid;

                    DataGridUpdate(FormDataGrid, Port1Grid);
                }
                else if (PortNum == 1)
                {
                    FormDataGrid.DataSource = Port2Grid;

                    DataGridUpdate(FormDataGrid, Port2Grid);
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataGridUpdate_Port ==> " + ex.Message);
            }
        }

        /// <summary>
        /// For each row flagged by IsComboType, replaces the cell in grid column 1 with a combo
        /// cell whose items are that row's ComboxText. Rows with IsComboType 0 keep their default
        /// cell. An exception, such as the grid having fewer rows than the list, stops the loop and
        /// shows a message box.
        /// </summary>
        public void DataGridUpdate(DataGridView FormDataGrid, BindingList<SystemConfig> ParamConfig)
        {
            try
            {
                for (int RowIndex = 0; RowIndex < ParamConfig.Count; RowIndex++)
                {
                    if (ParamConfig[RowIndex].IsComboType != 0)
                    {
                        DataGridViewComboBoxCell cbc = new DataGridViewComboBoxCell();
                        cbc.DataSource = ParamConfig[RowIndex].ComboxText;
                        FormDataGrid[1, RowIndex] = cbc;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataGridUpdate ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Only the Function and Com End Method rows become combos. The order of each choice array
        /// is also the encoding: a value's index is the code stored in the buffer. So for Function,
        /// "VxComm" is 0 and "Modbus TCP/RTU Converter" is 1. For End Method, Time, Length and Char
        /// are 0, 1 and 2.
        /// </summary>
        public void ParamInit_SYS()
        {
            try
            {
                for (int RowIndex = 0; RowIndex < SystemGrid.Count; RowIndex++)
                {
                    if (SystemGrid[RowIndex].Parameters == "Function")
                    {
                        SystemGrid[RowIndex].ComboxText = new string[2] { "VxComm", "Modbus TCP/RTU Converter" };
                        SystemGrid[RowIndex].IsComboType = 1;
                    }
                    else if (SystemGrid[RowIndex].Parameters == "Com End Method")
                    {
                        SystemGrid[RowIndex].ComboxText = new string[3] { "Time", "Length", "Char" };
                        SystemGrid[RowIndex].IsComboType = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ParamInit_SYS ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Every port row except Port Name becomes a combo. As with the system rows, array
        /// positions are the codes that DataDecode_SerialPort and DataEncode_SerialPort use.
        /// Reordering a list therefore changes what is read from and written to the buffer.
        /// </summary>
        private void ParamInit_Port(BindingList<SystemConfig> ParamConfig)
        {
            try
            {
                for (int RowIndex = 0; RowIndex < ParamConfig.Count; RowIndex++)
                {
                    if (ParamConfig[RowIndex].Parameters != "Port Name")
                    {
                        ParamConfig[RowIndex].IsComboType = 1;
                    }

                    if (ParamConfig[RowIndex].Parameters == "BaudRate")
                    {
                        ParamConfig[RowIndex].ComboxText = new string[7] { "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
                    }
                    else if(ParamConfig[RowIndex].Parameters == "Data Bit")
                    {
                        ParamConfig[RowIndex].ComboxText = new string[2] {"7", "8"};
                    }
                    else if (ParamConfig[RowIndex].Parameters == "Stop Bit")
                    {
                        ParamConfig[RowIndex].ComboxText = new string[2] { "1", "2" };
                    }
                    else if (ParamConfig[RowIndex].Parameters == "Parity")
                    {
                        ParamConfig[RowIndex].ComboxText = new string[3] { "None", "Odd", "Even" };
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ParamInit_SYS ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Fills the system list from the buffer, then fills Port1Grid from port 0 and Port2Grid
        /// from port 1. Each step catches its own exceptions, so a failure in one step still lets
        /// the others run.
        /// </summary>
        public void ReadDataDecode(byte[] ParamData)
        {
            try
            {
                DataDecode_SYS(ParamData);

                DataDecode_SerialPort(ParamData, 0, Port1Grid);
                DataDecode_SerialPort(ParamData, 1, Port2Grid);
            }
            catch (Exception ex)
            {
                MessageBox.Show("RecvDataDecode ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Converts buffer bytes into display strings for the 12 system rows. Out-of-range choice
        /// codes fall back to the first choice, and a zero heartbeat shows as 10. All fields share
        /// one try block, so an exception at any field stops the decode and leaves the later rows
        /// with their previous values.
        /// </summary>
        public void DataDecode_SYS(byte[] ParamData)
        {
            try
            {
                int EndIndex;
                int ComboSelectIndex;

                SystemGrid[0].Value = ParamData[Address_NetID].ToString();

                // Only codes 0 and 1 name a function. Any larger code shows as the first choice,
                // VxComm.
                ComboSelectIndex = Convert.ToInt16(ParamData[Address_DeviceFunction]);
                if (ComboSelectIndex >= 2)
                    ComboSelectIndex = 0;
                SystemGrid[1].Value = SystemGrid[1].ComboxText[ComboSelectIndex];

                // A text field ends at the first 0x00 or 0xFF byte, or after 32 bytes if neither
                // appears first. The returned count is used as the string length for GetString.
                EndIndex = SerachEndAddress(Address_RemoteServerIP, ParamData, 32);
                SystemGrid[2].Value = System.Text.ASCIIEncoding.ASCII.GetString(ParamData, Address_RemoteServerIP, EndIndex);

                // Reads a big-endian 16-bit value. For example, bytes 0x2A and 0xF8 give 0x2A *
                // 256 + 0xF8 = 11000.
                SystemGrid[3].Value = (((ParamData[Address_RemoteServerPort] << 8) + ParamData[Address_RemoteServerPort + 1])).ToString();

                EndIndex = SerachEndAddress(Address_InternetUserName, ParamData, 32);
                SystemGrid[4].Value = System.Text.ASCIIEncoding.ASCII.GetString(ParamData, Address_InternetUserName, EndIndex);

                EndIndex = SerachEndAddress(Address_InternetPassword, ParamData, 32);
                SystemGrid[5].Value = System.Text.ASCIIEncoding.ASCII.GetString(ParamData, Address_InternetPassword, EndIndex);

                EndIndex = SerachEndAddress(Address_InternetAPN, ParamData, 32);
                SystemGrid[6].Value = System.Text.ASCIIEncoding.ASCII.GetString(ParamData, Address_InternetAPN, EndIndex);

                // The bytes are swapped in pairs: octet 1 comes from offset +1, octet 2 from +0,
                // octet 3 from +3 and octet 4 from +2. For example, bytes 0, 127, 22, 0 at
                // 0x0F2–0x0F5 show as 127.0.0.22. DataEncode_SYS writes the address back with the
                // same swap.
                SystemGrid[7].Value = ParamData[Address_VirtualIP + 1].ToString() + "." + ParamData[Address_VirtualIP].ToString() + "." +
                                    ParamData[Address_VirtualIP + 3].ToString() + "." + ParamData[Address_VirtualIP + 2].ToString();
               
                EndIndex = SerachEndAddress(Address_ModuleAlias, ParamData, 8);
                SystemGrid[8].Value = System.Text.ASCIIEncoding.ASCII.GetString(ParamData, Address_ModuleAlias, EndIndex);

                // The heartbeat is a 16-bit value, and a stored 0 is shown as the default 10.
                SystemGrid[9].Value = (((ParamData[Address_HeartbeatTime] << 8) + ParamData[Address_HeartbeatTime + 1])).ToString();
                if (SystemGrid[9].Value == "0")
                    SystemGrid[9].Value = "10";

                // The end method is read as 16 bits, but only codes 0–2 are valid. Any other
                // value, including one with a nonzero high byte, shows as Time.
                ComboSelectIndex = ((ParamData[Address_EndMethod] << 8) + ParamData[Address_EndMethod + 1]);
                if (ComboSelectIndex >= 3)
                    ComboSelectIndex = 0;
                SystemGrid[10].Value = SystemGrid[10].ComboxText[ComboSelectIndex];
                SystemGrid[11].Value = (((ParamData[Address_EndParam] << 8) + ParamData[Address_EndParam + 1])).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataDecode_SYS ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Counts the bytes from StartAddress up to, but not including, the first 0x00 or 0xFF,
        /// stopping at MaxChar. For example, "ABC" followed by 0x00 returns 3, and 32 bytes with no
        /// terminator return 32 when MaxChar is 32. If the scan runs past the end of Data, it shows
        /// a message box and returns -1.
        /// </summary>
        public int SerachEndAddress(int StartAddress, byte[] Data, int MaxChar)
        {
            try
            {
                int index = 0;
                for (; index < MaxChar; index++)
                {
                    if (Data[StartAddress + index] == 0 || Data[StartAddress + index] == 0xFF)
                        break;
                }

                return index;
            }
            catch (Exception ex)
            {
                MessageBox.Show("SerachEndAddress ==> " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// The first settings byte is a baud rate code; subtracting 4 gives the BaudRate list
        /// index, so 10 gives index 6, which is 115200. The second byte is packed: bits 0–2 hold
        /// the data bit code plus 2 (2 gives "7", 3 gives "8"), bits 3–4 the stop bit index and
        /// bits 5–6 the parity index. For example, 0x03 decodes to 8 data bits, 1 stop bit and no
        /// parity.
        /// </summary>
        public void DataDecode_SerialPort(byte[] ParamData, int PortNum, BindingList<SystemConfig> PortConfig)
        {
            int SelectedIndex = 0;
            int Address = (Address_SerialPort + PortNum) * 2;

            try
            {
                SystemConfig Param = PortConfig[1];
                SelectedIndex = ParamData[Address] - 4;                             //Baudrate
                // Param is reassigned to each row in turn, and CheckIndexRange writes the chosen
                // text into that row's Value.
                CheckIndexRange(ref Param, SelectedIndex);
                Param = PortConfig[2];
                SelectedIndex = (ParamData[Address + 1] & 0x07) - 2;                //data bit
                CheckIndexRange(ref Param, SelectedIndex);
                Param = PortConfig[3];
                SelectedIndex = (ParamData[Address + 1] >> 3) & 0x03;               //stop bit
                CheckIndexRange(ref Param, SelectedIndex);
                Param = PortConfig[4];
                SelectedIndex = (ParamData[Address + 1] >> 5) & 0x03;               //parity
                CheckIndexRange(ref Param, SelectedIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataDecode_SerialPort ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the row's Value to ComboxText[SelectedIndex], or to the first entry when the index
        /// is negative or past the end. For example, a baud code of 2 gives index -2, so the row
        /// shows 2400. A row with no choice list throws inside, which only shows a message box.
        /// </summary>
        public void CheckIndexRange(ref SystemConfig Param, int SelectedIndex)
        {
            try
            {
                if ((SelectedIndex < 0) || (SelectedIndex >= Param.ComboxText.Length))
                    Param.Value = Param.ComboxText[0];
                else
                    Param.Value = Param.ComboxText[SelectedIndex];
                
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckIndexRange ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Packs the lists into the caller's buffer at the same offsets that ReadDataDecode reads
        /// from. Each step catches its own exceptions, so the port bytes are still written when the
        /// system fields fail.
        /// </summary>
        public void WriteDataEncode(byte[] WriteBuffer)
        {
            try
            {
                DataEncode_SYS(WriteBuffer);

                DataEncode_SerialPort(WriteBuffer, 0, Port1Grid);
                DataEncode_SerialPort(WriteBuffer, 1, Port2Grid);
            }
            catch (Exception ex)
            {
                MessageBox.Show("WriteDataEncode ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Writes each system row into WriteBuffer in the layout DataDecode_SYS reads. Net ID must
        /// parse as 0–255, and the port, heartbeat and end parameter must parse as integers. An
        /// exception at any field stops encoding there, shows a message box and leaves the later
        /// fields in the buffer unchanged. Text fields get only their own bytes with no terminator,
        /// so bytes after a shorter string keep whatever the buffer already held.
        /// </summary>
        public void DataEncode_SYS(byte[] WriteBuffer)
        {
            try
            {
                WriteBuffer[Address_NetID] = byte.Parse(SystemGrid[0].Value);
                // SerachIndex returns the choice's position. A value that is not in the list is
                // encoded as the list length, which is 2 here.
                WriteBuffer[Address_DeviceFunction] = SerachIndex(SystemGrid[1].ComboxText, SystemGrid[1].Value);
                System.Text.Encoding.ASCII.GetBytes(SystemGrid[2].Value, 0, SystemGrid[2].Value.Length, WriteBuffer, Address_RemoteServerIP);
                // Only the low 16 bits are kept. For example, 11000 is written as 0x2A at the
                // offset and 0xF8 in the next byte.
                WriteBuffer[Address_RemoteServerPort] = (byte)((Convert.ToInt32(SystemGrid[3].Value) >> 8) & 0xFF);
                WriteBuffer[Address_RemoteServerPort + 1] = (byte)(Convert.ToInt32(SystemGrid[3].Value) & 0xFF);
               
                System.Text.Encoding.ASCII.GetBytes(SystemGrid[4].Value, 0, SystemGrid[4].Value.Length, WriteBuffer, Address_InternetUserName);
                System.Text.Encoding.ASCII.GetBytes(SystemGrid[5].Value, 0, SystemGrid[5].Value.Length, WriteBuffer, Address_InternetPassword);
                System.Text.Encoding.ASCII.GetBytes(SystemGrid[6].Value, 0, SystemGrid[6].Value.Length, WriteBuffer, Address_InternetAPN);
                
                string[] IP = SystemGrid[7].Value.Split(new Char[] { '.' });
                WriteBuffer[Address_VirtualIP + 1] = Convert.ToByte(IP[0]);
                WriteBuffer[Address_VirtualIP + 0] = Convert.ToByte(IP[1]);
                WriteBuffer[Address_VirtualIP + 3] = Convert.ToByte(IP[2]);
                WriteBuffer[Address_VirtualIP + 2] = Convert.ToByte(IP[3]);

                System.Text.Encoding.ASCII.GetBytes(SystemGrid[8].Value, 0, SystemGrid[8].Value.Length, WriteBuffer, Address_ModuleAlias);

                WriteBuffer[Address_HeartbeatTime] = (byte)((Convert.ToInt32(SystemGrid[9].Value) >> 8) & 0xFF);
                WriteBuffer[Address_HeartbeatTime + 1] = (byte)(Convert.ToInt32(SystemGrid[9].Value) & 0xFF);
                // Only the low byte of the 16-bit end method field is written. The high byte at
                // Address_EndMethod keeps whatever value the buffer already had.
                WriteBuffer[Address_EndMethod + 1] = SerachIndex(SystemGrid[10].ComboxText, SystemGrid[10].Value);
                WriteBuffer[Address_EndParam] = (byte)((Convert.ToInt32(SystemGrid[11].Value) >> 8) & 0xFF);
                WriteBuffer[Address_EndParam + 1] = (byte)(Convert.ToInt32(SystemGrid[11].Value) & 0xFF);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataEncode_SYS ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses DataDecode_SerialPort. The baud byte is the list index plus 4, and the settings
        /// byte is (Parity &lt;&lt; 5) | (StopBit &lt;&lt; 3) | (Data Bit index + 2). For example,
        /// 8 data bits, 2 stop bits and even parity give 3 | 0x08 | 0x40 = 0x4B.
        /// </summary>
        public void DataEncode_SerialPort(byte[] WriteBuffer, int PortNum, BindingList<SystemConfig> PortConfig)
        {
            try
            {
                byte DataBit, StopBit, Parity;
                int Address = (Address_SerialPort + PortNum) * 2;

                WriteBuffer[Address] = (byte)(SerachIndex(PortConfig[1].ComboxText, PortConfig[1].Value) + 4);
                DataBit = (byte)(SerachIndex(PortConfig[2].ComboxText, PortConfig[2].Value) + 2);
                StopBit = SerachIndex(PortConfig[3].ComboxText, PortConfig[3].Value);
                Parity = SerachIndex(PortConfig[4].ComboxText, PortConfig[4].Value);
                WriteBuffer[Address + 1] = (byte)((Parity << 5) | (StopBit << 3) | DataBit);
            }
            catch (Exception ex)
            {
                MessageBox.Show("DataEncode_SerialPort ==> " + ex.Message);
            }
        }

        /// <summary>
        /// Does a linear search for an exact, case-sensitive string match. It returns the first
        /// matching position, or ConfigParam.Length when nothing matches. A null array throws, and
        /// the method then returns 0 after a message box.
        /// </summary>
        public byte SerachIndex(string[] ConfigParam, string NowConfig)
        {
            try
            {
                byte index = 0;
                for (; index < ConfigParam.Length; index++)
                {
                    if (ConfigParam[index] == NowConfig)
                        break;
                }

                return index;
            }
            catch (Exception ex)
            {
                MessageBox.Show("SerachIndex ==> " + ex.Message);
                return 0;
            }
        }

        public int CheckIP()
        {
            try
            {
                if (!CheckIPFormat(1, SystemGrid[2].Value))
                {
                    SystemGrid[2].Value = "1.2.3.4";
                    return -1;
                }

                if (!CheckIPFormat(2, SystemGrid[7].Value))
                {
                    SystemGrid[7].Value = "127.0.0.11";
                    return -2;
                }

                return 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckRemoteServerIP ==> " + ex.Message);
                return -9;
            }
        }

        /// <summary>
        /// Mode 1 builds a pattern of four digit255 groups anchored to the whole string. Any other
        /// mode builds the virtual IP pattern, which uses the digit127 group for the first octet
        /// and the digit254 group for the last. A null NowIP makes Regex.IsMatch throw, so the
        /// method returns false after a message box.
        /// </summary>
        private bool CheckIPFormat(int PatternMode, string NowIP)
        {
            string digit255 = @"(25[0-5]|2[0-4]\d|1\d\d|[0-9]\d{0,1}?)";
            string patten;

            if(PatternMode == 1)
                patten = "^(" + digit255 + "\\." + "?" + digit255 + "\\." + "?" + digit255 + "\\." + "?" + digit255 + ")$";
            else
            {
                string digit127 = @"(12[0-7]|1[0-1]\d|\d{0,1}?)";
                string digit254 = @"(25[0-5]|2[0-4]\d|1\d\d|[0-9]\d|[3-9]?)";
                // The int 0 is concatenated as the character "0", so the second octet must be
                // exactly 0.
                patten = "^(" + digit127 + "\\." + "?" + 0 + "\\." + "?" + digit255 + "\\." + "?" + digit254 + ")$";
            }

            try
            {
                if (!Regex.IsMatch(NowIP, patten))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckIPFormat ==> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the port text parses to 1–65535. Otherwise it resets the port to 11000
        /// and returns false. This includes text that does not parse, because CheckPort then
        /// returns false.
        /// </summary>
        public bool CheckServerPort()
        {
            try
            {
                if (CheckPort(SystemGrid[3].Value))
                    return true;
                
                SystemGrid[3].Value = "11000";
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckServerPort ==> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns null into 0, which fails the range check. Non-numeric or
        /// overflowing text throws instead, and the method returns false after a message box.
        /// </summary>
        private bool CheckPort(string NowPort)
        {
            try
            {
                Int32 PortNum = Convert.ToInt32(NowPort);

                if ((PortNum > 65535)||(PortNum < 1))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckPort ==> " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The allowed range depends on the end method in row 10: Time allows 2–65535, Length
        /// 1–1000 and Char 0–255. An out-of-range value is reset and a method-specific code is
        /// returned: -1, -2 or -3. A return of 1 means valid, and any other method text is accepted
        /// without a check. Non-numeric text returns -9 after a message box and is not reset.
        /// </summary>
        public int CheckEndParam()
        {
            Int32 ParamData;
            int ReturnData;

            try
            {
                ParamData = Convert.ToInt32(SystemGrid[11].Value);

                switch (SystemGrid[10].Value)
                {
                    case "Time":
                        // The <= 1 and >= 0x10000 tests keep Time within 2–65535, the 16-bit range
                        // that the encoder stores.
                        if ((ParamData <= 1) || (ParamData >= 0x10000))
                        {
                            SystemGrid[11].Value = "2";
                            ReturnData = -1;
                        }
                        else
                        {
                            ReturnData = 1;
                        }
                        break;


                    case "Length":
                        if ((ParamData < 1) || (ParamData > 1000))
                        {
                            SystemGrid[11].Value = "2";
                            ReturnData = -2;
                        }
                        else
                        {
                            ReturnData = 1;
                        }
                        break;

                    case "Char":
                        if ((ParamData < 0) || (ParamData > 255))
                        {
                            SystemGrid[11].Value = "49";            // This param mean "1"
                            ReturnData = -3;
                        }
                        else
                        {
                            ReturnData = 1;
                        }
                        break;

                    default:
                        ReturnData = 1;
                        break;
                }
                return ReturnData;
            }
            catch (Exception ex)
            {
                MessageBox.Show("CheckEndParam ==> " + ex.Message);
                return -9;
            }
        }

        /// <summary>
        /// NodeSelected 1 reads from the system list, and any other value reads from Port1Grid.
        /// Port1Grid's instruction texts are identical to Port2Grid's, so one list serves both
        /// ports. A RowIndex outside the list shows a message box and leaves the text box
        /// unchanged.
        /// </summary>
        public void ShowIntruction(int NodeSelected, int RowIndex, TextBox MsgText)
        {
            try
            {
                if (NodeSelected == 1)
                    MsgText.Text = SystemGrid[RowIndex].Intruction;
                else
                    MsgText.Text = Port1Grid[RowIndex].Intruction;
            }
            catch (Exception ex)
            {
                MessageBox.Show("ShowIntruction ==> " + ex.Message);
            }
        }

    }
}
