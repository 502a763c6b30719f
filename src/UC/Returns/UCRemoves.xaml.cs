/*
 * Records stock removals. Saving subtracts the entered quantity directly from the inventory row
 * for the chosen product and unit, then inserts a removedproducts row with the reason's stored
 * value and the date. The quantity is only checked to be a number; it is not compared with the
 * available figure shown. Choosing a product or unit fills the available box. After each save a
 * paged grid of removals, newest first, is reloaded, which writes the page count, label and
 * Prev/Next state onto the parent UCReturn.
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
    /// Interaction logic for UCRemoves.xaml
    /// </summary>
    public partial class UCRemoves : UserControl
    {
        /// <summary>
        /// Parent control whose search text is read here and whose page label, Prev/Next buttons
        /// and totalPages are written here.
        /// </summary>
        private UCReturn _ucReturn;
        NotificationManager notiman = new NotificationManager();
        public UCRemoves(UCReturn ucReturn)
        {
            InitializeComponent();
            _ucReturn = ucReturn;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLoad(); 
            DPRemReturn.SelectedDate = DateTime.Now;
            // Starts on page 1 with no filter; the task is not awaited.
            RemoveDGLoad(1, Settings.Default.RowCount, string.Empty);
        }

        private void BtnSaveRemReturn_Click(object sender, RoutedEventArgs e)
        {
            // Empty or non-numeric quantity text is refused before anything is written.
            if (!decimal.TryParse(TxtRemQty.Text, out decimal removeQty))
            {
                notiman.Show("Error", "Invalid Quantity", NotificationType.Error);
                return;
            }
            // Inventory is reduced before the removal is recorded, and the two statements run as
            // separate ExeQuery calls.
            var qry = $"UPDATE inventory SET quantity = quantity - {removeQty} WHERE product_id ={ComboRemove.SelectedValue} AND unit_id ={ComboUnit.SelectedValue}";
            SQLHelper.ExeQuery(qry);
            // The reason column stores the combo's SelectedValue, which is the English code rather
            // than the displayed label; a missing date falls back to DisplayDate.
            var removeQry = $"INSERT INTO removedproducts (product_id,quantity,unit_id, reason_of_remove,remove_date) VALUES ({ComboRemove.SelectedValue},{removeQty},{ComboUnit.SelectedValue},'{MySqlHelper.EscapeString(Convert.ToString(ComboRemReason.SelectedValue) ?? string.Empty)}','{(DPRemReturn.SelectedDate ?? DPRemReturn.DisplayDate).ToString("yyyy-MM-dd")}')";
            SQLHelper.ExeQuery(removeQry);
            ComboRemove.Text = string.Empty;
            TxtRemQty.Text = string.Empty;
            ComboRemReason.Text = string.Empty;

            // The reload is not awaited, so the handler returns before the grid refreshes.
            RemoveDGLoad(1, Settings.Default.RowCount, _ucReturn.TxtSearch.Text);
        }
        public async Task RemoveDGLoad(int currentPage, int pageSize, string name)
        {
            // Page 2 with pageSize 15 gives offset 15.
            int offset = (currentPage - 1) * pageSize;

            string nameFilter = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                nameFilter = "WHERE products.name LIKE '%" + MySqlHelper.EscapeString(name) + "%'";
            }

            // One grid row per removal with no grouping, newest remove_id first, and the date
            // shown as day/month/year.
            string qry = $@"
        SELECT 
            products.name, 
            removedproducts.quantity,
            units.unit_name AS unit,
            removedproducts.reason_of_remove,
            DATE_FORMAT(removedproducts.remove_date, '%d/%m/%Y') AS remove_date
        FROM removedproducts
        JOIN products ON removedproducts.product_id = products.product_id
        JOIN units ON removedproducts.unit_id = units.unit_id
        {nameFilter}
        ORDER BY removedproducts.remove_id DESC
        LIMIT {pageSize} OFFSET {offset};
    ";

            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGRemove.ItemsSource = dt.DefaultView;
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
        FROM removedproducts
        JOIN products ON removedproducts.product_id = products.product_id
        {filter};
    ";

            // Example: 31 matching removals at 15 per page give 3 pages, and Next stays enabled
            // only on pages below 3.
            int totalRows = Convert.ToInt32(SQLHelper.getData(qry));
            _ucReturn.totalPages = (int)Math.Ceiling((double)totalRows / pageSize);

            _ucReturn.PageLabel.Content = $"Page {currentPage} of {_ucReturn.totalPages}";
            _ucReturn.PrevButton.IsEnabled = currentPage > 1;
            _ucReturn.NextButton.IsEnabled = currentPage < _ucReturn.totalPages;  
        }
        private void ComboLoad()
        {
            var remReaons = new List<ComboBoxItemModel>()
            {
                new ComboBoxItemModel() { Display = "ပစ္စည်းပျက်စီး", Value = "Damaged" },
                new ComboBoxItemModel() { Display = "သက်တမ်းကုန်", Value = "Expired" },
                new ComboBoxItemModel() { Display = "အခြား", Value = "Other" }
            };
            ComboRemReason.ItemsSource = remReaons;

            // Every product is offered here, with no filter on type.
            var removeQry = "SELECT product_id, name from products ORDER by name ASC";
            SQLHelper.ComboFills(removeQry, ComboRemove, "name", "product_id");
        }

        private void TxtRemQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input whose first character is neither a digit nor a control character,
            // so a decimal point cannot be typed.
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }
        private void TxtRemQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Detached while Text is rewritten so the assignment does not re-enter this handler;
            // the caret position is restored afterwards.
            TxtRemQty.TextChanged -= TxtRemQty_TextChanged;
            int cursorPosition = TxtRemQty.SelectionStart;
            TxtRemQty.Text = UIHelper.ConvertUnicodeToEnglish(TxtRemQty.Text);
            TxtRemQty.SelectionStart = cursorPosition;
            TxtRemQty.TextChanged += TxtRemQty_TextChanged;
        }

        private void ComboRemove_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboRemove.SelectedValue != null)
            {
                // A product-wide figure, which ComboUnit_SelectionChanged narrows to the chosen
                // unit when the unit selection changes.
                var initalQry = $"SELECT quantity FROM inventory  WHERE product_id ={ComboRemove.SelectedValue} ";
                TxtAvailable.Text = SQLHelper.getData(initalQry);
            }
            if (ComboRemove.SelectedValue != null)
            {
                // A single join that matches either end of a conversion covers both directions;
                // UNION adds the product's base unit and removes duplicates.
                string qry = $@"SELECT DISTINCT u.unit_id, u.unit_name
                                FROM units u
                                JOIN unitconversions uc 
                                    ON u.unit_id = uc.to_unit_id OR u.unit_id = uc.from_unit_id
                                WHERE uc.product_id = {ComboRemove.SelectedValue}
                                UNION
                                SELECT u.unit_id, u.unit_name
                                FROM products p
                                JOIN units u ON p.unit_id = u.unit_id
                                WHERE p.product_id = {ComboRemove.SelectedValue};
                                ";

                SQLHelper.ComboFills(qry, ComboUnit, "unit_name", "unit_id");
                ComboUnit.SelectedIndex = 0;
            }
        }

        private void ComboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboRemove.SelectedValue != null && ComboUnit.SelectedValue != null)
            {
                // Shows the available quantity for the exact product and unit whose inventory row
                // the save decrements.
                var qry = $"SELECT quantity FROM inventory WHERE product_id = {ComboRemove.SelectedValue} AND unit_id = {ComboUnit.SelectedValue}";
                TxtAvailable.Text = SQLHelper.getData(qry);
            }
        }
    }
}
