/*
 * Runs a dialog that creates or edits a purchase order header (supplier and order date) for a
 * UCPurchase list, whose EditID is 0 for a new order or the purchase_order_id being edited. On
 * load, the supplier combo is filled; in edit mode BtnSavePurchase replaces BtnSave, and the
 * selected grid row's supplier and date are copied in. BtnSave writes the order and reloads the
 * list's first page. It then opens FrmPurchaseDetail modally for the highest purchase_order_id and
 * closes once that dialog returns. BtnSavePurchase only updates the header and keeps the window
 * open.
 */
using MySql.Data.MySqlClient;
using Notification.Wpf;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddPurchase.xaml
    /// </summary>
    public partial class FrmAddPurchase : Window
    {
        /// <summary>
        /// Owning list: supplies EditID and the selected grid row, and is reloaded after a save.
        /// </summary>
        UCPurchase _ucPurchase;
        NotificationManager notiman = new NotificationManager();
        public FrmAddPurchase(UCPurchase uCPurchase)
        {
            InitializeComponent();
            _ucPurchase = uCPurchase;
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written without an order date; the picker can be cleared.
            if (!DPOrder.SelectedDate.HasValue)
            {
                notiman.Show("Error", "ရက်စွဲရွေးချယ်ပါ", NotificationType.Error);
                return;
            }

            if (ComboSupplier.SelectedValue != null)
            {
                if (_ucPurchase.EditID == 0)
                {
                    // New orders start with the status Pending.
                    string query2 = "INSERT INTO purchaseorders (supplier_id,order_date,  status) VALUES (@supplier,@orderdate,@status)";
                    string[] paramName = { "@supplier", "@orderdate", "@status" };
                    // The ! holds: a cleared date picker has returned above.
                    object[] paramValue = { ComboSupplier.SelectedValue, DPOrder.SelectedDate!.Value, "Pending" };
                    SQLHelper.InsertAndUpdateQuery(query2, paramName, paramValue);

                }
                else
                {
                    string query2 = "UPDATE purchaseorders SET supplier_id=@supplier, order_date=@orderdate WHERE purchase_order_id=@purchaseorderID";
                    string[] paramName = { "@supplier", "@orderdate", "@purchaseorderID" };
                    object[] paramValue = { ComboSupplier.SelectedValue, DPOrder.SelectedDate!.Value, _ucPurchase.EditID };
                    SQLHelper.InsertAndUpdateQuery(query2, paramName, paramValue);
                }
                _ucPurchase.DGLoad(string.Empty, 1, Properties.Settings.Default.RowCount);
                DPOrder.DisplayDate = DateTime.Now;
                // Takes the highest purchase_order_id in the table as the order whose details are
                // opened next.
                string query3 = "SELECT purchase_order_id FROM purchaseorders ORDER by purchase_order_id DESC LIMIT 1";
                int purchaseOrderId = Convert.ToInt32(SQLHelper.getData(query3));
                FrmPurchaseDetail frm = new FrmPurchaseDetail(_ucPurchase,purchaseOrderId);
                // ShowDialog blocks until the detail window closes, so this window closes only
                // after it.
                frm.ShowDialog();
                this.Close();

            }
            else
            {
                notiman.Show("Error", "တင်သွင်းသူရွေးချယ်ပါ (သို့) အမည်ဖြည့်သွင်းပါ", NotificationType.Error);
            }
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void TxtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLoad();
            // Edit mode swaps in BtnSavePurchase, so saving updates the order without going on to
            // the detail window.
            if (_ucPurchase.EditID != 0)
            {
                BtnSavePurchase.Visibility = Visibility.Visible;
                BtnSave.Visibility = Visibility.Collapsed;
            }
            else
            {
                BtnSavePurchase.Visibility = Visibility.Collapsed;
                BtnSave.Visibility = Visibility.Visible;
            }

            DataRowView dataRowView = (DataRowView)_ucPurchase.DGPurchaseOrders.SelectedItem;
            // Today is the default date; edit mode overwrites it below.
            DPOrder.SelectedDate = DateTime.Now;
            if (dataRowView != null && _ucPurchase.EditID != 0)
            {
                ComboSupplier.Text = dataRowView[3].ToString();
                // Column 3 holds the supplier name, set as combo text. Column 4 holds a date
                // string that must be exactly two-digit day, two-digit month and four-digit year
                // separated by slashes, or ParseExact throws FormatException.
                DPOrder.SelectedDate = DateTime.ParseExact(dataRowView[4].ToString(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
        void ComboLoad()
        {
            string qry = $"SELECT supplier_id,supplier_name FROM suppliers";
            SQLHelper.ComboFills(qry, ComboSupplier, "supplier_name", "supplier_id");
        }

        private async void BtnSavePurchase_Click(object sender, RoutedEventArgs e)
        {

            // Unlike BtnSave_Click, a missing supplier or date does nothing here and shows no
            // message.
            if (ComboSupplier.SelectedValue != null && DPOrder.SelectedDate.HasValue)
            {
                string query2 = $"UPDATE purchaseorders SET supplier_id=@supplier, order_date=@orderdate WHERE purchase_order_id=@purchaseorderID";
                string[] paramName = { "@supplier", "@orderdate", "@purchaseorderID" };
                object[] paramValue = { ComboSupplier.SelectedValue, DPOrder.SelectedDate, _ucPurchase.EditID };
                await SQLHelper.InsertAndUpdateQueryAsync(query2, paramName, paramValue);

                // Reloads page 1 and keeps the list's current search text.
                _ucPurchase.DGLoad(_ucPurchase.TxtSearch.Text, 1, Properties.Settings.Default.RowCount);
                notiman.Show("Success", "Successfully Updated!", NotificationType.Success);
            }
        }
    }
}
