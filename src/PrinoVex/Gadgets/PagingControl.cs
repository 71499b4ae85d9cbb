using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PrinoVex.Gadgets
{
    /// <summary>
    /// Shows a table a page at a time in a grid, with First / Previous / Next / Last buttons.
    /// </summary>
    public class PagingControl : UserControl
    {
        /// <summary>
        /// Columns the grid keeps but does not show.
        /// </summary>
        private static readonly string[] HiddenColumns = { "Image", "FileSeq", "FileIndex", "PartitionOffset", "PartitionName", "TypeofPartition" };

        private readonly int m_pageSize;
        private DataTable m_table;
        private int m_page;

        private DataGridView dataGrid;
        private FlowLayoutPanel navPanel;
        private Button btnFirst;
        private Button btnPrevious;
        private Button btnNext;
        private Button btnLast;
        private Label lblPage;

        /// <summary>
        /// Shows the table with pageSize rows on each page.
        /// </summary>
        public PagingControl(DataTable table, int pageSize)
        {
            m_pageSize = pageSize > 0 ? pageSize : 100;
            InitializeComponent();
            m_table = table;
            BuildColumns();
            ShowPage(0);
        }

        /// <summary>
        /// The grid showing the current page. Its rows are copies of the table's rows with all
        /// columns.
        /// </summary>
        public DataGridView DataGrid
        {
            get { return dataGrid; }
        }

        private void InitializeComponent()
        {
            dataGrid = new DataGridView();
            navPanel = new FlowLayoutPanel();
            btnFirst = new Button();
            btnPrevious = new Button();
            lblPage = new Label();
            btnNext = new Button();
            btnLast = new Button();

            dataGrid.Name = "dataGrid";
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.AutoGenerateColumns = false;
            dataGrid.ReadOnly = true;
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.RowHeadersVisible = false;
            dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGrid.BackgroundColor = Color.White;
            // Its own binding context lets the grid bind before the control has a parent.
            dataGrid.BindingContext = new BindingContext();

            btnFirst.Name = "btnFirst";
            btnFirst.Text = "First";
            btnFirst.Click += delegate { ShowPage(0); };
            btnPrevious.Name = "btnPrevious";
            btnPrevious.Text = "Previous";
            btnPrevious.Click += delegate { ShowPage(m_page - 1); };
            lblPage.Name = "lblPage";
            lblPage.AutoSize = true;
            lblPage.Margin = new Padding(8, 8, 8, 0);
            btnNext.Name = "btnNext";
            btnNext.Text = "Next";
            btnNext.Click += delegate { ShowPage(m_page + 1); };
            btnLast.Name = "btnLast";
            btnLast.Text = "Last";
            btnLast.Click += delegate { ShowPage(int.MaxValue); };

            navPanel.Name = "navPanel";
            navPanel.Dock = DockStyle.Bottom;
            navPanel.Height = 32;
            navPanel.Controls.AddRange(new Control[] { btnFirst, btnPrevious, lblPage, btnNext, btnLast });

            Name = "PagingControl";
            Size = new Size(600, 400);
            Controls.Add(dataGrid);
            Controls.Add(navPanel);
        }

        /// <summary>
        /// One grid column per table column, in the table's order.
        /// </summary>
        private void BuildColumns()
        {
            foreach (DataColumn column in m_table.Columns)
            {
                DataGridViewColumn gridColumn;
                if (column.DataType == typeof(bool))
                {
                    gridColumn = new DataGridViewCheckBoxColumn();
                }
                else
                {
                    gridColumn = new DataGridViewTextBoxColumn();
                }
                gridColumn.Name = column.ColumnName;
                gridColumn.HeaderText = column.ColumnName;
                gridColumn.DataPropertyName = column.ColumnName;
                gridColumn.SortMode = DataGridViewColumnSortMode.Automatic;
                gridColumn.Visible = Array.IndexOf(HiddenColumns, column.ColumnName) < 0;
                dataGrid.Columns.Add(gridColumn);
            }
        }

        /// <summary>
        /// Shows a page (counted from 0), kept within the first and the last page. The pages are
        /// counted anew each time, so rows added to the table later are reached too.
        /// </summary>
        private void ShowPage(int page)
        {
            DataRow[] rows = m_table.Select();
            int pages = Math.Max(1, (rows.Length + m_pageSize - 1) / m_pageSize);
            m_page = Math.Max(0, Math.Min(page, pages - 1));

            DataTable pageTable = m_table.Clone();
            int end = Math.Min(rows.Length, (m_page + 1) * m_pageSize);
            for (int i = m_page * m_pageSize; i < end; i++)
            {
                pageTable.ImportRow(rows[i]);
            }
            dataGrid.DataSource = pageTable;

            lblPage.Text = "Page " + (m_page + 1) + " of " + pages;
        }
    }
}
