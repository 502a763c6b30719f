/*
 * Maintains the unit conversions of one product: each pairs a chosen source unit with the
 * product's own base unit, a rate and three prices. On load the grid lists the product's
 * conversions, the combo lists every unit, and the base unit's name is shown. Changing the rate
 * refills the three price boxes from the product's prices times the rate. Saving updates the
 * conversion for that product and source unit if one exists; otherwise it inserts the conversion
 * plus zero-quantity inventory rows. Deleting removes the source unit's inventory row and then the
 * conversion, and every query is built from the product id given to the constructor.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddUnitConversion.xaml
    /// </summary>
    public partial class FrmAddUnitConversion : Window
    {
        /// <summary>
        /// Set once by the constructor and interpolated into every query the form runs.
        /// </summary>
        private int _ProductID;
        public FrmAddUnitConversion(int productID)
        {
            InitializeComponent();
            _ProductID = productID;
        }

        private void BtnEsc_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// WPF's DragMove throws unless the left button is down, so the guard keeps other buttons
        /// from raising that exception.
        /// </summary>
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // dgLoad is async void and not awaited, so UnitLoad runs while the grid query may
            // still be pending.
            dgLoad();
            UnitLoad();
        }
        /// <summary>
        /// The combo shows unit_name and carries unit_id as SelectedValue, which BtnInsert_Click
        /// uses as from_unit_id; TxtBasicUnit gets the name of the product's own unit, which
        /// inserts use as to_unit_id.
        /// </summary>
        private void UnitLoad()
        {
            string qry = "SELECT unit_id, unit_name FROM units;";
            SQLHelper.ComboFills(qry, ComboFromUnit, "unit_name", "unit_id");
            TxtBasicUnit.Text = SQLHelper.getData($"SELECT unit_name FROM units WHERE unit_id = (SELECT unit_id FROM products WHERE product_id = {_ProductID.ToString()});");
        }
        /// <summary>
        /// Joins units twice to turn both unit ids into names; the rows keep conversion_id for
        /// deletion and the from_unit/to_unit names for editing.
        /// </summary>
        private async void dgLoad()
        {
            string qry = $@"SELECT uc.conversion_id, u1.unit_name AS from_unit, u2.unit_name AS to_unit, uc.conversion_rate,uc.unit_price,uc.unit_wprice,uc.unit_w2price FROM unitconversions uc 
                            INNER JOIN units u1 ON uc.from_unit_id = u1.unit_id 
                            INNER JOIN units u2 ON uc.to_unit_id = u2.unit_id 
                            WHERE uc.product_id = {_ProductID};";
            System.Data.DataTable dt = await SQLHelper.DGFillAsync(qry);
            DgUnitConversion.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// Runs only with a row selected; the unit id is looked up before the Yes/No prompt, and on
        /// Yes the inventory row goes first, then the conversion, then the grid reloads.
        /// </summary>
        private void BtnUnitDel_Click(object sender, RoutedEventArgs e)
        {
            if(DgUnitConversion.SelectedItem != null)
            {
                System.Data.DataRowView selectedRow = (System.Data.DataRowView)DgUnitConversion.SelectedItem;
                int conversionId = Convert.ToInt32(selectedRow["conversion_id"]);
                string query = $"DELETE FROM unitconversions WHERE conversion_id = {conversionId};";
                string unitName = selectedRow["from_unit"].ToString();
                // The grid row holds only the unit name, so the id is recovered by name;
                // EscapeString escapes quote characters in it.
                int unitId= Convert.ToInt32(SQLHelper.getData("SELECT unit_id FROM units WHERE unit_name = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(unitName) + "'")); 
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this unit conversion?", "Confirm Deletion", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if(result == MessageBoxResult.No)
                    return;
                string invQuery = $"DELETE FROM inventory WHERE product_id = {_ProductID} AND unit_id = {unitId};";
                SQLHelper.ExeQuery(invQuery);
                SQLHelper.ExeQuery(query);
                dgLoad();
            }
            else 
            {
                MessageBox.Show("Please select a unit conversion to delete.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Only fills the inputs; saving them goes through BtnInsert_Click, which updates because a
        /// conversion for that source unit already exists.
        /// </summary>
        private void BtnUnitEdit_Click(object sender, RoutedEventArgs e)
        {
            if (DgUnitConversion.SelectedItem != null)
            {
                System.Data.DataRowView selectedRow = (System.Data.DataRowView)DgUnitConversion.SelectedItem;
                ComboFromUnit.Text = selectedRow["from_unit"].ToString();
                TxtBasicUnit.Text = selectedRow["to_unit"].ToString();
                // If this changes the rate, NUDRate_ValueChanged overwrites all three price boxes
                // from the product's prices; only the unit price is then restored from the row.
                NUDRate.Value = Convert.ToDecimal(selectedRow["conversion_rate"]);
                TxtUnitPrice.Text = selectedRow["unit_price"].ToString();
            }
            else 
            {
                MessageBox.Show("Please select a unit conversion to edit.", "No Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// All four fields must be non-empty, otherwise nothing happens and no message is shown.
        /// </summary>
        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            if(ComboFromUnit.Text != string.Empty && TxtUnitPrice.Text != string.Empty && TxtUnitWPrice.Text != string.Empty && TxtUnitW2Price.Text != string.Empty)
            {
                // Prices parsed in the current culture are re-emitted invariant, so the SQL
                // literal uses a dot; in en-US "1,234.50" becomes 1234.50, and any unparsable
                // price aborts the save silently.
                if (!TryFormatPrice(TxtUnitPrice.Text, out string unitPrice)
                    || !TryFormatPrice(TxtUnitWPrice.Text, out string unitWPrice)
                    || !TryFormatPrice(TxtUnitW2Price.Text, out string unitW2Price))
                    return;
                string rate = NUDRate.Value.ToString(CultureInfo.InvariantCulture);
                // The count decides between update and insert, so each product has one conversion
                // per source unit from this form.
                string checkQuery = $"SELECT COUNT(*) FROM unitconversions WHERE product_id = {_ProductID} AND from_unit_id = {ComboFromUnit.SelectedValue};";
                int count = Convert.ToInt32(SQLHelper.getData(checkQuery));
                if (count > 0)
                {
                    string updateQuery = $@"UPDATE unitconversions SET conversion_rate = {rate}, unit_price = {unitPrice},unit_wprice = {unitWPrice} ,unit_w2price = {unitW2Price}
                                          WHERE product_id = {_ProductID} AND from_unit_id = {ComboFromUnit.SelectedValue};";
                    SQLHelper.ExeQuery(updateQuery);
                }
                else
                {
                    // to_unit_id comes from the product's own unit through the subquery, so every
                    // conversion targets the base unit; INSERT IGNORE skips the row instead of
                    // failing when a unique key conflicts.
                    string insertQuery = $@"INSERT IGNORE INTO unitconversions (product_id, from_unit_id, to_unit_id, conversion_rate,unit_price,unit_wprice,unit_w2price) 
                                VALUES ({_ProductID}, 
                                        {ComboFromUnit.SelectedValue}, 
                                        (SELECT unit_id FROM products WHERE product_id =   {_ProductID}), 
                                        {rate},{unitPrice},{unitWPrice},{unitW2Price});";
                   SQLHelper.ExeQuery(insertQuery);
                    // Gives the new source unit a stock row with zero quantity and no expiry or
                    // warning days.
                    string insertInventoryQuery = $@"INSERT INTO inventory (product_id, quantity, unit_id, expiry_date, warning_days) 
                                             VALUES ({_ProductID}, 0, {ComboFromUnit.SelectedValue}, NULL, NULL);";
                    SQLHelper.ExeQuery(insertInventoryQuery);

                    // NOT EXISTS adds the base unit's stock row only once, so repeated inserts do
                    // not duplicate it.
                    string commonInsertInventoryQuery = $@"INSERT INTO inventory (product_id, quantity, unit_id, expiry_date, warning_days) 
                                             SELECT {_ProductID}, 0, unit_id, NULL, NULL 
                                             FROM products 
                                             WHERE product_id = {_ProductID} 
                                             AND NOT EXISTS (SELECT 1 FROM inventory WHERE product_id = {_ProductID} AND inventory.unit_id = products.unit_id);";
                    SQLHelper.ExeQuery(commonInsertInventoryQuery);
                   
                }
                dgLoad();
                ComboFromUnit.Text = string.Empty;
                // Setting the rate to 1 can fire NUDRate_ValueChanged and fill the boxes with base
                // prices, but the Clear calls below run after it and leave them empty.
                NUDRate.Value = 1;
                TxtUnitWPrice.Clear();
                TxtUnitPrice.Clear();
                TxtUnitW2Price.Clear();
            }
        }

        /// <summary>
        /// Example: "12.5" gives true and "12.5"; "abc" gives false and an empty value.
        /// </summary>
        private static bool TryFormatPrice(string text, out string value)
        {
            value = string.Empty;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal price))
                return false;
            value = price.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        private void TxtUnitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character is tested; digits and control characters pass, so a decimal
            // point cannot be typed, though prices set from code keep theirs.
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtUnitPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unhooking prevents the Text assignment from re-entering this handler; the caret
            // position is saved because replacing Text moves it.
            TxtUnitPrice.TextChanged -= TxtUnitPrice_TextChanged;
            int selectionStart = TxtUnitPrice.SelectionStart;
            TxtUnitPrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtUnitPrice.Text);
            TxtUnitPrice.SelectionStart = selectionStart;
            TxtUnitPrice.TextChanged += TxtUnitPrice_TextChanged;
        }

        private void TxtUnitWPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtUnitWPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtUnitWPrice.TextChanged -= TxtUnitWPrice_TextChanged;
            int selectionStart = TxtUnitWPrice.SelectionStart;
            TxtUnitWPrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtUnitWPrice.Text);
            TxtUnitWPrice.SelectionStart = selectionStart;
            TxtUnitWPrice.TextChanged += TxtUnitWPrice_TextChanged;
        }

        private void NUDRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Example: product price 500 and rate 12 give "6000.00" (F2, current culture); the
            // product row is queried on every change, and a rate of 0 or a missing row leaves the
            // boxes unchanged.
            if (NUDRate.Value > 0)
            {
                string basicPriceQuery = $"SELECT price, w_price,w2_price FROM products WHERE product_id = {_ProductID};";
                DataTable dt = SQLHelper.GetMultipleRow(basicPriceQuery);
                if (dt.Rows.Count > 0)
                {
                    decimal basicUnitPrice = Convert.ToDecimal(dt.Rows[0]["price"]);
                    decimal wUnitPrice = Convert.ToDecimal(dt.Rows[0]["w_price"]);
                    decimal w2UnitPrice = Convert.ToDecimal(dt.Rows[0]["w2_price"]);
                    TxtUnitPrice.Text = (basicUnitPrice * NUDRate.Value).ToString("F2");
                    TxtUnitWPrice.Text = (wUnitPrice * NUDRate.Value).ToString("F2");
                    TxtUnitW2Price.Text = (w2UnitPrice * NUDRate.Value).ToString("F2");
                }
            }
        }

        private void TxtUnitW2Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtUnitW2Price.TextChanged -= TxtUnitW2Price_TextChanged;
            int selectionStart = TxtUnitW2Price.SelectionStart;
            TxtUnitW2Price.Text = UIHelper.ConvertUnicodeToEnglish(TxtUnitW2Price.Text);
            TxtUnitW2Price.SelectionStart = selectionStart;
            TxtUnitW2Price.TextChanged += TxtUnitW2Price_TextChanged;
        }
    }
}
