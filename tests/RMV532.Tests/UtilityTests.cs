/*
 * Checks the layout MainForm's grid gets for each tree node, the instruction text shown for the
 * current row, and that cells edited in the grid are what WriteDataEncode packs. The
 * assembly-level CollectionBehavior attribute turns off parallel runs for every test class in this
 * assembly. Forms and clsPartsInfo's static block and tables are therefore never used by two tests
 * at once.
 */
using System.Windows.Forms;
using RMV_Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RMV532.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void SystemNodeShowsTwelveRowsWithTwoDropDowns()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                DataGridView Grid = Form.ParamGrid;
                Assert.Equal(12, Grid.Rows.Count);
                Assert.Equal(new[] { "Parameters", "Value", "Intruction" }, new[] { Grid.Columns[0].DataPropertyName, Grid.Columns[1].DataPropertyName, Grid.Columns[2].DataPropertyName });
                Assert.Equal(3, Grid.Columns.Count);
                // Only rows 1 and 10 (Com End Method) are drop-downs; every other system row is
                // typed text.
                for (int Row = 0; Row < 12; Row++)
                    Assert.Equal(Row == 1 || Row == 10, Grid[1, Row] is DataGridViewComboBoxCell);
                Assert.Equal("Com End Method", Grid[0, 10].Value);
                Assert.Equal("Time", Grid[1, 10].Value);
            }
        }

        [Theory]
        [InlineData(1, "COM1")]
        [InlineData(2, "COM2")]
        public void PortNodeShowsFiveRowsWithDropDowns(int Node, string PortName)
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                // Nodes 1 and 2 are COM1 and COM2. Row 0 holds the port name as plain text, and
                // rows 1 to 4 are drop-downs.
                Form.ParamTree.SelectedNode = Form.ParamTree.Nodes[Node];
                DataGridView Grid = Form.ParamGrid;
                Assert.Equal(5, Grid.Rows.Count);
                Assert.Equal(PortName, Grid[1, 0].Value);
                Assert.False(Grid[1, 0] is DataGridViewComboBoxCell);
                for (int Row = 1; Row < 5; Row++)
                    Assert.IsType<DataGridViewComboBoxCell>(Grid[1, Row]);
                // The baud drop-down is bound to these seven rates, in this order.
                Assert.Equal(new[] { "2400", "4800", "9600", "19200", "38400", "57600", "115200" }, ((DataGridViewComboBoxCell)Grid[1, 1]).DataSource);
            }
        }

        [Fact]
        public void SelectedRowShowsItsInstruction()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                // Moving the current cell updates InstructionText for that row, and a cell in
                // column 0 is enough to select it.
                Form.ParamGrid.CurrentCell = Form.ParamGrid[0, 3];
                Assert.Equal("Type remote server's port. 1 ~ 65535", Form.InstructionText.Text);
                Form.ParamTree.SelectedNode = Form.ParamTree.Nodes[2];
                Form.ParamGrid.CurrentCell = Form.ParamGrid[0, 0];
                Assert.Equal("Read only", Form.InstructionText.Text);
                Form.ParamGrid.CurrentCell = Form.ParamGrid[0, 4];
                Assert.Equal("it's only support Modbus gateway function", Form.InstructionText.Text);
            }
        }

        [Fact]
        public void EditedCellIsTheValueThatIsEncoded()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.ParamGrid[1, 9].Value = "30";
                Form.ParamTree.SelectedNode = Form.ParamTree.Nodes[2];
                Form.ParamGrid[1, 4].Value = "Even";
                byte[] Block = new byte[262];
                Form.DataGrid.WriteDataEncode(Block);
                Assert.Equal(new byte[] { 0, 30 }, new[] { Block[0xF0], Block[0xF1] });
                // Parity sits in the top three bits of each port's second byte: Even on COM2 gives
                // 2 at 205, and COM1's default gives 0 at 203.
                Assert.Equal(2, Block[205] >> 5);
                Assert.Equal(0, Block[203] >> 5);
            }
        }
    }
}
