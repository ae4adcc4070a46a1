/*
 * Runs MainForm and CDeviceLink against a Modbus TCP device object on loopback, whose 262-byte
 * block the tests seed or inspect directly. Reads go through ReadBlock and ReadDataDecode into the
 * grid. Writes go from the grid through the Check methods and WriteDataEncode to WriteBlock. xUnit
 * builds a new instance per test, so each test gets its own device, block and listening thread.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DeviceStub;
using RMV_Utility;
using Xunit;

namespace RMV532.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and Device.Port reports the one it bound.
        /// </summary>
        private readonly StandInDevice Device = new StandInDevice(0);
        private readonly CDeviceLink DeviceLink = new CDeviceLink();

        public DeviceTests()
        {
            // Run never returns, so it runs on a background thread, which does not hold the test
            // process open.
            new Thread(Device.Run) { IsBackground = true }.Start();
        }

        private static string[] Values(MainForm Form)
        {
            return Enumerable.Range(0, Form.ParamGrid.Rows.Count).Select(Row => (string)Form.ParamGrid[1, Row].Value).ToArray();
        }

        [Fact]
        public void ReadShowsTheDeviceBlock()
        {
            // 0xF1 is the heartbeat's low byte and 0xFF the end method, where 2 shows as Char.
            // Bytes 204-205 are the COM2 pair, and 0x105 is the Net ID shown in row 0.
            Encoding.ASCII.GetBytes("203.0.113.9", 0, 11, Device.Block, 2);
            Device.Block[0xF1] = 30;
            Device.Block[0xFF] = 2;
            Device.Block[204] = 6;
            Device.Block[205] = 0x43;
            Device.Block[0x105] = 9;
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.DataGrid.ReadDataDecode(DeviceLink.ReadBlock("127.0.0.1", Device.Port));
                Assert.Equal(new[] { "9", "VxComm", "203.0.113.9", "0" }, Values(Form).Take(4));
                Assert.Equal(new[] { "30", "Char", "0" }, Values(Form).Skip(9));
                // Node 2 reloads the grid with COM2's rows, where 6 and 0x43 read as 9600, 8 data
                // bits, 1 stop bit and even parity.
                Form.ParamTree.SelectedNode = Form.ParamTree.Nodes[2];
                Assert.Equal(new[] { "COM2", "9600", "8", "1", "Even" }, Values(Form));
            }
        }

        [Fact]
        public void WriteStoresTheBlockAsLaidOut()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.ParamGrid[1, 2].Value = "203.0.113.9";
                Form.ParamGrid[1, 9].Value = "30";
                Form.ParamTree.SelectedNode = Form.ParamTree.Nodes[2];
                Form.ParamGrid[1, 1].Value = "9600";
                Form.ParamGrid[1, 4].Value = "Even";
                Assert.True(Form.DataGrid.CheckIP() == 1 && Form.DataGrid.CheckServerPort() && Form.DataGrid.CheckEndParam() == 1);
                byte[] Block = new byte[CDeviceLink.Block_Size];
                Form.DataGrid.WriteDataEncode(Block);
                DeviceLink.WriteBlock("127.0.0.1", Device.Port, Block);
            }
            Assert.Equal("203.0.113.9", Encoding.ASCII.GetString(Device.Block, 2, 12).TrimEnd('\0'));
            // The default port 11000 is 0x2AF8, stored high byte first.
            Assert.Equal(new byte[] { 0x2A, 0xF8 }, Device.Block.Skip(0x22).Take(2));
            // Heartbeat 30 fills 0xF0-0xF1 high byte first.
            Assert.Equal(new byte[] { 0, 30, 0, 127, 22, 0 }, Device.Block.Skip(0xF0).Take(6));
            Assert.Equal(new byte[] { 10, 0x03, 6, 0x43 }, Device.Block.Skip(202).Take(4));
            // The default end method Time encodes as 0 at 0xFF.
            Assert.Equal(new byte[] { 0, 2, 1 }, new[] { Device.Block[0xFF], Device.Block[0x101], Device.Block[0x105] });
        }

        [Fact]
        public void ChecksResetWhatTheyReject()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.ParamGrid[1, 2].Value = "300.1.1.1";
                Assert.Equal(-1, Form.DataGrid.CheckIP());
                Assert.Equal("1.2.3.4", Form.ParamGrid[1, 2].Value);
                Form.ParamGrid[1, 7].Value = "300.0.0.1";
                Assert.Equal(-2, Form.DataGrid.CheckIP());
                Assert.Equal("127.0.0.11", Form.ParamGrid[1, 7].Value);
                Form.ParamGrid[1, 3].Value = "70000";
                Assert.False(Form.DataGrid.CheckServerPort());
                Assert.Equal("11000", Form.ParamGrid[1, 3].Value);

                // Each case is the method, an out-of-range parameter, the expected code and the
                // value the cell is reset to.
                foreach (string[] Case in new[] { new[] { "Time", "1", "-1", "2" }, new[] { "Length", "1001", "-2", "2" }, new[] { "Char", "256", "-3", "49" } })
                {
                    Form.ParamGrid[1, 10].Value = Case[0];
                    Form.ParamGrid[1, 11].Value = Case[1];
                    Assert.Equal(int.Parse(Case[2]), Form.DataGrid.CheckEndParam());
                    Assert.Equal(Case[3], Form.ParamGrid[1, 11].Value);
                }
            }
        }

        [Fact]
        public void RefusedConnectionChangesNoValue()
        {
            // Binding port 0 and stopping at once leaves a port with no listener, so a connection
            // there is refused.
            TcpListener Closed = new TcpListener(IPAddress.Loopback, 0);
            Closed.Start();
            int Port = ((IPEndPoint)Closed.LocalEndpoint).Port;
            Closed.Stop();
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                string[] Before = Values(Form);
                // ReadBlock throws before ReadDataDecode runs, so the grid must keep its earlier
                // values.
                Assert.ThrowsAny<SocketException>(() => Form.DataGrid.ReadDataDecode(DeviceLink.ReadBlock("127.0.0.1", Port)));
                Assert.ThrowsAny<SocketException>(() => DeviceLink.WriteBlock("127.0.0.1", Port, new byte[CDeviceLink.Block_Size]));
                Assert.Equal(Before, Values(Form));
            }
        }
    }
}
