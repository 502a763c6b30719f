/*
 * A WPF sales tab that builds a cart of UCSaleItem rows in PnlVoucherContainer from barcode scans
 * or from product and service search dialogs, and keeps the total, discount, tax, delivery, grand
 * total and change boxes in step through chained text and value events. The constructor loads the
 * customer's credit and preferred price tier. Loaded applies the default percentages and payment
 * list, then restores any draft cart saved under SessionId. Unloaded saves the cart as a draft
 * unless _isClosing is set. PreSale and Sale write the sale, its items, FOC rows, comments,
 * credit, payment, discount and service fee in one MySQL transaction, with each item's cost split
 * between the two latest purchase prices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Printing.IndexedProperties;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using Notification.Wpf;
using Notification.Wpf.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.Properties;


namespace ZaltaLio.UC.Sales
{
    /// <summary>
    /// Interaction logic for UCSalePage.xaml
    /// </summary>
    public partial class UCSalePage : UserControl
    {
        NotificationPosition NotificationPosition = NotificationPosition.TopRight;
        /// <summary>
        /// Customer id for this tab; 0 means no registered customer, in which case Sale stores a
        /// null customer_id, skips the payment and preferred-price updates, and PreSale refuses a
        /// credit sale.
        /// </summary>
        public int _cusId;
        private NotificationManager _notificationManager = new NotificationManager();
        /// <summary>
        /// Owning sales container; DeleteTabContaining(this) on it removes this page's tab after a
        /// completed sale or a close.
        /// </summary>
        private UCSalesNew _ucSale;
        /// <summary>
        /// Key under which DraftCartManager stores, restores and clears this tab's unsold cart.
        /// </summary>
        public string SessionId { get; private set; }
        private DataTable _draftCartTable = null;

        /// <summary>
        /// Set just before the tab is removed, so UserControl_Unloaded does not save a draft of a
        /// cart that was sold or discarded.
        /// </summary>
        private bool _isClosing = false;

        /// <summary>
        /// Bound to Ctrl+M in the constructor; running it shows the latest purchase price of the
        /// last row in the cart.
        /// </summary>
        public static readonly RoutedCommand SecretCommand = new RoutedCommand();
        /// <summary>
        /// _cusId is assigned before LoadPrevCredit because that query filters on it. Invoice
        /// printing after a sale starts enabled through CheckVoucher.
        /// </summary>
        public UCSalePage(int cusId, UCSalesNew ucSale, string sessionId)
        {
            InitializeComponent();
            SessionId = sessionId;
            this.CommandBindings.Add(new CommandBinding(SecretCommand, ExecuteSecretCommand));
            this.InputBindings.Add(new KeyBinding(SecretCommand, Key.M, ModifierKeys.Control));
            _notificationManager = new NotificationManager();
            _cusId = cusId;
            CheckVoucher.IsChecked = true;
            TxtBarcode.Focus();
            LoadPrevCredit();
            _ucSale = ucSale;
        }
        /// <summary>
        /// Snapshots the cart for draft storage, one row per UCSaleItem in panel order; other
        /// children of the panel are skipped. The column names match what RestoreCartFromDataTable
        /// reads back. Each row resolves its unit and FOC unit names to ids through
        /// SQLHelper.GetUnitId, so every row costs two lookups, and a non-numeric Txtid or TxtPrice
        /// makes Convert throw.
        /// </summary>
        public DataTable GetCurrentCartAsDataTable()
        {
            var table = new DataTable();
            table.Columns.Add("product_id", typeof(int));
            table.Columns.Add("product_name", typeof(string));
            table.Columns.Add("quantity", typeof(decimal));
            table.Columns.Add("unit_name", typeof(string));
            table.Columns.Add("unit_id", typeof(int));
            table.Columns.Add("price", typeof(decimal));
            table.Columns.Add("foc_quantity", typeof(decimal));
            table.Columns.Add("foc_unit_name", typeof(string));
            table.Columns.Add("foc_unit_id", typeof(int));

            foreach (var child in PnlVoucherContainer.Children)
            {
                if (child is UCSaleItem item)
                {
                    int productId = Convert.ToInt32(item.Txtid.Text);
                    string productName = item.TxtName.Text;
                    decimal qty = item.NUDQty.Value;
                    string unitName = item.ComboUnit.Text;
                    int unitId = SQLHelper.GetUnitId(unitName);
                    decimal price = Convert.ToDecimal(item.TxtPrice.Text);
                    decimal focQty = item.NUDFOC.Value;
                    string focUnitName = item.ComboFOCUnit.Text;
                    int focUnitId = SQLHelper.GetUnitId(focUnitName);

                    table.Rows.Add(productId, productName, qty, unitName, unitId, price, focQty, focUnitName, focUnitId);
                }
            }
            return table;
        }
        /// <summary>
        /// Replaces the cart with the rows of a saved table, then recomputes serials and totals. A
        /// null or empty table returns at once and leaves the current cart as it is.
        /// </summary>
        public void RestoreCartFromDataTable(DataTable cartTable)
        {
            if (cartTable == null || cartTable.Rows.Count == 0)
                return;

            // Remove all existing UCSaleItem controls, keeping the header row
            for (int i = PnlVoucherContainer.Children.Count - 1; i >= 0; i--)
            {
                if (PnlVoucherContainer.Children[i] is UCSaleItem)
                {
                    PnlVoucherContainer.Children.RemoveAt(i);
                }
            }

            // Rebuild the UI
            foreach (DataRow row in cartTable.Rows)
            {
                int productId = Convert.ToInt32(row["product_id"]);
                string productName = row["product_name"].ToString();
                // The constructor takes the quantity as an int, so a stored decimal such as 2.5
                // becomes 2 through Convert.ToInt32's round-to-even.
                int qty = Convert.ToInt32(row["quantity"]);
                string unit = row["unit_name"].ToString();
                decimal price = Convert.ToDecimal(row["price"]);
                string focUnit = row["foc_unit_name"].ToString();
                decimal focQty = Convert.ToDecimal(row["foc_quantity"]);

                // The index passed here is only a starting serial; SetSerialAndGenerateVoucher
                // below rewrites every TxtNo.
                UCSaleItem item = new UCSaleItem(this, PnlVoucherContainer.Children.Count, productId, productName, qty, unit, price);

                // Restore FOC fields
                item.NUDFOC.Value = focQty;
                // The FOC unit is selected by its stored name, not by the saved foc_unit_id.
                item.ComboFOCUnit.SelectedItem = focUnit;

                PnlVoucherContainer.Children.Add(item);
            }

            // Update serials, totals, and computed fields
            SetSerialAndGenerateVoucher();
        }
        private void ExecuteSecretCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ShowLatestAddedProductPrice();
        }
        /// <summary>
        /// Fills the previous-credit box and picks the price tier in ComboSaleType from the
        /// customer row. AddToCart maps the tier index to a price column: 0 is price, 1 is w_price,
        /// and anything else is w2_price. Sale writes the chosen index back to preferred_price. If
        /// no row is found, both controls keep their defaults.
        /// </summary>
        private void LoadPrevCredit()
        {
            string query = "SELECT customer_credit, preferred_price FROM customers WHERE customer_id =@cusID";
            DataTable dt = SQLHelper.GetMultipleData(query, "@cusID", $"{_cusId}");
            if (dt.Rows.Count > 0)
            {
                TxtPrevCredit.Text = dt.Rows[0]["customer_credit"].ToString();
                ComboSaleType.SelectedIndex = Convert.ToInt16(dt.Rows[0]["preferred_price"]);
            }
        }


        /// <summary>
        /// Runs each time the control is loaded. Because RestoreCartFromDataTable first removes
        /// existing item rows, restoring a draft again does not duplicate items. The percentage
        /// settings are cast to decimal because the numeric boxes hold decimals.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TxtDiscountPercent.Value = (decimal)Settings.Default.Discount;
            TxtTaxPercent.Value = (decimal)Settings.Default.Tax;
            ComboLoad();
            TxtBarcode.Focus();
            // Draft Load
            if (DraftCartManager.HasDraft(SessionId))
            {
                var draftDt = DraftCartManager.LoadDraft(SessionId);
                RestoreCartFromDataTable(draftDt);
            }
        }
        /// <summary>
        /// The selected text of this fixed list is stored as sales.payment_type by Sale; index 0 is
        /// the default.
        /// </summary>
        private void ComboLoad()
        {
            string[] paymentOptions = new string[]
                                        {
                                        "Cash", "KPay", "KBZ-MBanking", "Wave", "AYA Pay","AYA Banking","CB Pay","Yoma Pay","Citizen Pay"
                                        };
            ComboPayments.ItemsSource = paymentOptions;
            ComboPayments.SelectedIndex = 0;

        }
        /// <summary>
        /// Rows for the customparameters table; AddComment reads the columns id and body from each
        /// row.
        /// </summary>
        public DataTable commentDT = new DataTable();
        /// <summary>
        /// Inserts one customparameters row per commentDT row under the given sale id. A zero row
        /// count throws only when a transaction is supplied, which makes Sale roll back the whole
        /// sale.
        /// </summary>
        private void AddComment(int saleid, MySqlTransaction tran = null)
        {
            string query = "INSERT INTO customparameters (sale_id, product_id, parameter_body) VALUES (@saleid,@productid,@body)";
            string[] para = { "@saleid", "@productid", "@body" };
            foreach (DataRow row in commentDT.Rows)
            {
                object[] value = { saleid, row["id"], row["body"] };
                // Use the provided transaction
                int rowAffected = SQLHelper.InsertAndUpdateQuery(query, para, value, tran);
                if (rowAffected == 0 && tran != null)
                {
                    throw new Exception("Failed to insert comment.");
                }
            }
        }
        /// <summary>
        /// Only in barcode mode is input limited to ASCII letters and digits; name and service
        /// searches accept any text.
        /// </summary>
        private void TxtBarcode_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (RBBarcode.IsChecked == true)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9]*$");
                if (!regex.IsMatch(e.Text))
                {
                    e.Handled = true;
                }

            }
        }

        /// <summary>
        /// Only the first character of the typed text is checked; control characters and digits
        /// pass, and everything else is rejected.
        /// </summary>
        private void TxtBQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The null check skips calls raised while InitializeComponent is still creating later
        /// controls. The grand total is computed from the percent boxes. For example, total 1000,
        /// discount 5%, tax 5% and delivery 0 gives 1000 + 0 - 50 + 50 = 1000.
        /// </summary>
        private void TxtTotal_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TxtDiscountPercent != null)
            {
                decimal discount = Convert.ToDecimal(TxtTotal.Text) * TxtDiscountPercent.Value / 100;
                decimal tax = Convert.ToDecimal(TxtTotal.Text) * TxtTaxPercent.Value / 100;
                // Grand total = total + delivery - discount + tax, using the current percent
                // values.
                TxtGrandTotal.Text = (Convert.ToDecimal(TxtTotal.Text) + decimal.Parse(TxtDeli.Text) - discount + tax).ToString();
            }
        }

        /// <summary>
        /// Reformats the discount with UIHelper.StringtoMoney when focus leaves; the "Invalid
        /// number format" sentinel leaves the typed text unchanged.
        /// </summary>
        private void TxtDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            string input = TxtDiscount.Text;  // Double price in string      
            // Convert the double to English format
            string convertedText = Classes.UIHelper.StringtoMoney(input);

            if (convertedText != "Invalid number format")
            {
                TxtDiscount.Text = convertedText;
            }
        }
        private void TxtDiscount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Recomputes the grand total from the absolute amounts in the four boxes rather than from
        /// percents. Blank boxes count as 0 and spaces are removed. For example, delivery 2000 +
        /// total 10000 - discount 500 + tax 0 gives "11500.00". Text that cannot be parsed puts
        /// "Invalid Input" in the grand total instead.
        /// </summary>
        private void TxtDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TxtDiscount != null && TxtDeli != null && TxtGrandTotal != null)
            {
                try
                {
                    decimal discountValue = string.IsNullOrWhiteSpace(TxtDiscount.Text) ? 0 : Convert.ToDecimal(TxtDiscount.Text.Replace(" ", "").Trim());
                    decimal deliveryValue = string.IsNullOrWhiteSpace(TxtDeli.Text) ? 0 : Convert.ToDecimal(TxtDeli.Text.Replace(" ", "").Trim());
                    decimal totalValue = string.IsNullOrWhiteSpace(TxtTotal.Text) ? 0 : Convert.ToDecimal(TxtTotal.Text.Replace(" ", "").Trim());
                    decimal taxValue = string.IsNullOrWhiteSpace(TxtTax.Text) ? 0 : Convert.ToDecimal(TxtTax.Text.Replace(" ", "").Trim());

                    // Grand Total = Delivery + Total - Discount + Tax
                    TxtGrandTotal.Text = (deliveryValue + totalValue - discountValue + taxValue).ToString("F2");
                }
                catch (FormatException)
                {
                    TxtGrandTotal.Text = "Invalid Input";
                }
            }
        }

        private void TxtDeli_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void TxtDeli_LostFocus(object sender, RoutedEventArgs e)
        {
            string input = TxtDeli.Text;  // Double price in string      
            // Convert the double to English format
            string convertedText = Classes.UIHelper.StringtoMoney(input);

            if (convertedText != "Invalid number format")
            {
                TxtDeli.Text = convertedText;
            }
        }

        /// <summary>
        /// Assigning Text inside this handler would raise TextChanged again, so the handler is
        /// detached while the text is rewritten. The caret position is saved because setting Text
        /// moves it. After that, the grand total is recomputed the same way as in
        /// TxtDiscount_TextChanged.
        /// </summary>
        private void TxtDeli_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily disable the TextChanged event to prevent recursion
            TxtDeli.TextChanged -= TxtDeli_TextChanged;

            // Convert the input text to English numerals
            int pos = TxtDeli.SelectionStart;
            TxtDeli.Text = Classes.UIHelper.ConvertUnicodeToEnglish(TxtDeli.Text);
            TxtDeli.SelectionStart = pos;

            // Re-enable the TextChanged event after modifying the text
            TxtDeli.TextChanged += TxtDeli_TextChanged;

            // Same grand-total formula as TxtDiscount_TextChanged, so a change in delivery updates
            // the grand total at once.
            if (TxtDiscount != null && TxtDeli != null && TxtGrandTotal != null)
            {
                try
                {
                    decimal discountValue = string.IsNullOrWhiteSpace(TxtDiscount.Text) ? 0 : Convert.ToDecimal(TxtDiscount.Text.Replace(" ", "").Trim());
                    decimal deliveryValue = string.IsNullOrWhiteSpace(TxtDeli.Text) ? 0 : Convert.ToDecimal(TxtDeli.Text.Replace(" ", "").Trim());
                    decimal totalValue = string.IsNullOrWhiteSpace(TxtTotal.Text) ? 0 : Convert.ToDecimal(TxtTotal.Text.Replace(" ", "").Trim());
                    decimal taxValue = string.IsNullOrWhiteSpace(TxtTax.Text) ? 0 : Convert.ToDecimal(TxtTax.Text.Replace(" ", "").Trim());

                    // Grand Total = Delivery + Total - Discount + Tax
                    TxtGrandTotal.Text = (deliveryValue + totalValue - discountValue + taxValue).ToString("F2");
                }
                catch (FormatException)
                {
                    TxtGrandTotal.Text = "Invalid Input";
                }
            }
        }
        /// <summary>
        /// Same reformatting as TxtDiscount_LostFocus; invalid text is left as typed.
        /// </summary>
        private void TxtPaid_LostFocus(object sender, RoutedEventArgs e)
        {
            string input = TxtPaid.Text;  // Double price in string      
            // Convert the double to English format
            string convertedText = Classes.UIHelper.StringtoMoney(input);

            if (convertedText != "Invalid number format")
            {
                TxtPaid.Text = convertedText;
            }
        }
        /// <summary>
        /// A space is rejected at key level here, separate from the character filter in
        /// TxtPaid_PreviewTextInput.
        /// </summary>
        private void TxtPaid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        private void TxtPaid_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
            }
        }

        private void TxtChange_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void CheckVoucher_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// An empty paid box becomes "0" before any parsing. ChangeFormatAndChangeCal runs after
        /// this handler is reattached, so its own Text assignment raises this handler again in a
        /// nested call before the change is computed. Change is paid minus grand total when paid is
        /// larger, otherwise 0.00. For example, paid 12000 and grand total 11500 gives "500.00".
        /// </summary>
        private void TxtPaid_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily disable the TextChanged event to prevent recursion
            TxtPaid.TextChanged -= TxtPaid_TextChanged;

            // Convert the input text to English numerals
            int pos = TxtPaid.SelectionStart;
            TxtPaid.Text = string.IsNullOrWhiteSpace(TxtPaid.Text) ? "0" : Classes.UIHelper.ConvertUnicodeToEnglish(TxtPaid.Text);
            TxtPaid.SelectionStart = pos;

            // Re-enable the TextChanged event after modifying the text
            TxtPaid.TextChanged += TxtPaid_TextChanged;

            ChangeFormatAndChangeCal();
            // Ensure TxtChange is initialized
            if (TxtChange == null)
            {
                Console.WriteLine("TxtChange is null. Ensure it is properly initialized in XAML.");
            }
            else if (!string.IsNullOrWhiteSpace(TxtPaid.Text) && !string.IsNullOrWhiteSpace(TxtGrandTotal.Text))
            {
                // Check if both TxtGrandTotal and TxtPaid are initialized
                if (TxtGrandTotal != null && TxtPaid != null)
                {
                    try
                    {
                        decimal paid = Convert.ToDecimal(TxtPaid.Text.Replace(" ", "").Trim());
                        decimal grandTotal = Convert.ToDecimal(TxtGrandTotal.Text.Replace(" ", "").Trim());

                        if (paid > grandTotal)
                        {
                            TxtChange.Text = (paid - grandTotal).ToString("F2");
                        }
                        else
                        {
                            TxtChange.Text = "0.00";
                        }
                    }
                    catch (FormatException)
                    {
                        TxtChange.Text = "Invalid Input";
                    }
                    catch (Exception ex)
                    {
                        TxtChange.Text = "Error: " + ex.Message;
                    }
                }
            }
            else
            {
                TxtChange.Text = "0.00";
            }
        }
        /// <summary>
        /// Reformats the paid amount as money and places the caret before the last three
        /// characters, so further typing goes into the whole-number part. For example, "1500.00"
        /// puts the caret at index 4. Sentinel or empty text is left alone.
        /// </summary>
        private void ChangeFormatAndChangeCal()
        {
            if (TxtPaid.Text != string.Empty)
            {
                string input = TxtPaid.Text;  // Double price in string      
                // Convert the double to English format
                string convertedText = Classes.UIHelper.StringtoMoney(input);

                if (convertedText != "Invalid number format")
                {
                    TxtPaid.Text = convertedText;
                    // Move the caret to the position before ".00"
                    TxtPaid.SelectionStart = TxtPaid.Text.Length - 3; // 3 corresponds to the length of ".00"
                }
            }

        }

        /// <summary>
        /// Enter in the quantity box adds to the cart just as Enter in the search box does.
        /// </summary>
        private void TxtBQty_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddToCart();
            }
        }
        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AddToCart();
            }
        }
        /// <summary>
        /// Adds to the cart according to the selected mode. Barcode mode looks up the product by
        /// code and adds it or bumps its quantity directly. Name mode and service mode open a modal
        /// picker with the search results; the picker receives this page. In every mode the search
        /// box is cleared and the suggestion popup is closed afterwards. Nothing happens on empty
        /// input.
        /// </summary>
        private async void AddToCart()
        {
            if (TxtBarcode.Text != string.Empty)
            {
                DataTable dt = new DataTable();
                string qry = string.Empty;

                if (RBBarcode.IsChecked == true)//Scanner Input Check
                {
                    qry = "SELECT products.product_id, products.name, units.unit_name, products.price, products.w_price,products.w2_price FROM products INNER JOIN units ON products.unit_id = units.unit_id WHERE products.product_code = @pcode";
                    dt = SQLHelper.GetMultipleData(qry, "@pcode", TxtBarcode.Text);
                    if (dt.Rows.Count != 0)//if this item exist check and enough to sale
                    {
                        // The stock check uses the quantity of the oldest inventory row that still
                        // has positive quantity, not the sum over all rows.
                        string recentQtyQry = $@"SELECT quantity 
                                            FROM inventory 
                                            WHERE product_id = {dt.Rows[0][0]} AND quantity > 0 ORDER BY inventory_id ASC                                          
                                            LIMIT 1;
                                            ";
                        decimal recentQty = Convert.ToDecimal(SQLHelper.getData(recentQtyQry));
                        if (recentQty > 0)
                        {
                            string productid = dt.Rows[0][0].ToString();
                            bool productExists = false;
                            // A product already in the cart gets its quantity raised by 1 instead
                            // of a second row.
                            foreach (var child in PnlVoucherContainer.Children) // add 1to exist Qty
                            {
                                if (child is UCSaleItem uCSaleItem) // Ensure it is an item (UCSaleItem)
                                {
                                    if (uCSaleItem.Txtid.Text == productid)
                                    {
                                        uCSaleItem.NUDQty.Value++;
                                        productExists = true;
                                        break;
                                    }
                                }
                            }
                            if (!productExists)
                            {
                                string price = string.Empty;
                                // Price tier from ComboSaleType: index 0 reads column 3 (price), 1
                                // reads column 4 (w_price), and any other index reads column 5
                                // (w2_price).
                                if (ComboSaleType.SelectedIndex == 0)
                                {
                                    price = dt.Rows[0][3].ToString();
                                }
                                else if (ComboSaleType.SelectedIndex == 1)
                                {
                                    price = dt.Rows[0][4].ToString();
                                }
                                else
                                {
                                    price = dt.Rows[0][5].ToString();
                                }
                                UCSaleItem item = new UCSaleItem(this, PnlVoucherContainer.Children.Count - 1, Convert.ToInt32(dt.Rows[0][0]), dt.Rows[0][1].ToString(),
                                    1, dt.Rows[0][2].ToString(), Convert.ToDecimal(price));
                                PnlVoucherContainer.Children.Add(item);
                            }
                            // Renumbers rows and recomputes totals for both the new-row and the
                            // bumped-quantity case.
                            SetSerialAndGenerateVoucher();
                            // Below 5 in stock, the notification is a warning; otherwise it is
                            // informational. Both show the same quantity.
                            if (recentQty < 5)
                            {
                                _notificationManager.Show("လက်ကျန်လျော့နည်းနေပါသည်", "လက်ကျန်အရေအတွက်" + recentQty.ToString(),
                                    type: NotificationType.Warning, areaName: "WindowArea");
                            }
                            else
                            {
                                _notificationManager.Show("ရောင်းနိုင်သောအရေအတွက်", recentQty.ToString(),
                                    type: NotificationType.Information, areaName: "WindowArea");
                            }
                        }
                        else
                        {
                            _notificationManager.Show("Error", "ပစ္စည်းလက်ကျန်မရှိပါ။",
                         type: NotificationType.Error, areaName: "WindowArea");
                        }
                    }
                    else
                    {
                        _notificationManager.Show("Error", "ထည့်သွင်းသည့် ကုန်ပစ္စည်းမရှိပါ",
                       type: NotificationType.Error, areaName: "");
                    }
                }
                else if (RBName.IsChecked == true)
                {
                    // Fetch the unit-specific price and quantity
                    qry = "SELECT p.product_id, p.name, i.quantity, u.unit_name, " +
                          "COALESCE(uc.unit_price, p.price) AS price, COALESCE(uc.unit_wprice, p.w_price) AS w_price , COALESCE(uc.unit_w2price, p.w2_price) AS w2_price " +
                          "FROM inventory i " +
                          "JOIN products p ON p.product_id = i.product_id " +
                          "JOIN units u ON i.unit_id = u.unit_id " +
                          "LEFT JOIN unitconversions uc ON uc.product_id = p.product_id AND uc.from_unit_id = i.unit_id " +
                          "WHERE p.name LIKE CONCAT('%', @name, '%') AND p.type = 'product';";

                    dt = SQLHelper.GetMultipleData(qry, "@name", TxtBarcode.Text);
                    // The window reads rows in DGFill's layout, with "No" at index 0.
                    dt.Columns.Add("No", typeof(int)).SetOrdinal(0);
                    FrmCartAddProduct _cart = new FrmCartAddProduct(this, dt);
                    _cart.ShowDialog();
                }
                else
                {
                    qry = "SELECT * FROM products WHERE name LIKE CONCAT('%', @name, '%') AND products.type = 'service'";
                    string searchText = TxtBarcode.Text;
                    // The text is copied to searchText first because the worker thread started by
                    // Task.Run must not read WPF controls.
                    dt = await Task.Run(() => SQLHelper.GetMultipleData(qry, "@name", searchText));
                    dt.Columns.Add("No", typeof(int)).SetOrdinal(0);
                    FormCartAddService _cart = new FormCartAddService(this, dt);
                    _cart.ShowDialog();
                }
                TxtBarcode.Clear();
                SuggestionsPopup.IsOpen = false;
            }

        }

        private void RBName_Checked(object sender, RoutedEventArgs e)
        {
            _notificationManager.Show("ရောင်းချခြင်း", "ပစ္စည်းအမည်ဖြင့်ရောင်းမည်",
                type: NotificationType.Notification, areaName: "");
            TxtBarcode.Focus();
        }

        private void RBBarcode_Checked(object sender, RoutedEventArgs e)
        {
            _notificationManager.Show("ရောင်းချခြင်း", "Barcode Scanner ဖြင့်ရောင်းမည်",
                type: NotificationType.Notification, areaName: "");
            TxtBarcode?.Focus();

        }

        /// <summary>
        /// More than one child is required; the panel holds a non-item row besides the items, so
        /// this means at least one item.
        /// </summary>
        private void BtnSale_Click(object sender, RoutedEventArgs e)
        {
            if (PnlVoucherContainer.Children.Count > 1)
            {
                PreSale();
            }
        }

        /// <summary>
        /// Shows the newest purchase price, taken as the highest purchase_order_item_id, for the
        /// last row's product and unit. Nothing is shown when the last child is not a UCSaleItem.
        /// Query errors are reported in a message box.
        /// </summary>
        private void ShowLatestAddedProductPrice()
        {
            if (PnlVoucherContainer.Children.Count == 0)
            {
                MessageBox.Show("No products added yet.");
                return;
            }

            // Get the last added product control
            UIElement lastElement = PnlVoucherContainer.Children[PnlVoucherContainer.Children.Count - 1];

            if (lastElement is UCSaleItem product)
            {
                try
                {
                    int productId = Convert.ToInt32(product.Txtid.Text);
                    int unitId = SQLHelper.GetUnitId(product.ComboUnit.Text);

                    string query = $@"
                SELECT unit_price
                FROM purchaseorderitems
                WHERE product_id = {productId} AND unit_id = {unitId}
                ORDER BY purchase_order_item_id DESC
                LIMIT 1";

                    string result = SQLHelper.getData(query);
                    if (!string.IsNullOrEmpty(result))
                    {
                        decimal purchasePrice = Convert.ToDecimal(result);
                        MessageBox.Show($"Latest purchase price: {purchasePrice:N2}");
                    }
                    else
                    {
                        MessageBox.Show("No purchase price found for this product/unit.");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error fetching latest purchase price: " + ex.Message);
                }
            }
        }



        /// <summary>
        /// Chooses the sale status. If paid is at least the grand total, the sale is "Paid".
        /// Otherwise, after a Yes confirmation, it becomes a "Pending" credit sale, which needs a
        /// registered customer. For example, grand total 11500 with 10000 paid asks for
        /// confirmation and later adds 1500 to customer_credit.
        /// </summary>
        private void PreSale()
        {
            if (Convert.ToDecimal(TxtGrandTotal.Text) <= Convert.ToDecimal(TxtPaid.Text))
            {
                Sale("Paid");
            }
            else
            {
                MessageBoxResult result = MessageBox.Show("အကြွေးစာရင်းသွင်းမည်မှာသေချာပါသလား?", "Credit Sale?",
                                                   MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    if (_cusId != 0)
                    {
                        Sale("Pending");
                    }
                    else
                    {
                        _notificationManager.Show("Error", "Customer မှတ်ပုံတင်ထားခြင်းမရှိပါ။",
                        type: NotificationType.Error, areaName: "");
                    }
                }
            }
        }
        /// <summary>
        /// Writes the whole sale on one connection and transaction; any exception rolls everything
        /// back and leaves the tab open with its cart. The order is: sales row, new sale id,
        /// per-item saleitems and focsales rows, comments, credit, payment and preferred price,
        /// discount, service fee. After the commit, the invoice is printed if requested, the draft
        /// is cleared and the tab is removed.
        /// </summary>
        private void Sale(string status)
        {
            if (string.IsNullOrEmpty(status)) return;

            // Open this UserControl's dedicated connection
            using (MySqlConnection connection = new MySqlConnection(SQLHelper.conString))
            {
                connection.Open();
                using (MySqlTransaction tran = connection.BeginTransaction())
                {
                    try
                    {
                        // -------- Insert into sales table --------
                        string query = @"
                    INSERT INTO sales (user_id, customer_id, total_amount, sale_date, payment_type, status)
                    VALUES (@userid, @cusid, @total, @date, @type, @status)";
                        string[] para = { "@userid", "@cusid", "@total", "@date", "@type", "@status" };
                        // A customer id of 0 is stored as SQL NULL; the total is the grand total
                        // converted by UIHelper.MoneyToString.
                        object[] value =
                        {
                    ZaltaLio.Classes.Variables.userID,
                    _cusId == 0 ? null : (int?)_cusId,
                    UIHelper.MoneyToString(TxtGrandTotal.Text),
                    DateTime.Now,
                    ComboPayments.Text,
                    status
                };

                        int rowAffected = SQLHelper.InsertAndUpdateQuery(query, para, value, tran);
                        if (rowAffected == 0) throw new Exception("Failed to insert sale");

                        // The sale_id this connection just inserted, not the newest row of another terminal
                        string lastidQry = "SELECT LAST_INSERT_ID()";
                        string outputid = SQLHelper.getData(lastidQry, tran);
                        if (string.IsNullOrEmpty(outputid)) throw new Exception("Unable to get last sale_id");
                        int lastid = Convert.ToInt32(outputid);

                        // -------- Sale Items --------
                        string saleitemQry = @"
                    INSERT INTO saleitems (sale_id, product_id, quantity, unit_id, purchase_price, price)
                    VALUES (@saleid, @productid, @qty, @unit, @pprice, @price)";
                        string[] saleitemPara = { "@saleid", "@productid", "@qty", "@unit", "@pprice", "@price" };

                        // Cache product types and old stock totals per product
                        var productTypeCache = new Dictionary<int, string>();
                        var productOldTotalCache = new Dictionary<int, decimal>();

                        // First pass: fills both caches before any saleitems row of this sale
                        // exists. The old sold totals therefore count only earlier sales, and a
                        // product on two cart rows reuses the same figure.
                        foreach (UCSaleItem outer in PnlVoucherContainer.Children.OfType<UCSaleItem>())
                        {
                            int productId = Convert.ToInt32(outer.Txtid.Text);

                            // Cache product type
                            if (!productTypeCache.ContainsKey(productId))
                            {
                                string typeQuery = $"SELECT type FROM products WHERE product_id = {productId}";
                                productTypeCache[productId] = SQLHelper.getData(typeQuery);
                            }

                            // Cache old stock total
                            if (!productOldTotalCache.ContainsKey(productId))
                            {
                                // Sums sold quantities of the product over all sales that are not
                                // cancelled, regardless of the unit each line was sold in.
                                string oldTotalQuery = $@"
                                SELECT COALESCE(SUM(si.quantity),0)
                                FROM saleitems si
                                JOIN sales s ON si.sale_id = s.sale_id
                                WHERE si.product_id = {productId} AND s.status != 'Cancelled'";
                                string outputOldTotal = SQLHelper.getData(oldTotalQuery, tran);
                                productOldTotalCache[productId] = string.IsNullOrEmpty(outputOldTotal) ? 0 :
                                                                Convert.ToDecimal(outputOldTotal);
                            }
                        }

                        // Process sale items
                        foreach (var child in PnlVoucherContainer.Children)
                        {
                            if (!(child is UCSaleItem outer)) continue;

                            int productId = Convert.ToInt32(outer.Txtid.Text);
                            int unitId = SQLHelper.GetUnitId(outer.ComboUnit.Text);
                            int focUnitId = SQLHelper.GetUnitId(outer.ComboFOCUnit.Text);

                            // This lookup always hits because the first pass cached every cart
                            // product.
                            string productType = productTypeCache[productId];

                            // Handle services
                            if (productType == "service")
                            {
                                // A service line stores the charged quantity (quantity minus FOC)
                                // with a purchase price of 0.
                                object[] saleitemValue = {
                            lastid,
                            productId,
                            outer.NUDQty.Value - outer.NUDFOC.Value,
                            unitId,
                            0,
                            UIHelper.MoneyToString(outer.TxtPrice.Text)
                        };

                                int insertServiceItem = SQLHelper.InsertAndUpdateQuery(saleitemQry, saleitemPara, saleitemValue, tran);
                                if (insertServiceItem == 0) throw new Exception("Failed to insert service sale item");

                                // FOC sales for services
                                if (outer.NUDFOC.Value > 0)
                                {
                                    string focSalesQry = @"
                                INSERT INTO focsales (sale_id, product_id, quantity, unit_id, purchase_price)
                                VALUES (@saleid, @productid, @qty, @unit, @pprice)";
                                    string[] focSalesPara = { "@saleid", "@productid", "@qty", "@unit", "@pprice" };
                                    object[] focSalesValue = { lastid, productId, outer.NUDFOC.Value, focUnitId, 0 };
                                    SQLHelper.InsertAndUpdateQuery(focSalesQry, focSalesPara, focSalesValue, tran);
                                }
                                continue;
                            }

                            // Handle regular products
                            // Get latest 2 purchase prices
                            decimal latestPrice = 0, secondLatestPrice = 0;
                            // The two newest purchase prices for this product in the selling unit.
                            DataTable priceHistory = SQLHelper.GetMultipleRow(
                                $@"
                                        SELECT unit_price, unit_id
                                        FROM purchaseorderitems
                                        WHERE product_id = {productId} AND unit_id = {unitId}
                                        ORDER BY purchase_order_item_id DESC
                                        LIMIT 2"
                            );

                            if (priceHistory.Rows.Count > 0)
                            {
                                List<decimal> recentPrices = priceHistory.AsEnumerable()
                                                            .Select(r => r.Field<decimal>("unit_price"))
                                                            .ToList();
                                // With only one purchase row, the old and new costs are the same
                                // price.
                                secondLatestPrice = recentPrices.Count > 1 ? recentPrices[1] : recentPrices[0];
                                latestPrice = recentPrices[0];
                            }
                            else
                            {
                                // fallback: get latest purchase order item for this product and convert
                                DataTable latestPurchaseDt = SQLHelper.GetMultipleRow(
                                    $@"
                                                                SELECT poi.unit_price, poi.unit_id
                                                                FROM purchaseorderitems poi
                                                                WHERE poi.product_id = {productId}
                                                                ORDER BY poi.purchase_order_item_id DESC
                                                                LIMIT 2",
                                                                null
                                );

                                if (latestPurchaseDt.Rows.Count > 0)
                                {
                                    int purchaseUnitId = Convert.ToInt32(latestPurchaseDt.Rows[0]["unit_id"]);
                                    decimal purchaseUnitPrice = Convert.ToDecimal(latestPurchaseDt.Rows[0]["unit_price"]);

                                    decimal conversionRate = GetUnitConversionRate(productId, purchaseUnitId, unitId, null);
                                    if (conversionRate > 0)
                                    {
                                        latestPrice = purchaseUnitPrice / conversionRate;

                                        // check for second latest if exists
                                        if (latestPurchaseDt.Rows.Count > 1)
                                        {
                                            int purchaseUnitId2 = Convert.ToInt32(latestPurchaseDt.Rows[1]["unit_id"]);
                                            decimal purchaseUnitPrice2 = Convert.ToDecimal(latestPurchaseDt.Rows[1]["unit_price"]);
                                            decimal conversionRate2 = GetUnitConversionRate(productId, purchaseUnitId2, unitId, tran);
                                            secondLatestPrice = conversionRate2 > 0 ? purchaseUnitPrice2 / conversionRate2 : latestPrice;
                                        }
                                        else
                                        {
                                            secondLatestPrice = latestPrice;
                                        }
                                    }
                                    else
                                    {
                                        // fallback to base unit price
                                        latestPrice = purchaseUnitPrice;
                                        // With no conversion rate, the purchase-unit prices are
                                        // used unchanged.
                                        secondLatestPrice = latestPurchaseDt.Rows.Count > 1 ? Convert.ToDecimal(latestPurchaseDt.Rows[1]["unit_price"]) : purchaseUnitPrice;
                                    }
                                }
                            }

                            // Calculate old stock split
                            decimal oldTotal = productOldTotalCache[productId];
                            // Stock bought at the older price, expressed in the selling unit.
                            decimal oldStockInSellingUnit = CalculateOldStockInSellingUnit(productId, secondLatestPrice, unitId, tran);
                            // Old-price stock minus everything sold so far is what can still be
                            // costed at the older price.
                            decimal remainingOldTotal = oldStockInSellingUnit - oldTotal;

                            // Calculate quantities for each price
                            // The free quantity goes to focsales below, so only the charged part is split.
                            decimal chargedQty = outer.NUDQty.Value - outer.NUDFOC.Value;
                            // The charged quantity is costed at the old price up to the remaining
                            // old stock, never below 0. For example, 100 bought at the old price
                            // with 80 sold leaves 20; a row of 30 with 5 FOC charges 25, so 20 go
                            // at secondLatestPrice and 5 at latestPrice.
                            decimal oldPriceQty = Math.Max(Math.Min(chargedQty, remainingOldTotal), 0);
                            decimal newPriceQty = chargedQty - oldPriceQty;

                            // Insert old price sale item (if any)
                            if (oldPriceQty > 0)
                            {
                                object[] oldSaleItemValue = {
                            lastid,
                            productId,
                            oldPriceQty,
                            unitId,
                            secondLatestPrice,
                            UIHelper.MoneyToString(outer.TxtPrice.Text)
                        };

                                int insertOldItem = SQLHelper.InsertAndUpdateQuery(saleitemQry, saleitemPara, oldSaleItemValue, tran);
                                if (insertOldItem == 0) throw new Exception("Failed to insert old price sale item");
                            }

                            // Insert new price sale item (if any)
                            if (newPriceQty > 0)
                            {
                                object[] newSaleItemValue = {
                            lastid,
                            productId,
                            newPriceQty,
                            unitId,
                            latestPrice,
                            UIHelper.MoneyToString(outer.TxtPrice.Text)
                        };

                                int insertNewItem = SQLHelper.InsertAndUpdateQuery(saleitemQry, saleitemPara, newSaleItemValue, tran);
                                if (insertNewItem == 0) throw new Exception("Failed to insert new price sale item");
                            }

                            // FOC sales
                            if (outer.NUDFOC.Value > 0)
                            {
                                // The FOC cost starts at the latest selling-unit cost. When the
                                // FOC unit differs, the newest purchase price in the FOC unit is
                                // used, or else the selling-unit cost divided by the rate from
                                // selling unit to FOC unit. For example, 12000 with a rate of 12
                                // gives 1000.
                                decimal focPurchasePrice = latestPrice; // default to latest purchase

                                // If FOC unit differs from selling unit, convert
                                if (unitId != focUnitId)
                                {
                                    string focUnitPrice = SQLHelper.getData($@"
                                                SELECT unit_price
                                                FROM purchaseorderitems
                                                WHERE product_id = {productId} AND unit_id = {focUnitId}
                                                ORDER BY purchase_order_item_id DESC
                                                LIMIT 1", null);

                                    if (!string.IsNullOrEmpty(focUnitPrice))
                                    {
                                        focPurchasePrice = Convert.ToDecimal(focUnitPrice);
                                    }
                                    else
                                    {
                                        decimal conversionRate = GetUnitConversionRate(productId, unitId, focUnitId, null);
                                        if (conversionRate > 0) focPurchasePrice = latestPrice / conversionRate;
                                    }
                                }

                                string focSalesQry = @"
                INSERT INTO focsales (sale_id, product_id, quantity, unit_id, purchase_price)
                VALUES (@saleid, @productid, @qty, @unit, @pprice)";
                                string[] focSalesPara = { "@saleid", "@productid", "@qty", "@unit", "@pprice" };
                                object[] focSalesValue = { lastid, productId, outer.NUDFOC.Value, focUnitId, focPurchasePrice };
                                SQLHelper.InsertAndUpdateQuery(focSalesQry, focSalesPara, focSalesValue, tran);
                            }
                        }


                        // Comments, payments etc.
                        AddComment(lastid, tran);

                        // Update customer credit if pending
                        if (status == "Pending")
                        {
                            // Adds the unpaid part to the customer's credit. For example, grand
                            // total 11500 with 10000 paid adds 1500.
                            string updateCustomerCredit = $@"
                        UPDATE customers
                        SET customer_credit = customer_credit + {Convert.ToDecimal(TxtGrandTotal.Text) - Convert.ToDecimal(TxtPaid.Text)}
                        WHERE customer_id = {_cusId}";
                            SQLHelper.ExeQuery(updateCustomerCredit, tran);
                        }

                        // Customer payment and preferred price
                        if (_cusId != 0)
                        {
                            // Records the amount in the paid box as a customer payment linked to
                            // this sale.
                            CustomerPaymentInsert(_cusId, lastid, Convert.ToDecimal(TxtPaid.Text), tran);

                            string cusPrefer = "UPDATE customers SET preferred_price =@pref WHERE customer_id=@cusid";
                            string[] cusPreferPara = { "@pref", "@cusid" };
                            // Stores the tier used now so LoadPrevCredit selects it for this
                            // customer's next sale.
                            object[] cusPreferVal = { ComboSaleType.SelectedIndex, _cusId };
                            SQLHelper.InsertAndUpdateQuery(cusPrefer, cusPreferPara, cusPreferVal, tran);
                        }

                        // Discount & Service Fee
                        DiscountInsert(lastid, tran);
                        ServiceFeeInsert(lastid, tran);

                        // The commit comes before any UI work. The invoice windows receive this
                        // page with mode 1, while showPreview uses mode 0.
                        tran.Commit();
                        _notificationManager.Show("Success", "အရောင်းစာရင်းသွင်းပြီးပါပြီ။",
                            type: NotificationType.Success, areaName: "");

                        // Print invoice if needed
                        if (CheckVoucher.IsChecked == true)
                        {
                            if (Settings.Default.PaperSize.Contains("A4") || Settings.Default.PaperSize.Contains("A5"))
                                new FrmInvoiceA4A5Window(this, 1).ShowDialog();
                            else
                                new FrmInvoiceWindow(this, 1).ShowDialog();
                        }

                        // The flag is set before the tab is removed so UserControl_Unloaded does
                        // not save the sold cart again as a draft.
                        _isClosing = true;
                        DraftCartManager.ClearDraft(SessionId);
                        _ucSale.DeleteTabContaining(this);
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        MessageBox.Show("Sale failed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }




        private void UpdatePreferredPriceForCustomer()
        {

        }
        /// <summary>
        /// Inserts the payment row for the sale. On failure it only shows a notification and does
        /// not throw, so the sale still commits. On success it sets is_migrated on the sale within
        /// the same transaction.
        /// </summary>
        private void CustomerPaymentInsert(int cusId, int lastSaleid, decimal amount, MySqlTransaction tran)
        {
            string qry = @"INSERT INTO customerpayments (customer_id, sale_id, payment_amount, payment_date, payment_comment)
                   VALUES (@cusid, @saleid, @amount, @date, @comment)";
            string[] para = { "@cusid", "@saleid", "@amount", "@date", "@comment" };
            object[] val = { cusId, lastSaleid, amount, DateTime.Now, "Sale Payment" };

            int rowAffected = SQLHelper.InsertAndUpdateQuery(qry, para, val, tran);
            if (rowAffected == 0)
            {
                _notificationManager.Show("Error", "Failed to insert customer payment!",
               type: NotificationType.Error, areaName: "");
            }
            else
            {
                // Mark sale as migrated if customerpayments worked
                string updateSaleQry = "UPDATE sales SET is_migrated = 1 WHERE sale_id = @saleid";
                string[] updatePara = { "@saleid" };
                object[] updateVal = { lastSaleid };
                SQLHelper.InsertAndUpdateQuery(updateSaleQry, updatePara, updateVal, tran);
            }
        }

        /// <summary>
        /// Returns the multiplier from one unit to another for a product, or 0 when no path is
        /// found. Same unit gives 1. A direct unitconversions row is returned as stored. A reverse
        /// row gives its reciprocal, and a reverse rate of 0 or less returns 0 without trying
        /// further. Otherwise both units are converted through the product's base unit. For
        /// example, carton to piece 24 and pack to piece 6 gives 24 / 6 = 4 packs per carton.
        /// </summary>
        private decimal GetUnitConversionRate(int productId, int fromUnitId, int toUnitId, MySqlTransaction tran)
        {
            if (fromUnitId == toUnitId) return 1;

            // Direct conversion
            string directQry = $@"
        SELECT conversion_rate 
        FROM unitconversions 
        WHERE product_id = {productId} 
        AND from_unit_id = {fromUnitId} 
        AND to_unit_id = {toUnitId}";

            string result = SQLHelper.getData(directQry, null);
            if (!string.IsNullOrEmpty(result))
            {
                return Convert.ToDecimal(result);
            }

            // Try reverse conversion
            string reverseQry = $@"
        SELECT conversion_rate 
        FROM unitconversions 
        WHERE product_id = {productId} 
        AND from_unit_id = {toUnitId} 
        AND to_unit_id = {fromUnitId}";

            string reverseResult = SQLHelper.getData(reverseQry, null);
            if (!string.IsNullOrEmpty(reverseResult))
            {
                decimal reverseRate = Convert.ToDecimal(reverseResult);
                if (reverseRate > 0)
                {
                    return 1 / reverseRate;
                }
                return 0;
            }

            // Try converting through base unit (retail unit)
            string baseUnitQry = $@"
        SELECT unit_id FROM products WHERE product_id = {productId}";
            string baseUnitResult = SQLHelper.getData(baseUnitQry, null);

            if (!string.IsNullOrEmpty(baseUnitResult))
            {
                int baseUnitId = Convert.ToInt32(baseUnitResult);

                // Convert fromUnit to base unit, then base unit to toUnit
                string fromToBaseQry = $@"
            SELECT conversion_rate 
            FROM unitconversions 
            WHERE product_id = {productId} 
            AND from_unit_id = {fromUnitId} 
            AND to_unit_id = {baseUnitId}";

                string toBaseQry = $@"
            SELECT conversion_rate 
            FROM unitconversions 
            WHERE product_id = {productId} 
            AND from_unit_id = {toUnitId} 
            AND to_unit_id = {baseUnitId}";

                string rate1 = SQLHelper.getData(fromToBaseQry, null);
                string rate2 = SQLHelper.getData(toBaseQry, null);

                if (!string.IsNullOrEmpty(rate1) && !string.IsNullOrEmpty(rate2))
                {
                    decimal rate1Val = Convert.ToDecimal(rate1);
                    decimal rate2Val = Convert.ToDecimal(rate2);

                    if (rate2Val > 0)
                    {
                        return rate1Val / rate2Val;
                    }
                }
            }

            return 0; // No conversion path found
        }
        /// <summary>
        /// Adds up all purchase lines of the product whose unit price equals oldPrice exactly, each
        /// converted to the selling unit. Lines with no conversion path are skipped. For example,
        /// 10 cartons at a rate of 12 plus 5 pieces in the selling unit give 125.
        /// </summary>
        private decimal CalculateOldStockInSellingUnit(int productId, decimal oldPrice, int sellingUnitId, MySqlTransaction tran)
        {
            DataTable oldPriceDt = SQLHelper.GetMultipleRow($@"
        SELECT poi.quantity, poi.unit_id
        FROM purchaseorderitems poi
        WHERE poi.product_id = {productId} AND poi.unit_price = {oldPrice}", tran);

            decimal total = 0;
            foreach (DataRow row in oldPriceDt.Rows)
            {
                decimal purchaseQty = Convert.ToDecimal(row["quantity"]);
                int purchaseUnitId = Convert.ToInt32(row["unit_id"]);

                // Get conversion rate to selling unit
                decimal conversionRate = GetUnitConversionRate(productId, purchaseUnitId, sellingUnitId, tran);

                if (conversionRate > 0)
                {
                    total += purchaseQty * conversionRate;
                }
                else if (purchaseUnitId == sellingUnitId)
                {
                    // Same unit
                    total += purchaseQty;
                }
                // If no conversion found, skip this record
            }

            return total;
        }
        /// <summary>
        /// The comparison is on the string, so only the exact text "0.00" skips the insert. A zero
        /// row count throws only inside a transaction.
        /// </summary>
        private void DiscountInsert(int saleID, MySqlTransaction tran = null)
        {
            if (TxtDiscount.Text != "0.00")
            {
                string qaery = "INSERT INTO discountfees (sale_id, discount_value) VALUES (@saleid, @disValue)";
                string[] para = { "@saleid", "@disValue" };
                object[] value = { saleID, UIHelper.MoneyToString(TxtDiscount.Text) };

                // Use the provided transaction
                int rowAffected = SQLHelper.InsertAndUpdateQuery(qaery, para, value, tran);
                if (rowAffected == 0 && tran != null)
                {
                    throw new Exception("Failed to insert discount fee.");
                }
            }
        }
        /// <summary>
        /// Stores the delivery box as the service fee under the same rule: the exact text "0.00"
        /// skips it, and a failed insert throws only inside a transaction.
        /// </summary>
        private void ServiceFeeInsert(int saleID, MySqlTransaction tran = null)
        {
            if (TxtDeli.Text != "0.00")
            {
                string qaery = "INSERT INTO servicefees (sale_id, service_value) VALUES (@saleid, @serValue)";
                string[] para = { "@saleid", "@serValue" };
                object[] value = { saleID, UIHelper.MoneyToString(TxtDeli.Text) };

                // Use the provided transaction
                int rowAffected = SQLHelper.InsertAndUpdateQuery(qaery, para, value, tran);
                if (rowAffected == 0 && tran != null)
                {
                    throw new Exception("Failed to insert service fee.");
                }
            }
        }
        /// <summary>
        /// Numbers each item by its index in the panel, so the non-item row before it shifts the
        /// first item to 1. Item totals that parse are summed and reformatted as money; the rest
        /// are skipped. Discount and tax come from the percent boxes. For example, total 10000 with
        /// 5% discount, 0% tax and 2000 delivery gives 10000 - 500 + 0 + 2000 = 11500. Each
        /// assignment raises its box's TextChanged handler, and the final grand-total assignment
        /// overrides the intermediate values those handlers write.
        /// </summary>
        internal void SetSerialAndGenerateVoucher()
        {
            decimal total = 0;
            // Iterate over children in a for loop to get the serial number
            for (int i = 0; i < PnlVoucherContainer.Children.Count; i++)
            {
                var child = PnlVoucherContainer.Children[i];
                if (child is UCSaleItem uCSaleItem)
                {
                    uCSaleItem.TxtNo.Text = i.ToString();  // Set the serial number directly
                    decimal d;
                    if (decimal.TryParse(uCSaleItem.TxtItemTotal.Text, out d))
                    {
                        total += d;
                        uCSaleItem.TxtItemTotal.Text = UIHelper.StringtoMoney(d.ToString());
                    }
                }
            }
            TxtTotal.Text = Classes.UIHelper.StringtoMoney(total.ToString());
            TxtDiscount.Text = Classes.UIHelper.StringtoMoney((total * TxtDiscountPercent.Value / 100).ToString());
            TxtTax.Text = Classes.UIHelper.StringtoMoney((total * TxtTaxPercent.Value / 100).ToString());
            TxtGrandTotal.Text = Classes.UIHelper.StringtoMoney((total + decimal.Parse(TxtDeli.Text) - decimal.Parse(TxtDiscount.Text) + decimal.Parse(TxtTax.Text)).ToString());
        }
        /// <summary>
        /// F3 sells and F2 previews the invoice, both under the same at-least-one-item rule as
        /// BtnSale_Click.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                if (PnlVoucherContainer.Children.Count > 1)
                {
                    PreSale();
                }
            }
            else if (e.Key == Key.F2)
            {
                if (PnlVoucherContainer.Children.Count > 1)
                {
                    showPreview();
                }
            }
        }

        /// <summary>
        /// Closing discards the cart: the flag stops UserControl_Unloaded from saving it as a
        /// draft.
        /// </summary>
        private void BtnCloseVr_Click(object sender, RoutedEventArgs e)
        {
            _isClosing = true;
            _ucSale.DeleteTabContaining(this);
        }

        private void TxtPaid_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void BtnAddPaid_Click(object sender, RoutedEventArgs e)
        {
            // Copying the grand total raises TxtPaid_TextChanged, which reformats the amount and
            // sets the change to 0.00.
            TxtPaid.Text = TxtGrandTotal.Text;
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            showPreview();
        }

        /// <summary>
        /// Opens the invoice in preview mode 0. The A4/A5 window is chosen only for these two exact
        /// setting strings, whereas Sale picks it whenever the setting contains "A4" or "A5".
        /// </summary>
        private void showPreview()
        {
            if (Settings.Default.PaperSize == "A4 (210mm x 297mm)" || Settings.Default.PaperSize == "A5 (148mm x 210mm)")
            {
                FrmInvoiceA4A5Window frmInvoice = new FrmInvoiceA4A5Window(this, 0);
                frmInvoice.ShowDialog();
            }
            else
            {
                FrmInvoiceWindow frmInvoice = new FrmInvoiceWindow(this, 0);   // POS Printer
                frmInvoice.ShowDialog();
            }
        }

        private void RBService_Checked(object sender, RoutedEventArgs e)
        {
            _notificationManager.Show("ရောင်းချခြင်း", "ဝန်ဆောင်မှုများထည့်သွင်းမည်",
                type: NotificationType.Notification, areaName: "");
            TxtBarcode.Focus();
        }

        private void BtnPrintSettings_Click(object sender, RoutedEventArgs e)
        {
            FrmPrinterSettings frm = new FrmPrinterSettings();
            frm.ShowDialog();
        }

        /// <summary>
        /// Writes the discount as the percent of the parsed total, or "0.00" if the total does not
        /// parse. The new text raises TxtDiscount_TextChanged, which recomputes the grand total.
        /// For example, 5% of 10000 gives "500.00".
        /// </summary>
        private void TxtDiscountPercent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            decimal total;
            if (decimal.TryParse(TxtTotal.Text, out total))
            {
                decimal percentage = TxtDiscountPercent.Value;
                decimal calculatedDiscount = total * (percentage / 100);

                TxtDiscount.Text = calculatedDiscount.ToString("0.00");
            }
            else
            {
                TxtDiscount.Text = "0.00";
            }
        }

        /// <summary>
        /// Same calculation as the discount percent but for tax; for example, 8% of 2500 gives
        /// "200.00".
        /// </summary>
        private void TxtTaxPercent_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            decimal total;
            if (decimal.TryParse(TxtTotal.Text, out total))
            {
                decimal percentage = TxtTaxPercent.Value;
                decimal calculatedTax = total * (percentage / 100);

                TxtTax.Text = calculatedTax.ToString("0.00");
            }
            else
            {
                TxtTax.Text = "0.00";
            }
            // TxtTax has no TextChanged, so the grand total is recomputed here.
            TxtDiscount_TextChanged(sender, null);
        }

        /// <summary>
        /// Saves the cart as a draft whenever the control is unloaded without closing, for example
        /// when its tab content leaves the visual tree; UserControl_Loaded restores it later.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;

            var dt = GetCurrentCartAsDataTable();
            DraftCartManager.SaveDraft(SessionId, dt);
        }

        private void BtnQuickSale_Click(object sender, RoutedEventArgs e)
        {
            // The quick-sale dialog receives this page and runs modally.
            FrmQuickSale dialog = new FrmQuickSale(this);
            dialog.ShowDialog();


        }
    }
}
