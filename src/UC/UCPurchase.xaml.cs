/*
 * Lists purchase orders with their supplier, formatted date and item total in a paged grid that
 * can be searched by purchase code, and opens the add, edit and detail dialogs. DGLoad and
 * UpdatePaginationInfo work as a pair: the first fetches one page using LIMIT and OFFSET from
 * currentPage and pageSize, and the second counts matching orders to set totalPages and enable
 * Prev and Next. Searching resets to page 1, paging keeps the search term, and a delete reloads
 * the current page without a filter. An order can be deleted only when it has no item rows, and
 * the detail view is refused to the cashier role.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.Properties;
using Notification.Wpf;
using MySql.Data.MySqlClient;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCPurchase.xaml
    /// </summary>
    public partial class UCPurchase : UserControl
    {
        private int totalPages;
        public int currentPage = 1;
        private int pageSize = Settings.Default.RowCount;
        /// <summary>
        /// EditID is 0 when adding. Otherwise it holds the purchase_order_id of the row whose Edit,
        /// Delete or Details button was clicked.
        /// </summary>
        public int EditID = 0;
        private NotificationManager noman = new NotificationManager();
        public UCPurchase()
        {
            InitializeComponent();
        }

        private void BtnAddPurchase_Click(object sender, RoutedEventArgs e)
        {
            // Reset to 0 so an id from an earlier row click is not left in EditID when
            // FrmAddPurchase is created.
            EditID = 0;
            FrmAddPurchase frm = new FrmAddPurchase(this);
            frm.ShowDialog();
        }

        internal async Task DGLoad(string name, int currentPage, int pageSize)
        {
            // Page 2 with a pageSize of 25 gives offset 25, so the 26th to 50th orders by
            // descending id are fetched.
            int offset = (currentPage - 1) * pageSize;
            string qry;

            // The inner join drops orders whose supplier row is missing. The left join keeps
            // orders with no items, and COALESCE turns their null SUM into 0, shown as 0.00.
            // total_price sums quantity times unit_price over the order's items: 3 x 2.50 plus 1 x
            // 4.00 gives 11.50. Grouping by order yields one row per order before LIMIT pages the
            // result. The search form filters purchase_code with an escaped LIKE term.
            qry = string.IsNullOrEmpty(name)
                ? $@"SELECT 
                purchaseorders.purchase_order_id, 
                purchaseorders.purchase_code, 
                suppliers.supplier_name, 
                DATE_FORMAT(purchaseorders.order_date,'%d/%m/%Y') AS order_date, 
                FORMAT(COALESCE(SUM(purchaseorderitems.quantity * purchaseorderitems.unit_price), 0), 2) AS total_price, 
                purchaseorders.status, 
                purchaseorders.remaining_balance 
            FROM 
                purchaseorders 
            INNER JOIN 
                suppliers ON purchaseorders.supplier_id = suppliers.supplier_id 
            LEFT JOIN 
                purchaseorderitems ON purchaseorders.purchase_order_id = purchaseorderitems.purchase_order_id 
            GROUP BY 
                purchaseorders.purchase_order_id, 
                purchaseorders.purchase_code, 
                suppliers.supplier_name, 
                order_date, 
                purchaseorders.status 
            ORDER BY purchaseorders.purchase_order_id DESC
            LIMIT {pageSize} OFFSET {offset};"
                : $@"SELECT 
                purchaseorders.purchase_order_id, 
                purchaseorders.purchase_code, 
                suppliers.supplier_name, 
                DATE_FORMAT(purchaseorders.order_date,'%d/%m/%Y') AS order_date, 
                FORMAT(COALESCE(SUM(purchaseorderitems.quantity * purchaseorderitems.unit_price), 0), 2) AS total_price,
                purchaseorders.status, 
                purchaseorders.remaining_balance 
            FROM 
                purchaseorders 
            INNER JOIN 
                suppliers ON purchaseorders.supplier_id = suppliers.supplier_id 
            LEFT JOIN 
                purchaseorderitems ON purchaseorders.purchase_order_id = purchaseorderitems.purchase_order_id 
            WHERE 
                purchaseorders.purchase_code LIKE '%{MySqlHelper.EscapeString(name)}%' 
            GROUP BY 
                purchaseorders.purchase_order_id, 
                purchaseorders.purchase_code, 
                suppliers.supplier_name, 
                order_date, 
                purchaseorders.status 
            ORDER BY purchaseorders.purchase_order_id DESC
            LIMIT {pageSize} OFFSET {offset};";

            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGPurchaseOrders.ItemsSource = dt.DefaultView;
            // Pagination is refreshed after the rows are bound, so the label and buttons describe
            // the page just shown.
            UpdatePaginationInfo(name, currentPage, pageSize);
        }

        private void UpdatePaginationInfo(string name, int currentPage, int pageSize)
        {
            string totalCountQuery = string.IsNullOrEmpty(name)
                ? "SELECT COUNT(*) FROM purchaseorders"
                : $"SELECT COUNT(*) FROM purchaseorders WHERE purchase_code LIKE '%{MySqlHelper.EscapeString(name)}%'";

            int totalRecords = Convert.ToInt32(SQLHelper.getData(totalCountQuery));
            // Rounds up so a partial last page counts: 51 orders at 25 per page gives 2.04, so 3
            // pages. Zero orders gives 0 pages, and both pager buttons end up disabled.
            totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);

            PageLabel.Content = $"Page {currentPage} of {totalPages}";
            PrevButton.IsEnabled = currentPage > 1;
            NextButton.IsEnabled = currentPage < totalPages;
        }

        private void DeletePurchaseOrder(int id)
        {
            MessageBoxResult result = MessageBox.Show("Do you want to delete this purchase order?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // The subquery sums quantity over all of this order's items, and that single total
                // is subtracted from each inventory row whose product appears on the order. The
                // inventory updates run before the delete because their subqueries read
                // purchaseorderitems by this order id.
                string qry1 = $"UPDATE inventory SET quantity = quantity - (SELECT SUM(quantity) FROM purchaseorderitems WHERE purchase_order_id = {id}) WHERE product_id IN (SELECT product_id FROM purchaseorderitems WHERE purchase_order_id = {id})";
                SQLHelper.ExeQuery(qry1);
                // Sets expiry_date on those same inventory rows to the latest expiry_date among
                // the order's items.
                string qryexpir = $"UPDATE inventory SET expiry_date = (SELECT MAX(expiry_date) FROM purchaseorderitems WHERE purchase_order_id = {id}) WHERE product_id IN (SELECT product_id FROM purchaseorderitems WHERE purchase_order_id = {id})";
                SQLHelper.ExeQuery(qryexpir);
                string qr = $"DELETE FROM purchaseorders WHERE purchase_order_id = {id}";
                // The order row is deleted last, after both inventory updates have read its items.
                SQLHelper.ExeQuery(qr);
                // Reloads the current page with an empty search term, so any filter is dropped
                // from the grid.
                DGLoad(String.Empty, currentPage, pageSize);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load uses no filter and page 1, and the Task is not awaited.
            DGLoad(String.Empty, 1, pageSize);
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change restarts at page 1, because the filtered result may have fewer
            // pages than the current page.
            currentPage = 1;
            DGLoad(TxtSearch.Text, 1, pageSize);
        }

        /// <summary>
        /// Next and Prev reload with the search term, so a filtered view stays filtered when
        /// paging.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard against totalPages keeps a click from moving past the last page.
            if (currentPage < totalPages)
            {
                currentPage++;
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
            // Index 1 is purchase_order_id, after DGFill's "No" column, taken from the clicked
            // button's own row.
            DataRowView rowview = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(rowview.Row.ItemArray[1]);
            FrmAddPurchase frm = new FrmAddPurchase(this);
            frm.ShowDialog();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView? rowview = (DataRowView)((Button)sender).DataContext;
            // A null DataContext casts to null and is skipped here.
            if (rowview != null)
            {
                EditID = Convert.ToInt32(rowview.Row.ItemArray[1]);
                // Counts the order's item rows. DeletePurchaseOrder is called only when the count
                // is zero; otherwise an error notification is shown.
                string q = $"SELECT COUNT(*) FROM purchaseorderitems WHERE purchase_order_id = {EditID}";
                int count = Convert.ToInt32(SQLHelper.getData(q));

                if (count == 0)
                {
                    DeletePurchaseOrder(EditID);
                }
                else
                {
                    noman.Show("Error", "Order အားဖျက်ရန်မပြုလုပ်နိုင်ပါ", NotificationType.Error);
                }
            }
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            // Cashiers are refused. Other roles open FrmPurchaseDetail with this control and the
            // clicked order's id, which is also kept in EditID.
            if (Variables.usrRole == "cashier")
            {
                noman.Show("Error", "You can't access this features", NotificationType.Error);
            }
            else
            {
                DataRowView rowview = (DataRowView)((Button)sender).DataContext;
                EditID = Convert.ToInt32(rowview.Row.ItemArray[1]);
                FrmPurchaseDetail frm = new FrmPurchaseDetail(this, EditID);
                frm.ShowDialog();
            }
        }
    }
}
