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

        public MainForm()
        {
            Text = "RMV-532 Utility";
            Width = 800;
            Height = 520;

            ParamGrid.Dock = DockStyle.Fill;
            ParamGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            ParamGrid.CellEnter += (s, e) => DataGrid.ShowIntruction(ParamTree.SelectedNode.Index + 1, e.RowIndex, InstructionText);

            ParamTree.Dock = DockStyle.Left;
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
            Menu.Items.Add(FileMenu);

            Controls.Add(ParamGrid);
            Controls.Add(ParamTree);
            Controls.Add(InstructionText);
            Controls.Add(Menu);
            MainMenuStrip = Menu;

            DataGrid.DataGrid_Init(ParamGrid);
            ParamTree.SelectedNode = ParamTree.Nodes[0];
        }

        private void ShowNode()
        {
            if (ParamTree.SelectedNode.Index == 0)
                DataGrid.DataGridUpdate_SYS(ParamGrid);
            else
                DataGrid.DataGridUpdate_Port(ParamGrid, ParamTree.SelectedNode.Index - 1);
        }
    }
}
