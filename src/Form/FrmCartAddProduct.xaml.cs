/*
 * Popup that lists products with their stock per inventory unit and adds chosen ones as lines on a
 * sale page's voucher. The grid starts with the table given by the caller; typing in the search
 * box replaces it with a query matching product names, where each price comes from the unit
 * conversion for that product and unit, falling back to the product's own price. Add reads the
 * clicked row by column position, picks one of three prices from the sale page's sale type, and
 * appends a sale item control to the page's voucher panel.
 */
using System;
using Notification.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmCartAddProduct.xaml
    /// </summary>
    public partial class FrmCartAddProduct : Window
    {
        private UCSalePage _ucSalePage;
        private System.Data.DataTable _itemTable;
        NotificationManager _notificationManager = new();
        public FrmCartAddProduct(UCSalePage ucSalePage, System.Data.DataTable itemTable)
        {
            InitializeComponent();
            _ucSalePage = ucSalePage;
            _itemTable = itemTable;
            DGProducts.ItemsSource = _itemTable.DefaultView;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Uses the row of the button that was clicked, whatever the grid's current item is.
            System.Data.DataRowView selectedRow = (System.Data.DataRowView)((FrameworkElement)sender).DataContext;
            // Columns are read by position: 1 id, 2 name, 3 stock, 4 unit name, and 5 to 7 the
            // three prices.
            int productID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);
            decimal stockQty = Convert.ToDecimal(selectedRow.Row.ItemArray[3]);
            // Zero or negative stock stops with an error; below 10 only warns and still adds, so
            // stock 3 warns and adds while 0 adds nothing.
            if (stockQty <= 0)
            {
                _notificationManager.Show("Error", "ပစ္စည်းလက်ကျန်မရှိပါ။", Notification.Wpf.NotificationType.Error);
                return;
            }
            else if (Convert.ToInt32(selectedRow.Row.ItemArray[3]) < 10)
                _notificationManager.Show("လက်ကျန်လျော့နည်းနေပါသည်", "လက်ကျန်အရေအတွက်" + selectedRow.Row.ItemArray[3].ToString(), Notification.Wpf.NotificationType.Warning);

            string productPrice = string.Empty;
            // Sale type index 0 takes column 5, index 1 column 6, any other index column 7.
            if (_ucSalePage.ComboSaleType.SelectedIndex == 0)
            {
                productPrice = selectedRow.Row.ItemArray[5].ToString();
            }
            else if (_ucSalePage.ComboSaleType.SelectedIndex == 1)
            {
                productPrice = selectedRow.Row.ItemArray[6].ToString();
            }
            else
            {
                productPrice = selectedRow.Row.ItemArray[7].ToString();
            }

            // The index passed is the current child count, so it matches the item's position in
            // the panel; quantity starts at 1, and each click appends a new line even for the same
            // product.
            var ucSaleItem = new UCSaleItem(_ucSalePage, _ucSalePage.PnlVoucherContainer.Children.Count
                , Convert.ToInt32(selectedRow.Row.ItemArray[1])
                , selectedRow.Row.ItemArray[2].ToString()
                , 1
                , selectedRow.Row.ItemArray[4].ToString()
                , Convert.ToDecimal(productPrice));
            _ucSalePage.PnlVoucherContainer.Children.Add(ucSaleItem);
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only closes; items were already added to the sale page on each Add click.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke; EscapeString escapes quotes in the search text, and only
            // rows of type 'product' are returned.
            string query = "SELECT p.product_id, p.name, i.quantity, u.unit_name, COALESCE(uc.unit_price, p.price) AS price, COALESCE(uc.unit_wprice, p.w_price) AS w_price , COALESCE(uc.unit_w2price, p.w2_price) AS w2_price FROM inventory i JOIN products p ON p.product_id = i.product_id JOIN units u ON i.unit_id = u.unit_id LEFT JOIN unitconversions uc ON uc.product_id = p.product_id AND uc.from_unit_id = i.unit_id WHERE p.name LIKE CONCAT('%', '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(TxtSearch.Text) + "', '%') AND p.type = 'product';";
            _itemTable = SQLHelper.DGFill(query);
            DGProducts.ItemsSource = _itemTable.DefaultView;
        }
    }
}
