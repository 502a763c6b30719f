/*
 * Records purchase returns: the user picks a product, a unit, a quantity, a reason and a date.
 * Saving first reduces matching purchase order item quantities, oldest first, and then inserts one
 * purchasereturns row. Choosing a product or unit fills the available-stock box from inventory,
 * and the save is refused when the quantity exceeds that figure. After each save a paged grid of
 * past returns is reloaded. Each reload writes the page count, page label and Prev/Next state onto
 * the parent UCReturn passed to the constructor, whose search text also supplies the name filter.
 */
using MySql.Data.MySqlClient;
using Notification.Wpf;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.Properties;

namespace ZaltaLio.UC.Returns
{
    /// <summary>
    /// Interaction logic for UCPurchaseReturns.xaml
    /// </summary>
    public partial class UCPurchaseReturns : UserControl
    {
        /// <summary>
        /// Parent control that supplies the search box, page label and Prev/Next buttons, and holds
        /// the totalPages value this control writes.
        /// </summary>
        private UCReturn _ucReturn;
        NotificationManager notiman = new NotificationManager();
        public UCPurchaseReturns(UCReturn ucReturn)
        {
            InitializeComponent();
            _ucReturn = ucReturn;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Combos are filled first, then the grid loads page 1 with no name filter; its task is
            // not awaited, so Loaded can return before the query finishes.
            ComboLoad();
            DPPurReturn.SelectedDate = DateTime.Now;
            PurchaseDGLoad(1, Settings.Default.RowCount, string.Empty);
        }
        private void ComboLoad()
        {
            // Each reason pairs a displayed label with a stored English Value, but the save
            // handler reads the combo's Text rather than this Value.
            var reson = new List<ComboBoxItemModel>()
            {
                new ComboBoxItemModel() {Display = "ပစ္စည်းပျက်စီး", Value = "Damaged"},
                new ComboBoxItemModel() {Display = "အဝယ်ပယ်ဖျက်", Value = "Cancelled"},
                new ComboBoxItemModel() {Display = "အခြား", Value = "Other"},
            };
            ComboPurReason.ItemsSource = reson;

            // Only rows whose type is 'product' are offered, sorted by name, with product_id as
            // the selected value.
            var purchaseQry = "SELECT product_id, name from products WHERE type='product' ORDER by name ASC";
            SQLHelper.ComboFills(purchaseQry, ComboPurchaseProduct, "name", "product_id");
        }
        private async void BtnSavePurReturn_Click(object sender, RoutedEventArgs e)
        {
            // A return may equal the available stock but not exceed it. Empty quantity text or no
            // available figure shows the same error as too large a quantity.
            if (decimal.TryParse(TxtPurQty.Text, out decimal returnQty) && decimal.TryParse(TxtAvailable.Text, out decimal availableQty)
                && returnQty <= availableQty)
            {
                // Convert.ToInt32 turns a null SelectedValue into 0, so with no product or unit
                // chosen the queries below run with id 0.
                int productId = Convert.ToInt32(ComboPurchaseProduct.SelectedValue);
                int unitId = Convert.ToInt32(ComboUnit.SelectedValue);
                // Kept aside because the loop consumes returnQty, while the insert must record the
                // quantity as entered.
                decimal enteredQty = returnQty;
                string reason = MySqlHelper.EscapeString(ComboPurReason.Text ?? string.Empty);
                // Falls back to the calendar's DisplayDate when no date is selected, and is
                // formatted as a MySQL date.
                string returnDate = (DPPurReturn.SelectedDate ?? DPPurReturn.DisplayDate).ToString("yyyy-MM-dd");

                // Selects purchase order items for this product and unit that still have quantity
                // left, lowest id first, so a return draws down the earliest purchases first.
                string selectQuery = $@"
            SELECT purchase_order_item_id, quantity
            FROM purchaseorderitems
            WHERE product_id = {productId}
              AND unit_id = {unitId}
              AND quantity > 0
            ORDER BY purchase_order_item_id ASC";

                DataTable dt = SQLHelper.GetMultipleRow(selectQuery);
                List<string> updateQueries = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    // Stops once the whole return is allocated. For example, rows 10 (qty 3) and
                    // 12 (qty 5) with a return of 6 reduce row 10 by 3 and row 12 by 3, and the
                    // loop then breaks before any later row.
                    if (returnQty <= 0)
                        break;

                    int poiId = Convert.ToInt32(row["purchase_order_item_id"]);
                    decimal currentQty = Convert.ToDecimal(row["quantity"]);
                    decimal reduceQty = Math.Min(currentQty, returnQty);

                    string updateQuery = $@"
                UPDATE purchaseorderitems
                SET quantity = quantity - {reduceQty}
                WHERE purchase_order_item_id = {poiId};";

                    updateQueries.Add(updateQuery);
                    returnQty -= reduceQty;
                }

                // The updates run only after allocation finishes, each through its own ExeQuery
                // call, and the return row is inserted after them.
                foreach (var qry in updateQueries)
                {
                    SQLHelper.ExeQuery(qry);
                }

                string returnInsert = $@"
            INSERT INTO purchasereturns 
            (product_id, quantity, unit_id, reason_of_return, return_date) 
            VALUES 
            ({productId}, {enteredQty}, {unitId}, 
            '{reason}', '{returnDate}');";
                SQLHelper.ExeQuery(returnInsert);

                // Clears the product, quantity and reason but keeps the selected unit and date.
                ComboPurchaseProduct.Text = string.Empty;
                TxtPurQty.Text = string.Empty;
                ComboPurReason.Text = string.Empty;

                // Returns to page 1 with the parent's current search text, so the new return,
                // which has the highest return_id, appears first when it matches the filter.
                await PurchaseDGLoad(1, Settings.Default.RowCount, _ucReturn.TxtSearch.Text); 
            }
            else
            { 
                    notiman.Show("Error", "Invalid Quantity", NotificationType.Error); 
            }
        }

