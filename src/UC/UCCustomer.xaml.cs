/*
 * Lists customers in a paged data grid, filtered by a name search and an optional credit-only
 * check box, and shows the total credit on the loaded page. DGLoad builds the SELECT for the
 * current page, fills the grid, then updates the page label and buttons and recomputes the credit
 * total. The row buttons read the customer id from the clicked button's own row into EditID and
 * open the edit, credit-payment or payment-history forms with this control, or delete the customer
 * and reload page 1. currentPage and totalPages, both set during loading, decide whether Prev and
 * Next can move.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCCustomer.xaml
    /// </summary>
    public partial class UCCustomer : UserControl
    {
        /// <summary>
        /// Id of the customer being acted on; each row handler sets it from that row before opening
        /// a form or deleting, and Add New sets it to 0.
        /// </summary>
        public int EditID = 0;
        /// <summary>
        /// One-based page number that Prev and Next step through.
        /// </summary>
        public int currentPage = 1;
        /// <summary>
        /// Rows per page, read once from the application settings when the control is created.
        /// </summary>
        private int pageSize = ZaltaLio.Properties.Settings.Default.RowCount;
        /// <summary>
        /// Set by UpdatePaginationInfo on every load; NextButton_Click uses it to stop at the last
        /// page.
        /// </summary>
        private int totalPages;
        public UCCustomer()
        {
            InitializeComponent();
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Reset to 0 so an id left over from an earlier edit does not reach the form opened
            // for a new customer.
            EditID = 0;
            FrmAddCustomer frm = new FrmAddCustomer(this);
            frm.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loads with no search, using the current page and the configured page size.
            DGLoad(string.Empty, currentPage, pageSize);
        }
        private void LoadToPay()
        {
            // The grid holds only one page, so this total covers the loaded rows, not every
            // customer.
            double sum = 0;
            foreach (var item in DGCustomer.Items)
            {
                DataRowView row = item as DataRowView;
                if (row != null)
                {
                    // Index 5 is customer_credit: 0 is DGFill's "No" column, then id, name, phone,
                    // address and credit. Items that are not DataRowView are skipped.
                    sum += Convert.ToDouble(row[5]);
                }
            }
            TxtTotalToGet.Text = UIHelper.StringtoMoney(sum.ToString());
        }

        public async Task DGLoad(string name, int currentPage, int pageSize)
        {
            // Pages are one-based: page 3 with 20 rows per page gives offset 40, so rows 41 to 60
            // are returned.
            int offset = (currentPage - 1) * pageSize;
            string qry = string.Empty;
            // The name is escaped before it goes inside the LIKE pattern, and an empty name is
            // passed through as is.
            string safeName = string.IsNullOrEmpty(name) ? name : MySql.Data.MySqlClient.MySqlHelper.EscapeString(name);
            // The check box and the search text together choose one of four queries; all of them
            // return the same five columns in id order.
            if (ChkCreditOnly.IsChecked == false)
                qry = string.IsNullOrEmpty(name)
              ? $"SELECT customer_id,customer_name, customer_phone,customer_address, FORMAT(customer_credit,0) AS customer_credit FROM customers ORDER BY customer_id LIMIT {pageSize} OFFSET {offset}"
              : $"SELECT customer_id,customer_name, customer_phone,customer_address, FORMAT(customer_credit,0) AS customer_credit FROM customers WHERE customer_name LIKE '%{safeName}%' ORDER BY customer_id LIMIT {pageSize} OFFSET {offset}";
            else
                qry = string.IsNullOrEmpty(name)
              ? $"SELECT customer_id,customer_name, customer_phone,customer_address, FORMAT(customer_credit,0) AS customer_credit FROM customers WHERE customer_credit > 0.00 ORDER BY customer_id LIMIT {pageSize} OFFSET {offset}"
              : $"SELECT customer_id,customer_name, customer_phone,customer_address, FORMAT(customer_credit,0) AS customer_credit FROM customers WHERE customer_name LIKE '%{safeName}%' AND customer_credit > 0.00 ORDER BY customer_id LIMIT {pageSize} OFFSET {offset}";
            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGCustomer.ItemsSource = dt.DefaultView;
            // The grid is filled first, since LoadToPay reads the total from the grid's items, not
            // from the query result.
            UpdatePaginationInfo(name, currentPage, pageSize);
            LoadToPay();
        }

        private void UpdatePaginationInfo(string name, int currentPage, int pageSize)
        {
            string countQuery = string.IsNullOrEmpty(name)
                ? "SELECT COUNT(*) FROM customers"
                : "SELECT COUNT(*) FROM customers WHERE customer_name LIKE '%" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(name) + "%'";

            int totalItems = Convert.ToInt32(SQLHelper.getData(countQuery));
            // For example, 45 matching customers at 20 per page gives ceiling(2.25) = 3 pages; no
            // matches gives 0 pages, which disables both buttons.
            totalPages = (int)Math.Ceiling((double)totalItems / pageSize);

            PageLabel.Content = $"Page {currentPage} of {totalPages}";
            PrevButton.IsEnabled = currentPage > 1;
            NextButton.IsEnabled = currentPage < totalPages;
        }

        private void BtnRowAction_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            DataRowView dr = b.DataContext as DataRowView;

            // DGFill puts its "No" column at index 0, so ItemArray[1] is customer_id and [2] the
            // name.
            EditID = Convert.ToInt32(dr.Row.ItemArray[1]);
            // The action is picked by the clicked button's caption, and a caption other than these
            // three does nothing after setting EditID.
            if (b.Content.ToString() == "Edit")
            {
                FrmAddCustomer frm = new FrmAddCustomer(this);
                frm.ShowDialog();
            }
            else if (b.Content.ToString() == "Delete")
            {
                MessageBoxResult result = MessageBox.Show("Do you want to delete this supplier?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    string query = $"DELETE From customers WHERE customer_id={EditID}";
                    SQLHelper.ExeQuery(query);
                    // After a delete the grid reloads page 1 with no search text.
                    DGLoad(string.Empty, 1, pageSize);
                }
            }
            else if (b.Content.ToString() == "Payment")
            {
                FrmCustomerCredit frmCredit = new FrmCustomerCredit(this, EditID, dr.Row.ItemArray[2].ToString());
                frmCredit.ShowDialog();
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A search always starts at page 1; Prev and Next keep the search text.
            currentPage = 1;
            // Reloads on every text change, with the current text as the name filter.
            DGLoad(TxtSearch.Text, 1, pageSize);
        }
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The bound comes from the last load, so Next stops at the page count shown in the
            // label.
            if (currentPage < totalPages)
            {
                currentPage++;
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's own row; CurrentItem may be another row, or null.
            DataRowView selectedRow = (DataRowView)((Button)sender).DataContext;

            // Index 1 is customer_id, after DGFill's "No" column.
            EditID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

            // The form opens modally, so this handler waits here until the form is closed.
            FrmAddCustomer frm = new FrmAddCustomer(this);
            frm.ShowDialog();


        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // The id again comes from the clicked button's own row, at index 1 after the "No"
            // column.
            DataRowView selectedRow = (DataRowView)((Button)sender).DataContext;

            EditID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

            MessageBoxResult result = MessageBox.Show("Do you want to delete this supplier?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                string query = $"DELETE From customers WHERE customer_id={EditID}";
                SQLHelper.ExeQuery(query);
                DGLoad(string.Empty, 1, pageSize);
            }

        }

        private void BtnUnitPayment_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selectedRow = (DataRowView)((Button)sender).DataContext;

            EditID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

            // Index 2 is the customer name, which is passed to the credit form together with the
            // id.
            FrmCustomerCredit frmCredit = new FrmCustomerCredit(this, EditID, selectedRow.Row.ItemArray[2].ToString());
            frmCredit.ShowDialog();


        }

        private void BtnHistory_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selectedRow = (DataRowView)((Button)sender).DataContext;

            EditID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

            // The same id and name pair is passed to the payment history form.
            FrmCustomerPaymentRecords frmCustomerHistory = new FrmCustomerPaymentRecords(this, EditID, selectedRow.Row.ItemArray[2].ToString());
            frmCustomerHistory.ShowDialog();
        }

        private void ChkCreditOnly_Checked(object sender, RoutedEventArgs e)
        {
            // Toggling the filter clears the name search in the query but keeps the current page
            // number.
            DGLoad(string.Empty, currentPage, pageSize);
        }

        private void ChkCreditOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            DGLoad(string.Empty, currentPage, pageSize);
        }
    }

}
