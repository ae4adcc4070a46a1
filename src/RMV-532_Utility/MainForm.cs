/*
 * Builds the window in code: a System, COM1 and COM2 tree on the left, the parameter grid, an
 * instruction box below, and a menu with file and device commands plus host and port boxes.
 * CDataGrid holds the parameters, and the form only routes events to it. Selecting a node refills
 * the grid, entering a cell shows that row's instruction, and the File menu calls CDataGrid's file
 * methods. A device read decodes the block CDeviceLink returns, while a write runs CDataGrid's
 * checks first and only encodes and sends when they all pass. Errors on either path are shown in a
 * message box.
 */
using System;
using System.Windows.Forms;

namespace RMV_Utility
{
    class MainForm : Form
    {
        internal CDataGrid DataGrid = new CDataGrid();
        internal TreeView ParamTree = new TreeView();
        internal DataGridView ParamGrid = new DataGridView();
        internal TextBox InstructionText = new TextBox();
        internal ToolStripTextBox HostText = new ToolStripTextBox() { Text = "127.0.0.1", AutoSize = false, Width = 120 };
        internal ToolStripTextBox PortText = new ToolStripTextBox() { Text = "502", AutoSize = false, Width = 60 };
        private CDeviceLink DeviceLink = new CDeviceLink();

        public MainForm()
        {
            Text = "RMV-532 Utility";
            Width = 800;
            Height = 520;

            ParamGrid.Dock = DockStyle.Fill;
            ParamGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            // The node index is shifted by one, so System passes 1, COM1 2 and COM2 3.
            ParamGrid.CellEnter += (s, e) => DataGrid.ShowIntruction(ParamTree.SelectedNode.Index + 1, e.RowIndex, InstructionText);

            ParamTree.Dock = DockStyle.Left;
            // Keeps the chosen node highlighted while the grid has focus.
            ParamTree.HideSelection = false;
            ParamTree.Nodes.Add("System");
            ParamTree.Nodes.Add("COM1");
            ParamTree.Nodes.Add("COM2");
            ParamTree.AfterSelect += (s, e) => ShowNode();

            InstructionText.Dock = DockStyle.Bottom;
            InstructionText.Multiline = true;
            InstructionText.ReadOnly = true;
            InstructionText.Height = 80;

            MenuStrip Menu = new MenuStrip();
            ToolStripMenuItem FileMenu = new ToolStripMenuItem("File");
            FileMenu.DropDownItems.Add("New", null, (s, e) => DataGrid.New(ParamGrid));
            FileMenu.DropDownItems.Add("Load", null, (s, e) => DataGrid.Load(ParamGrid));
            FileMenu.DropDownItems.Add("Save", null, (s, e) => DataGrid.Write(ParamGrid));
            FileMenu.DropDownItems.Add("Save As", null, (s, e) => DataGrid.WriteAS(ParamGrid));
            ToolStripMenuItem DeviceMenu = new ToolStripMenuItem("Device");
            DeviceMenu.DropDownItems.Add("Read", null, (s, e) => ReadDevice());
            DeviceMenu.DropDownItems.Add("Write", null, (s, e) => WriteDevice());
            Menu.Items.AddRange(new ToolStripItem[] { FileMenu, DeviceMenu, new ToolStripLabel("Host"), HostText, new ToolStripLabel("Port"), PortText });

            // Docking is laid out from the last added control back, so the menu takes the top, the
            // instruction box the bottom and the tree the left, and the grid, added first, fills
            // what is left.
            Controls.Add(ParamGrid);
            Controls.Add(ParamTree);
            Controls.Add(InstructionText);
            Controls.Add(Menu);
            MainMenuStrip = Menu;

            // The grid is initialised before a node is selected, because selecting raises
            // AfterSelect, which fills the grid through ShowNode.
            DataGrid.DataGrid_Init(ParamGrid);
            ParamTree.SelectedNode = ParamTree.Nodes[0];
        }

        private void ShowNode()
        {
            // Node 0 is System, and nodes 1 and 2 map to ports 0 and 1.
            if (ParamTree.SelectedNode.Index == 0)
                DataGrid.DataGridUpdate_SYS(ParamGrid);
            else
                DataGrid.DataGridUpdate_Port(ParamGrid, ParamTree.SelectedNode.Index - 1);
        }

        private void ReadDevice()
        {
            try
            {
                // A port box that is not a number makes Convert.ToInt32 throw, and the handler
                // below reports it.
                DataGrid.ReadDataDecode(DeviceLink.ReadBlock(HostText.Text, Convert.ToInt32(PortText.Text)));
            }
            catch (Exception ex)
            {
                MessageBox.Show("ReadDevice ==> " + ex.Message);
            }
        }

        private void WriteDevice()
        {
            try
            {
                string Failed = null;
                // CheckIP's -1 names Remote Server and any other value but 1 names Virtual IP, and
                // only the first failing check is reported.
                int IPResult = DataGrid.CheckIP();
                if (IPResult != 1)
                    Failed = (IPResult == -1) ? "Remote Server" : "Virtual IP";
                else if (!DataGrid.CheckServerPort())
                    Failed = "Remote Server Port";
                else if (DataGrid.CheckEndParam() != 1)
                    Failed = "Com End Param.";

                if (Failed != null)
                {
                    // Switches the tree back to System and returns before anything is encoded or
                    // sent.
                    ParamTree.SelectedNode = ParamTree.Nodes[0];
                    MessageBox.Show(Failed + " is not valid and is reset. Nothing is written.");
                    return;
                }

                // The block starts zeroed at the device block's size, and WriteDataEncode fills
                // it.
                byte[] Block = new byte[CDeviceLink.Block_Size];
                DataGrid.WriteDataEncode(Block);
                DeviceLink.WriteBlock(HostText.Text, Convert.ToInt32(PortText.Text), Block);
            }
            catch (Exception ex)
            {
                MessageBox.Show("WriteDevice ==> " + ex.Message);
            }
        }
    }
}
