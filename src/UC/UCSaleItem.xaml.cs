/*
 * Represents one line of a sale voucher, showing product number, name, quantity, FOC quantity,
 * unit and price, with a line total of price times (quantity minus FOC). The constructor sums the
 * product's stock in its own unit and uses it to cap the quantity. On Loaded, both unit combos are
 * filled from the product's unit conversions. Choosing another unit looks up that unit's price and
 * conversion rate and rescales the quantity cap. Price, quantity and FOC edits recompute the line
 * total, then call the owning page's SetSerialAndGenerateVoucher.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Notification.Wpf;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCSaleItem.xaml
    /// </summary>
    public partial class UCSaleItem : UserControl
    {
        /// <summary>
        /// Owning sale page; recalculations end by calling its SetSerialAndGenerateVoucher, and
        /// unit pricing reads its ComboSaleType.
        /// </summary>
        private UCSalePage? _ucSales;
        private NotificationManager notiman = new NotificationManager();
        /// <summary>
        /// Price passed to the constructor, kept so the unit handler can fall back to it when no
        /// conversion row matches the chosen unit.
        /// </summary>
        private double _OriPrice;
        /// <summary>
        /// Unit text from the constructor; it is the only combo item when no conversion units are
        /// found, and is selected by text otherwise.
        /// </summary>
        private string _unit;
        /// <summary>
        /// Stock in the product's own unit, summed in the constructor; stays 0 when the query
        /// returns an empty string. It is the quantity cap, and divided by a conversion rate it is
        /// the cap in a larger unit.
        /// </summary>
        private decimal _availableQty;

        /// <summary>
        /// id is the line number shown in TxtNo; productid is the key that every query in this
        /// control uses.
        /// </summary>
        public UCSaleItem(UCSalePage ucSales, int id, int productid, string Name, decimal qty, string unit, decimal price)
        {
            InitializeComponent();
            _ucSales = ucSales;
            _unit = unit;

            // Set first because the stock query below and the later unit queries all interpolate
            // Txtid.Text.
            Txtid.Text = productid.ToString();



            // An inventory row counts in full when stored in the product's unit, or is multiplied
            // by conversion_rate when a conversion from its unit leads to the product's unit; any
            // other row counts 0. Example: 3 stored in a unit with rate 12 adds 36. Only rows
            // whose product type is 'product' are summed.
            string AvailableQtyInProductUnit = @$"
                        SELECT SUM(
                            CASE
                                WHEN inv.unit_id = prod.unit_id THEN inv.quantity
                                WHEN uc.to_unit_id = prod.unit_id THEN inv.quantity * uc.conversion_rate
                                ELSE 0
                            END
                        ) AS total_qty
                        FROM inventory inv
                        JOIN products prod ON prod.product_id = inv.product_id
                        LEFT JOIN unitconversions uc ON uc.product_id = inv.product_id AND uc.from_unit_id = inv.unit_id
                        WHERE inv.product_id = {Txtid.Text} AND prod.type = 'product' ";

            // The maximum is set only when the query returns a value. _availableQty must be set here,
            // before Loaded, because ComboLoad and the unit handler both read it.
            if (SQLHelper.getData(AvailableQtyInProductUnit) != string.Empty)
            {
                // The query runs a second time here to obtain the value that is converted.
                _availableQty = Convert.ToDecimal(SQLHelper.getData(AvailableQtyInProductUnit));
                NUDQty.Maximum = _availableQty;
            }
            TxtName.Text = Name;
            NUDQty.Value = qty;
            NUDFOC.Value = 0;
            // The price box is money-formatted, but the line total below is the raw product, with
            // FOC taken as 0 since it was just set.
            TxtPrice.Text = UIHelper.StringtoMoney(price.ToString());
            _OriPrice = (double)price;

            // Example: price 1500 and qty 2 give "3000".
            TxtItemTotal.Text = (price * qty).ToString();
            TxtNo.Text = id.ToString();
        }

        /// <summary>
        /// Removes this item from whatever Panel hosts it; the page recalculates afterwards even if
        /// the parent is not a Panel.
        /// </summary>
        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            Panel? parentPanel = this.Parent as Panel;
            if (parentPanel != null)
            {
                parentPanel.Children.Remove(this);
            }
            _ucSales.SetSerialAndGenerateVoucher();
        }
        private void TxtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler detaches itself because assigning Text inside TextChanged would re-enter
            // it.
            TxtPrice.TextChanged -= TxtPrice_TextChanged;
            // The caret position is saved and restored because replacing Text moves the caret.
            int selectionStart = TxtPrice.SelectionStart;
            TxtPrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtPrice.Text);
            TxtPrice.SelectionStart = selectionStart;
            TxtPrice.TextChanged += TxtPrice_TextChanged;
            // Runs only after the text has been normalized, so parsing sees the converted digits.
            setSerial();
        }

        /// <summary>
        /// decimal.Parse throws on an empty or non-numeric price box; the exception is caught and
        /// shown as an error notification.
        /// </summary>
        private void NUDQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                TxtItemTotal.Text = UIHelper.StringtoMoney((decimal.Parse(TxtPrice.Text) * (NUDQty.Value - NUDFOC.Value)).ToString());
                _ucSales.SetSerialAndGenerateVoucher();
            }
            catch (Exception ex)
            {
                notiman.Show("Error", ex.Message, NotificationType.Error, "", null, null, null, null, null, null, null, NotificationTextTrimType.NoTrim, 2, true, null, null, true, null);
            }
        }


        /// <summary>
        /// FOC may not exceed quantity. Setting FOC back to quantity raises this event again, now
        /// in range, so the total becomes 0. Example: qty 5, FOC 7 gives FOC 5 and total price × 0.
        /// </summary>
        private void NUDFOC_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (NUDFOC.Value <= NUDQty.Value)
            {
                try
                {
                    TxtItemTotal.Text = UIHelper.StringtoMoney((decimal.Parse(TxtPrice.Text) * (NUDQty.Value - NUDFOC.Value)).ToString());
                    _ucSales.SetSerialAndGenerateVoucher();

                }
                catch (Exception ex)
                {
                    notiman.Show("Error", ex.Message, NotificationType.Error, "", null, null, null, null, null, null, null, NotificationTextTrimType.NoTrim, 2, true, null, null, true, null);
                }
            }
            else
            {
                NUDFOC.Value = NUDQty.Value;
            }

        }

        /// <summary>
        /// Applies money formatting on leaving the box, keeping the raw text when the helper
        /// returns its "Invalid number format" result.
        /// </summary>
        private void TxtPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            string txt = TxtPrice.Text;
            string outPut = UIHelper.StringtoMoney(txt);

            if (outPut != "Invalid number format")
            {
                TxtPrice.Text = outPut;
            }

        }
        private void setSerial()
        {
            //Calculate Total Price as Main Controller! Update by User Changes Qty, Price from Money TextBox
            try
            {
                // When the voucher container holds a single child, nothing is recomputed on this
                // path.
                if (_ucSales != null)
                {
                    // Check if the pnlvoucherContainer has more than 1 children
                    if (_ucSales.PnlVoucherContainer.Children.Count > 1)
                    {

                        // Recomputes this line from price and net quantity; a parse failure jumps
                        // to the catch below.
                        TxtItemTotal.Text = UIHelper.StringtoMoney((decimal.Parse(TxtPrice.Text) * (NUDQty.Value - NUDFOC.Value)).ToString());
                        decimal total = 0;
                        for (int i = 0; i < _ucSales.PnlVoucherContainer.Children.Count; i++)
                        {
                            TxtNo.Text = i.ToString();
                            if (decimal.TryParse(TxtItemTotal.Text, out decimal subTotal))
                            {
                                total += subTotal;
                                TxtItemTotal.Text = UIHelper.StringtoMoney(subTotal.ToString());
                                _ucSales.SetSerialAndGenerateVoucher();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception here produces the same fixed warning text, not the exception's
                // message.
                notiman.Show("Error", "Invalid number format or space", NotificationType.Warning, "", null, null, null, null, null, null, null, NotificationTextTrimType.NoTrim, 2, true, null, null, true, null);
            }
        }


        /// <summary>
        /// Only digits and control characters pass; any other typed character, '.' included, is
        /// dropped before reaching the text.
        /// </summary>
        private void TxtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter applies the same formatting as leaving the box.
        /// </summary>
        private void TxtPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                string txt = TxtPrice.Text;
                string outPut = UIHelper.StringtoMoney(txt);

                if (outPut != "Invalid number format")
                {
                    TxtPrice.Text = outPut;
                }
            }
        }

        /// <summary>
        /// The null checks cover the event firing while the spinners are still being created.
        /// Unlike the object-typed handlers, errors here are swallowed without a notification.
        /// </summary>
        private void NUDQtyOrFOC_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (NUDFOC != null && NUDQty != null)
            {
                if (NUDFOC.Value <= NUDQty.Value)
                {
                    try
                    {
                        // Same formula as the other handlers: price × (quantity − FOC).
                        TxtItemTotal.Text = UIHelper.StringtoMoney((decimal.Parse(TxtPrice.Text) * (NUDQty.Value - NUDFOC.Value)).ToString());
                        _ucSales.SetSerialAndGenerateVoucher();

                    }
                    catch (Exception ex)
                    {

                    }
                }
                else
                {
                    NUDFOC.Value = NUDQty.Value;
                }
            }

        }

        /// <summary>
        /// Opens the comment dialog modally, passing this item and the owning page.
        /// </summary>
        private void BtnAddComment_Click(object sender, RoutedEventArgs e)
        {
            FrmAddComment f = new FrmAddComment(this, _ucSales);
            f.ShowDialog();

        }

        /// <summary>
        /// The combos are loaded here rather than in the constructor, and they depend on
        /// _availableQty already being set there.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _ucSales.SetSerialAndGenerateVoucher();
            ComboLoad();
            ComboFOCLoad();
            // UnitStyle 1 lets both spinners accept two decimal places.
            if (Properties.Settings.Default.UnitStyle == 1)
            {
                NUDQty.DecimalPlaces = 2;
                NUDFOC.DecimalPlaces = 2;
            }

           



        }

        private void ComboLoad()
        {
            // Returns units the product converts from, but only when stock covers at least one
            // whole such unit, plus every unit it converts to. Example: stock 10 and rate 12
            // excludes that from-unit. UNION removes duplicate rows.
            string Query = $@"SELECT u.unit_id, u.unit_name 
                    FROM units u
                    INNER JOIN unitconversions uc ON u.unit_id = uc.from_unit_id
                    WHERE uc.product_id = {Txtid.Text} 
                    AND {_availableQty} >= uc.conversion_rate
                    UNION
                    SELECT u.unit_id, u.unit_name 
                    FROM units u
                    INNER JOIN unitconversions uc ON u.unit_id = uc.to_unit_id
                    WHERE uc.product_id = {Txtid.Text}";
            SQLHelper.ComboFills(Query, ComboUnit, "unit_name", "unit_id");
            // With no rows, ItemsSource and the paths are cleared first, because WPF does not
            // allow editing Items while ItemsSource is set. The single plain-string item also
            // keeps the unit handler's count check from firing.
            if (ComboUnit.Items.Count == 0)
            {
                ComboUnit.ItemsSource = null; // Clear ItemsSource if it's set
                ComboUnit.DisplayMemberPath = null;   // Clear other properties
                ComboUnit.SelectedValuePath = null;
                ComboUnit.Items.Clear();
                ComboUnit.Items.Add(_unit);
                ComboUnit.SelectedIndex = 0;
            }
            else
            {
                // With rows present, the constructor's unit is selected by matching display text.
                ComboUnit.Text = _unit;
            }
        }
        private void ComboFOCLoad()
        {
            // Same query and fallback as ComboLoad, applied to the FOC unit combo.
            string Query = $@"SELECT u.unit_id, u.unit_name 
                    FROM units u
                    INNER JOIN unitconversions uc ON u.unit_id = uc.from_unit_id
                    WHERE uc.product_id = {Txtid.Text} 
                    AND {_availableQty} >= uc.conversion_rate
                    UNION
                    SELECT u.unit_id, u.unit_name 
                    FROM units u
                    INNER JOIN unitconversions uc ON u.unit_id = uc.to_unit_id
                    WHERE uc.product_id = {Txtid.Text}";
            SQLHelper.ComboFills(Query, ComboFOCUnit, "unit_name", "unit_id");
            if (ComboFOCUnit.Items.Count == 0)
            {
                ComboFOCUnit.ItemsSource = null; // Clear ItemsSource if it's set
                ComboFOCUnit.DisplayMemberPath = null;   // Clear other properties
                ComboFOCUnit.SelectedValuePath = null;
                ComboFOCUnit.Items.Clear();
                ComboFOCUnit.Items.Add(_unit);
                ComboFOCUnit.SelectedIndex = 0;
            }
            else
            {
                ComboFOCUnit.Text = _unit;
            }
        }

        private void ComboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The lookup needs more than one unit and a selected value, so the single fallback
            // item never triggers queries.
            if (ComboUnit.Items.Count > 1 && ComboUnit.SelectedValue != null)
            {
                if (!decimal.TryParse(NUDQty.Value.ToString(), out decimal currentQty)) return;

                string _fromUnitId = ComboUnit.SelectedValue.ToString();
                string _productId = Txtid.Text;

                // Sale type index 0 reads unit_price; any other index reads unit_wprice.
                string _Getquery = $@"
        SELECT 
            {(_ucSales.ComboSaleType.SelectedIndex == 0 ? "unit_price" : "unit_wprice")} AS price,
            conversion_rate 
        FROM unitconversions 
        WHERE product_id = {_productId} AND from_unit_id = {_fromUnitId}";

                System.Data.DataTable dt = SQLHelper.GetMultipleRow(_Getquery);

                // A row means the selected unit is a from-unit, so the cap becomes whole units of
                // stock. Example: stock 30 and rate 12 give maximum 2, and a quantity of 5 is
                // clamped to 2.
                if (dt.Rows.Count > 0)
                {
                    decimal price = dt.Rows[0].Field<decimal>("price");
                    decimal conversionRate = dt.Rows[0].Field<decimal>("conversion_rate");

                    NUDQty.Maximum = Math.Floor(_availableQty / conversionRate);
                    NUDQty.Value = Math.Min(currentQty, NUDQty.Maximum);
                    // "0.##" drops trailing zeros, so 1200.00 shows as "1200".
                    TxtPrice.Text = price.ToString("0.##");
                }
                else
                {
                    // First attempt: Query for price based on product ID and unit ID
                    string query = $@"
        SELECT 
            {(_ucSales.ComboSaleType.SelectedIndex == 0 ? "price" : "w_price")} AS price 
        FROM products 
        WHERE product_id = {_productId} AND unit_id = {_fromUnitId}";

                    // The price is read from the product itself when the selected unit is the
                    // product's own unit.
                    string result = SQLHelper.getData(query);

                    // If no valid result is found, proceed to the second query
                    if (result == "0.00" || string.IsNullOrEmpty(result))
                    {
                        // Here the selected unit is a to-unit, so the per-unit price is unit price
                        // ÷ rate. Example: 1200 ÷ 12 = 100. The cap returns to full stock, which
                        // is already in the product's unit.
                        string fallbackQuery = $@"
            SELECT 
                {(_ucSales.ComboSaleType.SelectedIndex == 0 ? "unit_price" : "unit_wprice")} AS price,
                conversion_rate 
            FROM unitconversions 
            WHERE product_id = {_productId} AND to_unit_id = {_fromUnitId}";

                        // Get price and conversion rate for the new unit
                        System.Data.DataTable fallbackDt = SQLHelper.GetMultipleRow(fallbackQuery);

                        if (fallbackDt.Rows.Count > 0)
                        {
                            decimal price = fallbackDt.Rows[0].Field<decimal>("price");
                            decimal conversionRate = fallbackDt.Rows[0].Field<decimal>("conversion_rate");

                            NUDQty.Maximum = _availableQty;
                            NUDQty.Value = Math.Min(currentQty, NUDQty.Maximum);
                            TxtPrice.Text = (price / conversionRate).ToString("0.##");
                        }
                        else
                        {
                            // If no result from the fallback query, use the default unit
                            NUDQty.Maximum = _availableQty;
                            NUDQty.Value = Math.Min(currentQty, NUDQty.Maximum);
                            // Reverts to the price passed to the constructor.
                            TxtPrice.Text = _OriPrice.ToString("0.##");
                        }
                    }
                    else
                    {
                        // Update UI with the original product unit
                        NUDQty.Maximum = _availableQty;
                        NUDQty.Value = Math.Min(currentQty, NUDQty.Maximum);
                        // The value is shown as getData returned it, without "0.##" formatting.
                        TxtPrice.Text = result;
                    }
                }



            }


        }


    }
}
