/*
 * A window for recording and deleting payments to one supplier, whose id and name arrive through
 * the constructor. On load it shows the supplier's outstanding balance, summed over all purchase
 * orders, and fills a grid with that supplier's payments. Saving runs ApplyPayment, which spreads
 * the amount over pending orders in ascending id order and records one payment row with no order
 * link. Deleting removes a payment row and adds its amount back to the order it was linked to, or
 * to the most recently dated order if it had none. Both paths then refresh the balance, the grid
 * and the parent supplier list held in _ucsupplier.
 */
using System;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmSupplierPayment.xaml
    /// </summary>
    public partial class FrmSupplierPayment : Window
    {
        /// <summary>
        /// Every supplier query in this window is filtered by this id.
        /// </summary>
        int _supId;
        string _supName;
        Notification.Wpf.NotificationManager notiman = new Notification.Wpf.NotificationManager();

        /// <summary>
        /// The supplier list that opened this window; it is reloaded through DGLoad after a save or
        /// a delete so its balances match.
        /// </summary>
        UCSupplier _ucsupplier;
        public FrmSupplierPayment(UCSupplier ucSupplier,int supplierId,string supplierName)
        {
            InitializeComponent();
            _supId = supplierId;
            _supName= supplierName;
            _ucsupplier= ucSupplier;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadDG is not awaited, so the grid may fill after Window_Loaded has already
            // returned.
            LoadData();
            LoadDG();
        }

        void LoadData()
        {
            TxtName.Text = _supName;
            // The LEFT JOIN with COALESCE yields 0 rather than NULL for a supplier with no
            // purchase orders.
            string qry = $@"SELECT COALESCE(SUM(po.remaining_balance), 0) AS remaining_balance FROM suppliers s LEFT JOIN purchaseorders po ON s.supplier_id = po.supplier_id
                            WHERE s.supplier_id = {_supId};";
            TxtRemain.Text = SQLHelper.getData(qry);
            // Only the exact text "0.00" turns off input, so the result's format from getData
            // decides whether a zero balance locks the form.
            if(TxtRemain.Text == "0.00")
            {
                TxtAddAmt.IsEnabled = false;
                BtnSave.IsEnabled=false;
            }
            else
            {
                TxtAddAmt.IsEnabled = true;
                BtnSave.IsEnabled = true;
            }
        }

        async Task LoadDG()
        {
            // A payment with no linked order shows purchase_order_id 0 and the code "Separate".
            // BtnDelete_Click reads that 0 as "no order".
            string qry = $@"
                    SELECT 
                        supplierpayments.payment_id,
                        IFNULL(purchaseorders.purchase_order_id, 0) AS purchase_order_id,
                        IFNULL(purchaseorders.purchase_code, 'Separate') AS purchase_code,
                        supplierpayments.payment_amount,
                        DATE_FORMAT(supplierpayments.payment_date,'%d/%m/%Y') AS payment_date
                    FROM 
                        supplierpayments 
                    LEFT JOIN 
                        purchaseorders ON purchaseorders.purchase_order_id = supplierpayments.purchase_order_id
                    WHERE 
                        supplierpayments.supplier_id = {_supId}
                    ORDER BY 
                        payment_id DESC";
            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGSupplierPayments.ItemsSource = dt.DefaultView;
        }

        public bool ApplyPayment(int supplierId, decimal paymentAmount, DateTime paymentDate)
        {
            // Fetch pending purchase orders for the supplier
            string qry = $@"SELECT purchase_order_id, 
                          (SELECT SUM(quantity * unit_price) 
                           FROM PurchaseOrderItems 
                           WHERE purchase_order_id = po.purchase_order_id) AS total_amount, 
                          remaining_balance 
                   FROM PurchaseOrders po 
                   WHERE supplier_id = {supplierId} AND status = 'Pending' 
                   ORDER BY purchase_order_id;";
            DataTable pendingOrders = SQLHelper.GetMultipleRow(qry);
            // Kept unchanged so the code after the loop can tell whether any of the amount was
            // used.
            decimal originalPaymentAmount = paymentAmount;

            // Example: a payment of 150 against balances 100 and 80 sets the first order to 0 and
            // Paid, leaving 50; the second order is set to 30 and stays Pending, and the loop
            // ends.
            foreach (DataRow order in pendingOrders.Rows)
            {
                // Remaining orders are left alone once the amount is used up.
                if (paymentAmount <= 0) break;

                decimal remainingBalance = Convert.ToDecimal(order["remaining_balance"]);
                int purchaseOrderId = Convert.ToInt32(order["purchase_order_id"]);

                // Determine how much to deduct from this order
                decimal deductionAmount = paymentAmount >= remainingBalance ? remainingBalance : paymentAmount;

                // Update the PurchaseOrders table
                UpdatePurchaseOrderStatus(purchaseOrderId, remainingBalance - deductionAmount, deductionAmount == remainingBalance ? "Paid" : "Pending");

                // Subtract the payment from the remaining payment amount
                paymentAmount -= deductionAmount;
            }

            // If any part of the payment was applied to pending orders, record the whole payment
            if (originalPaymentAmount > paymentAmount)
            {
                // The full entered amount is stored, even when it exceeds the pending balances it
                // was spread over. The null order id is shown as 0 and "Separate" by LoadDG.
                InsertSupplierPayment(supplierId, null, originalPaymentAmount, paymentDate); // PurchaseOrderID is null for the entire payment
            }
            // False when no pending order took any of it, so nothing was recorded.
            return originalPaymentAmount > paymentAmount;
        }

        /// <summary>
        /// Writes an order's new balance and status through a parameterized statement.
        /// </summary>
        private void UpdatePurchaseOrderStatus(int purchaseOrderId, decimal remainingBalance, string status)
        {
            string updateQry = @"UPDATE PurchaseOrders 
                     SET remaining_balance = @RemainingBalance, 
                         status = @Status 
                     WHERE purchase_order_id = @PurchaseOrderId";

            string[] paramName = { "@RemainingBalance", "@Status", "@PurchaseOrderId" };
            object[] paramValue = { remainingBalance, status, purchaseOrderId };
            SQLHelper.InsertAndUpdateQuery(updateQry, paramName, paramValue);
        }

        /// <summary>
        /// The order id is nullable so that unlinked payments can be inserted.
        /// </summary>
        private void InsertSupplierPayment(int supplierId, int? purchaseOrderId, decimal paymentAmount, DateTime paymentDate)
        {
            string insertQry = @"INSERT INTO SupplierPayments 
                     (supplier_id, purchase_order_id, payment_amount, payment_date) 
                     VALUES (@SupplierId, @PurchaseOrderId, @PaymentAmount, @PaymentDate)";

            string[] paramName = { "@SupplierId", "@PurchaseOrderId", "@PaymentAmount", "@PaymentDate" };
            object[] paramValue = { supplierId, purchaseOrderId, paymentAmount, paymentDate };
            SQLHelper.InsertAndUpdateQuery(insertQry, paramName, paramValue);
        }


        /// <summary>
        /// DragMove throws unless the left button is down, hence the check.
        /// </summary>
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void TxtRemain_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the input is checked; digits and control characters
            // pass, while anything else, including '.', is blocked.
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void TxtAddAmt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!Char.IsControl(e.Text[0]) && !Char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void TxtAddAmt_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Detach the event handler to prevent infinite looping
            TxtAddAmt.TextChanged -= TxtAddAmt_TextChanged;

            // Assigning Text moves the caret, so its position is saved and restored around the
            // rewrite.
            int caretPosition = TxtAddAmt.SelectionStart;
            // Runs while the handler is detached, so this assignment does not call the handler
            // again.
            TxtAddAmt.Text = UIHelper.ConvertUnicodeToEnglish(TxtAddAmt.Text);
            TxtAddAmt.SelectionStart = caretPosition;

            // Reattach the event handler
            TxtAddAmt.TextChanged += TxtAddAmt_TextChanged;

            // TxtRemain can be edited, so it may not hold a number while the user is typing.
            if (!decimal.TryParse(TxtRemain.Text, out decimal remaining))
            {
                // Stops before comparing, since there is no valid balance to compare against.
                notiman.Show("Error", "မှားယွင်းနေပါသည်", Notification.Wpf.NotificationType.Error);
                return;
            }
            // Validate the input
            decimal paymentAmount;
            // An empty box fails to parse and takes the error branch, for example after the user
            // clears it.
            if (decimal.TryParse(TxtAddAmt.Text, out paymentAmount))
            {
                // Check if the payment amount is greater than the remaining amount
                if (paymentAmount > remaining)
                {
                    // Show error message
                    notiman.Show("Warning!", "ပေးချေရမည့်ငွေထက်ကျော်လွန်နေပါသည်။", Notification.Wpf.NotificationType.Warning);
                    // Example: with 500 remaining and 650 typed, the text becomes "500.00". The
                    // handler is attached again by now, so it runs once more, finds 500.00 not
                    // above 500 and ends quietly.
                    TxtAddAmt.Text = remaining.ToString("F2");
                    // Puts the caret after the replaced value so typing continues at the end.
                    TxtAddAmt.CaretIndex = TxtAddAmt.Text.Length;
                }
            }
            else
            {
                // Handle invalid input
                notiman.Show("Error", "မှားယွင်းနေပါသည်", Notification.Wpf.NotificationType.Error);
            }
        }


        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only emptiness is checked here; Convert.ToDecimal below throws a FormatException on
            // text that is not a number.
            if (TxtAddAmt.Text != string.Empty)
            {
                // Only the date is stored; the time of day is dropped.
                if (!ApplyPayment(_supId, Convert.ToDecimal(TxtAddAmt.Text), DateTime.Now.Date))
                {
                    notiman.Show("Error", "No payment was recorded: no pending purchase order took this amount.", Notification.Wpf.NotificationType.Error);
                    return;
                }
                notiman.Show("Success", "Success", Notification.Wpf.NotificationType.Success);
                // This assignment fires TxtAddAmt_TextChanged, which checks "0.00" against the old
                // balance before LoadData refreshes it.
                TxtAddAmt.Text = "0.00";
                LoadData();
                // Keeps the supplier list on its current page and search text, with a page size of
                // 20.
                _ucsupplier.DGLoad(_ucsupplier.TxtSearch.Text, _ucsupplier.currentPage, 20);
                LoadDG();
            }
        }

        private void BtnCloseFrm_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult res = MessageBox.Show(
        "Specified payment will be re-added to the latest purchase order. Are you sure you want to delete this payment?",
        "Confirmation",
        MessageBoxButton.YesNo,
        MessageBoxImage.Warning);

            if (res != MessageBoxResult.Yes)
                return;

            // Get the button's DataContext (DataRowView)
            Button btnDel = sender as Button;
            // Each row's delete button has that row's DataRowView as its DataContext.
            DataRowView row = btnDel?.DataContext as DataRowView;

            if (row == null) return;

            int paymentId = Convert.ToInt32(row["payment_id"]);
            // Kept as object so that both DBNull and the 0 that LoadDG writes for unlinked
            // payments can be checked before converting.
            object purchaseOrderId = row["purchase_order_id"];
            decimal paymentAmount = Convert.ToDecimal(row["payment_amount"]);

            // Delete the payment record
            string deleteQry = $"DELETE FROM supplierpayments WHERE payment_id = {paymentId}";
            // The payment row is deleted before any balance is restored; the restore below runs as
            // separate statements.
            SQLHelper.ExeQuery(deleteQry);

            // Example: a "Separate" payment of 200 has id 0 here, so 200 goes back onto the
            // supplier's latest order by order_date rather than onto any particular order.
            if (purchaseOrderId == DBNull.Value || Convert.ToInt32(purchaseOrderId) == 0)
            {
                // Find the most recent purchase order for the supplier
                string findRecentOrderQry = $@"
                    SELECT purchase_order_id 
                    FROM purchaseorders 
                    WHERE supplier_id = {_supId} 
                    ORDER BY order_date DESC 
                    LIMIT 1";
                DataTable recentOrderDt = SQLHelper.DGFill(findRecentOrderQry);

                // With no orders at all, the deleted amount is not restored anywhere.
                if (recentOrderDt.Rows.Count > 0)
                {
                    int recentPurchaseOrderId = Convert.ToInt32(recentOrderDt.Rows[0]["purchase_order_id"]);
                    // Status is reset to Pending even if the order was Paid.
                    string reAddPaymentQry = $@"
                        UPDATE purchaseorders 
                        SET remaining_balance = remaining_balance + {paymentAmount}, status = 'Pending' 
                        WHERE purchase_order_id = {recentPurchaseOrderId}";
                    SQLHelper.ExeQuery(reAddPaymentQry);
                }
            }
            else
            {
                int poId = Convert.ToInt32(purchaseOrderId);
                // Update the specific purchase order balance
                string updatePurchaseOrderQry = $@"
            UPDATE purchaseorders 
            SET remaining_balance = remaining_balance + {paymentAmount}, status = 'Pending' 
            WHERE purchase_order_id = {poId}";
                SQLHelper.ExeQuery(updatePurchaseOrderQry);
            }

            // Reload data and show success message
            LoadData();
            notiman.Show("Success", "Supplier payment deleted and re-added to the latest purchase order.", Notification.Wpf.NotificationType.Success);
            // Unlike a save, this resets the supplier list to page 1, with the page size taken
            // from the RowCount setting.
            _ucsupplier.DGLoad(_ucsupplier.TxtSearch.Text, 1, Properties.Settings.Default.RowCount);
            LoadDG(); // Reload the DataGrid
        }
    }
}
