/*
 * Changes product prices in bulk for all products, one category or one supplier, up or down, by a
 * percentage or a fixed amount. BtnConfirm_Click first tries a database backup and then calls
 * ApplyPriceChange, which reads the controls and hands off to UpdatePrices or
 * UpdatePricesByAmount. Each builds one UPDATE over price, w_price and w2_price, runs it through
 * SQLHelper, resets the inputs and reloads the UCProducts that opened the window. Window_Loaded
 * fills the three lists, and the radio handlers resize the window and show the matching selector.
 */
using Notification.Wpf;
using System;
using System.Windows;
using System.Windows.Input;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmPriceAdjust.xaml
    /// </summary>
    public partial class FrmPriceAdjust : Window
    {
        NotificationManager notiman = new NotificationManager();
        /// <summary>
        /// The product list that opened this window; it is reloaded after every successful update.
        /// </summary>
        private UCProducts _ucproduct;
        public FrmPriceAdjust(UCProducts ucproducts)
        {
            InitializeComponent();
            _ucproduct = ucproducts;
        }

        #region Button_Click
        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void BtnEsc_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The backup is attempted only when the gop setting equals 11; otherwise an error
            // notice is shown.
            if (Properties.Settings.Default.gop == 11)
            {
                string saveFolderPath = Properties.Settings.Default.backupPath; // Get the selected folder path

                // Without a backup folder the handler returns here, so no price change happens in
                // this case.
                if (string.IsNullOrEmpty(saveFolderPath))
                {
                    notiman.Show("Error", "အပြင်အဆင်များစာမျက်နှာတွင် Backup Folder ရွေးချယ်ပေးပါ။", NotificationType.Error);
                    return;
                }

                try
                {
                    // Backup the database to the specified folder
                    SQLHelper.BackupDatabase();
                }
                catch (Exception ex)
                {
                    // A backup failure is reported through a notice and does not stop the handler.
                    notiman.Show("Error", "Failed to backup database: " + ex.Message, NotificationType.Error);
                }

            }
            else
            {
                notiman.Show("Error", "You don't have permission to backup the database!", NotificationType.Error);
            }

            ApplyPriceChange();

        }
        #endregion
        #region Function
        /// <summary>
        /// Scales all three price columns by one factor. Example: percentage 10 gives 1 + 10/100 =
        /// 1.1 for an increase or 0.9 for a decrease, so a price of 2000 becomes 2200 or 1800.
        /// isAllProducts wins over the ids, a category id is preferred over a supplier id, and with
        /// neither an ArgumentException is thrown before any SQL runs.
        /// </summary>
        public void UpdatePrices(decimal percentage, bool isAllProducts, int? categoryId, int? supplierId, bool isIncrease)
        {
            // Calculate the amount to be added or subtracted, written with a dot for the SQL text
            string multiplier = (isIncrease ? (1 + percentage / 100) : (1 - percentage / 100)).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Prepare the WHERE clause based on whether isAllProducts is true or not
            string query;

            if (isAllProducts)
            {
                query = $"UPDATE products SET price = price * {multiplier}, w_price = w_price * {multiplier}, w2_price = w2_price * {multiplier}";
            }
            else if (categoryId.HasValue)
            {
                query = $"UPDATE products SET price = price * {multiplier}, w_price = w_price * {multiplier}, w2_price = w2_price * {multiplier} WHERE category_id = {categoryId.Value}";
            }
            else if (supplierId.HasValue)
            {
                // Limits the update to products that appear on any purchase order of that
                // supplier; a product bought from several suppliers matches each of them.
                query = $"UPDATE products SET price = price * {multiplier}, w_price = w_price * {multiplier}, w2_price = w2_price * {multiplier} WHERE product_id IN (SELECT poi.product_id FROM purchaseorderitems poi WHERE poi.purchase_order_id IN" +
                    $"(SELECT po.purchase_order_id FROM purchaseorders po WHERE po.supplier_id ={supplierId.Value}))";
            }
            else
            {
                throw new ArgumentException("Either categoryId or supplierId must be provided when isAllProducts is false.");
            }

            // Execute the SQL query
            SQLHelper.ExeQuery(query);
            notiman.Show("Success", "Prices updated successfully", NotificationType.Success);
            // Selectors and the value box are cleared and the list is reloaded with an empty
            // string, 1 and the saved RowCount setting, so it shows the new prices.
            ComboCat.Text = string.Empty;
            ComboSup.Text = string.Empty;
            _ucproduct.DGLoad(string.Empty, 1, Properties.Settings.Default.RowCount);
            NUDPercent.Value = 0;

        }
        /// <summary>
        /// Adds or subtracts a fixed amount instead of scaling. Example: amount 500 with isIncrease
        /// gives "+ 500", so the SQL reads price = price + 500; a decrease gives "- 500". Target
        /// choice and its exception follow the same order as UpdatePrices.
        /// </summary>
        public void UpdatePricesByAmount(decimal amount, bool isAllProducts, int? categoryId, int? supplierId, bool isIncrease)
        {
            string adjustment = isIncrease ? $"+ {amount}" : $"- {amount}";
            // Prepare the WHERE clause based on whether isAllProducts is true or not
            string query;

            if (isAllProducts)
            {
                query = $"UPDATE products SET price = price {adjustment}, w_price = w_price {adjustment}, w2_price = w2_price {adjustment}";
            }
            else if (categoryId.HasValue)
            {
                query = $"UPDATE products SET price = price {adjustment}, w_price = w_price {adjustment}, w2_price = w2_price {adjustment} WHERE category_id = {categoryId.Value}";
            }
            else if (supplierId.HasValue)
            {
                // Matches the same products as the percentage version's supplier case, using a
                // join instead of a second subquery.
                query = $"UPDATE products SET price = price {adjustment}, w_price = w_price {adjustment},w2_price = w2_price {adjustment} " +
                    $"WHERE product_id IN(SELECT poi.product_id FROM purchaseorderitems poi INNER JOIN purchaseorders po ON poi.purchase_order_id = po.purchase_order_id WHERE po.supplier_id = {supplierId.Value})";
            }
            else
            {
                throw new ArgumentException("Either categoryId or supplierId must be provided when isAllProducts is false.");
            }

            // Execute the SQL query
            SQLHelper.ExeQuery(query);
            notiman.Show("Success", "Prices updated successfully", NotificationType.Success);
            ComboCat.Text = string.Empty;
            ComboSup.Text = string.Empty;
            _ucproduct.DGLoad(string.Empty, 1, Properties.Settings.Default.RowCount);
            NUDPercent.Value = 0;
        }

        private void ApplyPriceChange()
        {
            // Get the specified percentage
            decimal percentage = Convert.ToDecimal(NUDPercent.Value);

            // Determine whether to update all products or apply percentage to the selected category/supplier
            bool isAllProducts = RBAll.IsChecked == true;
            bool isIncrease = RBHigh.IsChecked == true;

            // Get the selected category and supplier
            int? categoryId = null;
            int? supplierId = null;

            // If neither filter button nor All is checked, both ids stay null and the chosen
            // update method throws.
            if (!isAllProducts && RBCat.IsChecked == true)
            {
                // Update prices based on the selected category
                categoryId = Convert.ToInt32(ComboCat.SelectedValue);
            }
            else if (!isAllProducts && RBSupplier.IsChecked == true)
            {
                // Update prices based on the selected supplier
                supplierId = Convert.ToInt32(ComboSup.SelectedValue);
            }

            // Index 0 is the percentage entry set first in Window_Loaded; any other index uses the
            // fixed amount.
            if (ComboAdjustType.SelectedIndex == 0)
            {
                // Call the UpdatePrices method
                UpdatePrices(percentage, isAllProducts, categoryId, supplierId, isIncrease);
            }
            else
            {
                UpdatePricesByAmount(percentage, isAllProducts, categoryId, supplierId, isIncrease);
            }

        }

        private void RBAll_Checked(object sender, RoutedEventArgs e)
        {
            this.Height = 370;
            // The null check keeps this handler from failing if it runs before the grid fields are
            // assigned.
            if (GridCat != null && GridSup != null)
            {
                GridCat.Visibility = Visibility.Collapsed;
                GridSup.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //for Category
            string qry = "SELECT * FROM categories";
            // The list shows the name column and uses the id column as SelectedValue, which
            // ApplyPriceChange converts to the filter id.
            SQLHelper.ComboFills(qry, ComboCat, "category_name", "category_id");

            // For Adjust types
            var adjustTypes = new[] { "ရာခိုင်နှုန်း%", "ပမာဏ" };
            ComboAdjustType.ItemsSource = adjustTypes;
            ComboAdjustType.SelectedIndex = 0;

            //For supplier
            string qrySup = "SELECT * FROM suppliers";
            SQLHelper.ComboFills(qrySup, ComboSup, "supplier_name", "supplier_id");
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void NUDPercent_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            // Only the first character of the input is checked; anything but a digit or control
            // character is rejected, so decimal points and minus signs cannot be typed.
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void ComboAdjustType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void RBCat_Checked(object sender, RoutedEventArgs e)
        {
            // Category and supplier modes use 420 so the extra selector fits; all-products mode
            // uses 370.
            this.Height = 420;
            GridCat.Visibility = Visibility.Visible;
            GridSup.Visibility = Visibility.Collapsed;
        }

        private void RBSupplier_Checked(object sender, RoutedEventArgs e)
        {
            this.Height = 420;
            GridCat.Visibility = Visibility.Collapsed;
            GridSup.Visibility = Visibility.Visible;
        }
    }
}
