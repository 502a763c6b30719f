/*
 * Shows suppliers in a paged, searchable grid with each supplier's summed outstanding
 * purchase-order balance, and opens dialogs to add, edit, pay or delete them. DGLoad queries one
 * page, binds it to the grid, then calls UpdatePaginationInfo to set totalPages and the pager
 * controls, and LoadToPay to total the rows just bound. currentPage and totalPages are shared
 * between DGLoad and the Next/Prev handlers. EditID is written just before each dialog opens or a
 * delete runs.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.Properties;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCSupplier.xaml
    /// </summary>
    public partial class UCSupplier : UserControl
    {
        public int EditID = 0;
        public int currentPage = 1;
        /// <summary>
        /// Read once from settings when the control is created, so a later change to the setting
        /// needs a new instance.
        /// </summary>
        private int pageSize = Settings.Default.RowCount; // Number of items per page
        private int totalPages;

        public UCSupplier()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load shows page 1 with no name filter.
            DGLoad(string.Empty, 1, pageSize);
        }

        private void LoadToPay()
        {
            // Sums only the rows now bound to the grid, so the total covers the current page, not
            // every supplier.
            double total = 0;
            foreach (var DGrow in DGSupplier.Items)
            {
                var row = DGrow as DataRowView;
                if (row != null)
                {
                    total += Convert.ToDouble(row[5]);
                }
            }

            TxtTotalToPay.Text = UIHelper.StringtoMoney(total.ToString());
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // EditID is reset to 0 before the add dialog opens, so no ID is left over from an
            // earlier edit, delete or payment.
            EditID = 0;
            FrmAddSupplier frmAddSupplier = new FrmAddSupplier(this);
            frmAddSupplier.ShowDialog();
        }
        public async Task DGLoad(string name, int currentPage, int pageSize)
        {
            // Rows skipped before this page, e.g. page 3 with pageSize 20 gives offset 40.
            int offset = (currentPage - 1) * pageSize;

            string qry = string.Empty;

            // A null or empty name drops the WHERE clause and lists every supplier.
            if (string.IsNullOrEmpty(name))
            {
                // The LEFT JOIN keeps suppliers that have no purchase orders, and COALESCE turns
                // their NULL sum into 0. FORMAT then renders the sum with two decimals.
                qry = $@"
                SELECT 
                    s.supplier_id, 
                    s.supplier_name, 
                    s.contact_number, 
                    s.address, 
                    FORMAT(COALESCE(SUM(po.remaining_balance), 0), 2) AS remaining_balance 
                FROM 
                    suppliers s 
                LEFT JOIN 
                    purchaseorders po ON s.supplier_id = po.supplier_id 
                GROUP BY 
                    s.supplier_id, s.supplier_name, s.contact_number, s.address
                ORDER BY 
                    s.supplier_id DESC
                LIMIT {pageSize} OFFSET {offset};";

            }

            else
            {
                // The name is escaped with MySqlHelper.EscapeString before it goes into the LIKE
                // pattern, and the surrounding % signs match it anywhere in supplier_name.
                qry = $@"
                SELECT 
                    s.supplier_id, 
                    s.supplier_name, 
                    s.contact_number, 
                    s.address, 
                    FORMAT(COALESCE(SUM(po.remaining_balance), 0), 2) AS remaining_balance 
                FROM 
                    suppliers s 
                LEFT JOIN 
                    purchaseorders po ON s.supplier_id = po.supplier_id 
                WHERE 
                    s.supplier_name LIKE '%{MySql.Data.MySqlClient.MySqlHelper.EscapeString(name)}%'
                GROUP BY 
                    s.supplier_id, s.supplier_name, s.contact_number, s.address
                ORDER BY 
                    s.supplier_id DESC
                LIMIT {pageSize} OFFSET {offset};";
            }

            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGSupplier.ItemsSource = dt.DefaultView;

            UpdatePaginationInfo(name, currentPage, pageSize);

            LoadToPay();
        }

        private void UpdatePaginationInfo(string name, int currentPage, int pageSize)
        {
            string countQry = string.IsNullOrEmpty(name)
                ? "SELECT COUNT(*) FROM suppliers"
                : "SELECT COUNT(*) FROM suppliers WHERE supplier_name LIKE @name";
            // The @name parameter is passed even when the unfiltered query has no placeholder for
            // it.
            int totalItems = (int)SQLHelper.ExecuteScalarDecimal(countQry, new[] { "@name" }, new object[] { $"%{name}%" });
            // Rounds up, e.g. 45 suppliers at 20 per page gives 3 pages. With 0 suppliers
            // totalPages is 0, so Next stays disabled.
            totalPages = (int)Math.Ceiling((double)totalItems / pageSize);
            PageLabel.Content = $"Page {currentPage} of {totalPages}";

            PrevButton.IsEnabled = currentPage > 1;
            NextButton.IsEnabled = currentPage < totalPages;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks the value UpdatePaginationInfo computed on the last load, so Next cannot pass
            // the last page.
            if (currentPage < totalPages)
            {
                currentPage++;
                // Keeps the current search text so paging stays within the filtered results.
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)((Button)sender).DataContext;
            // The supplier ID is taken from position 1 of the clicked row's item array.
            EditID = Convert.ToInt32(row.Row.ItemArray[1]);
            FrmAddSupplier frmAddSupplier = new FrmAddSupplier(this);
            frmAddSupplier.ShowDialog();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(row.Row.ItemArray[1]);
            MessageBoxResult result = MessageBox.Show("Do you want to delete this supplier?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // Removes the supplier whose ID was just stored in EditID, then reloads the same
                // page number without a name filter.
                string qry = $"DELETE From suppliers WHERE supplier_id={EditID}";
                SQLHelper.ExeQuery(qry);
                DGLoad(string.Empty, currentPage, pageSize);
            }
        }

        private void BtnUnitPayment_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(row.Row.ItemArray[1]);
            // Hands the payment dialog this control, the supplier ID and the value at position 2
            // of the row.
            FrmSupplierPayment frmPayment = new FrmSupplierPayment(this, EditID, row.Row.ItemArray[2].ToString());
            frmPayment.ShowDialog();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new search starts at page 1.
            currentPage = 1;
            // Runs on every text change, so each keystroke re-queries both the page and the count.
            DGLoad(TxtSearch.Text, currentPage, pageSize);
        }
    }
}