        public async Task PurchaseDGLoad(int currentPage, int pageSize, string name)
        {
            // Pages are 1-based: page 3 with pageSize 20 gives offset 40.
            int offset = (currentPage - 1) * pageSize;
            string nameFilter = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                // UpdatePaginationInfo rebuilds the same filter, so the page count covers the same
                // products as the rows paged here.
                nameFilter = "WHERE products.name LIKE '%" + MySqlHelper.EscapeString(name) + "%'";
            }
            // Grouping includes return_id, so each purchasereturns row stays its own grid row and
            // MAX(return_date) is simply that row's date, shown as day/month/year with the newest
            // return first.
            string qry = $@"
        SELECT 
            products.name,
            purchasereturns.quantity,
            units.unit_name,
            purchasereturns.reason_of_return,
            DATE_FORMAT(MAX(purchasereturns.return_date), '%d/%m/%Y') AS return_date
        FROM purchasereturns
        JOIN products ON purchasereturns.product_id = products.product_id
        JOIN units ON purchasereturns.unit_id = units.unit_id
        {nameFilter}
        GROUP BY 
            products.name,
            purchasereturns.quantity,
            purchasereturns.unit_id,
            units.unit_name,
            purchasereturns.reason_of_return,
            purchasereturns.return_date,
            purchasereturns.return_id
        ORDER BY purchasereturns.return_id DESC
        LIMIT {pageSize} OFFSET {offset};
    ";

            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGPurReturn.ItemsSource = dt.DefaultView;
            UpdatePaginationInfo(currentPage, pageSize, name);
        }
        private void UpdatePaginationInfo(int currentPage, int pageSize, string name)
        {
            string filter = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                filter = "WHERE products.name LIKE '%" + MySqlHelper.EscapeString(name) + "%'";
            }

            string qry = $@"
        SELECT COUNT(*)
        FROM purchasereturns
        JOIN products ON purchasereturns.product_id = products.product_id
        {filter};
    ";

            // Example: 41 matching returns with pageSize 20 give 3 pages. With 0 returns there are
            // 0 pages, so the label reads "Page 1 of 0" and Next is disabled.
            int totalRows = Convert.ToInt32(SQLHelper.getData(qry));
            _ucReturn.totalPages = (int)Math.Ceiling((double)totalRows / pageSize);

            int totalPages = _ucReturn.totalPages;
            _ucReturn.PageLabel.Content = $"Page {currentPage} of {totalPages}";
            _ucReturn.PrevButton.IsEnabled = currentPage > 1;
            _ucReturn.NextButton.IsEnabled = currentPage < totalPages;
        }
        private void TxtPurQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of each input is checked. Anything that is not a digit or
            // control character, a decimal point included, is rejected, so typed quantities are
            // whole numbers.
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }
        private void TxtPurQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler is detached while Text is replaced, because assigning Text would raise
            // TextChanged again; the caret position is saved and restored around the assignment.
            TxtPurQty.TextChanged -= TxtPurQty_TextChanged;
            int cursorPosition = TxtPurQty.SelectionStart;
            TxtPurQty.Text = UIHelper.ConvertUnicodeToEnglish(TxtPurQty.Text);
            TxtPurQty.SelectionStart = cursorPosition;
            TxtPurQty.TextChanged += TxtPurQty_TextChanged;
        }

        private void ComboPurchaseProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboPurchaseProduct.SelectedValue != null)
            {
                // Shows stock for the product alone; ComboUnit_SelectionChanged narrows it to the
                // chosen unit once a unit is selected.
                var initalQry = $"SELECT quantity FROM inventory  WHERE product_id ={ComboPurchaseProduct.SelectedValue} ";
                TxtAvailable.Text = SQLHelper.getData(initalQry);
            }
            if (ComboPurchaseProduct.SelectedValue != null)
            {
                // The units offered are both ends of every conversion for the product plus its
                // base unit; UNION drops duplicates, so a unit that appears in several places is
                // listed once.
                string qry = $@"
                                    SELECT DISTINCT u.unit_id, u.unit_name
                                    FROM unitconversions uc
                                    JOIN units u ON u.unit_id = uc.to_unit_id
                                    WHERE uc.product_id = {ComboPurchaseProduct.SelectedValue}
    
                                    UNION

                                    SELECT DISTINCT u.unit_id, u.unit_name
                                    FROM unitconversions uc
                                    JOIN units u ON u.unit_id = uc.from_unit_id
                                    WHERE uc.product_id = {ComboPurchaseProduct.SelectedValue}
    
                                    UNION

                                    SELECT u.unit_id, u.unit_name
                                    FROM products p
                                    JOIN units u ON p.unit_id = u.unit_id
                                    WHERE p.product_id = {ComboPurchaseProduct.SelectedValue};
                                ";

                SQLHelper.ComboFills(qry, ComboUnit, "unit_name", "unit_id");
                // Selecting the first unit raises ComboUnit_SelectionChanged whenever this changes
                // the selection, which refreshes the available figure for that product and unit.
                ComboUnit.SelectedIndex = 0;
            }
        }

        private void ComboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboPurchaseProduct.SelectedValue != null && ComboUnit.SelectedValue != null)
            {
                // The save handler compares the return quantity against this per-unit figure.
                var qry = $"SELECT quantity FROM inventory WHERE product_id = {ComboPurchaseProduct.SelectedValue} AND unit_id = {ComboUnit.SelectedValue}";
                TxtAvailable.Text = SQLHelper.getData(qry);
            }
        }
    }
}
