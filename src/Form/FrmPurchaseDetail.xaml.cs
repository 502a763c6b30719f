/*
 * Builds the item list of one purchase order and writes it, with prices, stock expiry and payment
 * state, to the database when the user confirms. A product is picked by combo, barcode or name
 * search, which fills the price boxes. BtnSave then moves the entry into the in-memory table `_dt`
 * and recomputes the total, and edit/delete handlers take rows back out of it. SaveandClose writes
 * every `_dt` row, then the order status, then either a supplier payment or the remaining balance,
 * and refreshes the parent `UCPurchase` grid. Edit mode is driven by `_ucPurchase.EditID`: it
 * loads the saved items, hides the status choice, disables the entry grid and blocks deletes.
 * `_lastPurchasePrice` is shared between the product lookups that set it and the unit handler that
 * scales it.
 */
using Notification.Wpf;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmPurchaseDetail.xaml
    /// </summary>
    public partial class FrmPurchaseDetail : Window
    {
        /// <summary>
        /// Parent purchase list; its EditID selects edit mode, its selected row supplies the saved
        /// status and total, and its DGLoad is called to refresh after a save.
        /// </summary>
        UCPurchase _ucPurchase;
        int currentID = 0;
        /// <summary>
        /// Order id that every item row, the status update and the payment write use; InsertDTtoDb
        /// uses this instead of each row's purchase_order_id value.
        /// </summary>
        int _poID;
        /// <summary>
        /// Unsaved cart. AddPurCart fills it by position and BtnSave reads columns 4 and 7 by
        /// index, so column order must stay as added in the constructor.
        /// </summary>
        DataTable _dt = new DataTable();
        /// <summary>
        /// Product list used only by the name search and its id lookup; it is loaded once in the
        /// constructor and not reloaded by this window.
        /// </summary>
        private DataTable productsTable;
        /// <summary>
        /// Latest recorded purchase price of the selected product, taken from its most recent
        /// purchaseorderitems row (0 when none). ComboUnit_SelectionChanged multiplies it by the
        /// unit's conversion rate.
        /// </summary>
        decimal _lastPurchasePrice = 0;
        int EditID = 0;
        NotificationManager notiMan = new NotificationManager();
        /// <summary>
        /// The DataTable columns below are added in the same order as the object array built by
        /// AddPurCart, because DataRowCollection.Add maps values by position.
        /// </summary>
        public FrmPurchaseDetail(UCPurchase uCPurchase, int poID)
        {
            InitializeComponent();
            _ucPurchase = uCPurchase;
            _poID = poID;
            // Initialize DataTable with columns
            _dt.Columns.Add("No", typeof(int));
            _dt.Columns.Add("purchase_order_id", typeof(int));
            _dt.Columns.Add("product_id", typeof(int));
            _dt.Columns.Add("name", typeof(string));
            _dt.Columns.Add("quantity", typeof(decimal));
            _dt.Columns.Add("unit_id", typeof(int));
            _dt.Columns.Add("unit_name", typeof(string));
            _dt.Columns.Add("unit_price", typeof(decimal));
            _dt.Columns.Add("selling_price", typeof(decimal));
            _dt.Columns.Add("wselling_price", typeof(decimal));
            _dt.Columns.Add("w2selling_price", typeof(decimal));
            _dt.Columns.Add("expiry_date", typeof(string));
            _dt.Columns.Add("warning_day", typeof(int));
            // The product snapshot is taken before the window is shown, so TxtName searches work
            // without a query per keystroke.
            productsTable = SQLHelper.GetProductsDataTable();
        }

        /// <summary>
        /// Nothing in `_dt` reaches the database until SaveandClose, so closing with a non-empty
        /// grid asks first; an empty grid closes at once.
        /// </summary>
        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DGPurchase.Items.Count == 0)
            {
                this.Close();
                return;
            }
            //Confirm
            MessageBoxResult result = MessageBox.Show("အဝယ်စာရင်းအတည်မပြုရသေးဘဲ ပိတ်မည်မှာသေချာပါသလား?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Window.DragMove throws unless the left button is down, so the drag starts only on a left
        /// press.
        /// </summary>
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Appends the current input boxes to `_dt` as one row. It silently does nothing when no
        /// product is chosen or quantity, purchase price or selling price is blank; the two
        /// wholesale prices, extra cost and warning days default to "0" when blank.
        /// </summary>
        void AddPurCart()
        {
            if (ComboProduct.SelectedIndex < 0) return;
               
            //If a required field is empty, exit
            if (TxtQty.Text == string.Empty || TxtPrice.Text == string.Empty || TxtSellPrice.Text == string.Empty)
            {
                return;
            }
            
            var wprice = string.IsNullOrWhiteSpace(TxtWSalePrice.Text) ? "0" : TxtWSalePrice.Text;
            var w2price = string.IsNullOrWhiteSpace(TxtW2SalePrice.Text) ? "0" : TxtW2SalePrice.Text;
            decimal buyprice = Convert.ToDecimal(TxtPrice.Text);
            decimal otherprices = Convert.ToDecimal(string.IsNullOrEmpty(TxtCost.Text) ? "0" : TxtCost.Text);
            // The stored unit price includes the extra cost per unit: a price of 1200 with cost 50
            // is saved as 1250, and every total and database write uses that 1250.
            decimal totalcost = buyprice + otherprices;

            // The first value is a placeholder for "No"; BtnSave renumbers all rows after the add.
            // Text values such as TxtQty.Text are converted to the decimal and int column types
            // when the row is added, and a missing expiry date becomes DBNull.
            object[] rows = {
                0,
                _poID,
                ComboProduct.SelectedValue,
                ComboProduct.Text,
                TxtQty.Text,
                ComboUnit.SelectedValue,
                ComboUnit.Text,
                totalcost,
                TxtSellPrice.Text,
                wprice,
                w2price,
                DPExpiry.SelectedDate.HasValue ? DPExpiry.SelectedDate.Value.ToString("yyyy-MM-dd") : null,
                string.IsNullOrWhiteSpace(NUDWarningDay.Text) ? "0" : NUDWarningDay.Text
            };
            _dt.Rows.Add(rows);
        }

        /// <summary>
        /// Adds the entry, renumbers, clears the inputs and recomputes the total. The clearing and
        /// recount happen even when AddPurCart rejected the entry.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            AddPurCart();
            int counter = 1;
            foreach (DataRow row in _dt.Rows)
            {
                // Numbers rows 1..n in their current order so the grid's "No" column stays
                // contiguous after adds.
                row[0] = counter++;
            }
            // Rebinding replaces whatever the grid showed before, including the saved items loaded
            // by DGLoad in edit mode.
            DGPurchase.ItemsSource = _dt.DefaultView;
            ComboProduct.SelectedValue = null;
            TxtQty.Text = string.Empty;
            TxtWSalePrice.Text = string.Empty;
            ComboUnit.SelectedValue = null;
            TxtPrice.Text = string.Empty;
            TxtCost.Text = string.Empty;
            TxtSellPrice.Text = string.Empty;
            TxtWSalePrice.Text = string.Empty;
            TxtW2SalePrice.Text = string.Empty;
            DPExpiry.SelectedDate = null;
            NUDWarningDay.Text = "0";

            // Total is the sum of quantity × unit price over the grid rows, with the unit price
            // already including the extra cost: rows 3 × 1250 and 2 × 500 give 4750.
            decimal totalPrice = 0;
            // Iterate over rows in the DataGrid's ItemsSource
            foreach (var item in DGPurchase.Items)
            {
                var row = item as DataRowView;
                if (row != null)
                {
                    // Quantity and unit price columns
                    decimal quantity = Convert.ToDecimal(row[4]);
                    decimal price = Convert.ToDecimal(row[7]);
                    totalPrice += quantity * price;
                }
            }

            TxtTotalPrice.Text = totalPrice.ToString();
            // Refreshes the parent list after each cart change.
            _ucPurchase.DGLoad(string.Empty, 1, Properties.Settings.Default.RowCount);
            currentID = 0;
            EditID = 0;
        }

        /// <summary>
        /// Writes the row's three selling prices back to the catalogue. When the row's unit is the
        /// product's base unit (products.unit_id) they go to products; for any other unit they go
        /// to the unitconversions row whose from_unit_id is that unit. For example, a product with
        /// base unit 1 bought in unit 3 updates the unitconversions row for (product, from_unit 3).
        /// </summary>
        void UpdateSellingPrice(int id,int unitid,string price,string wprice,string w2price)
        {
            string baseUnitQuery = $"SELECT unit_id FROM products WHERE product_id = {id}";
            int baseUnitId = Convert.ToInt32(SQLHelper.getData(baseUnitQuery));

            if (unitid != baseUnitId)
            {
                string query = "UPDATE unitconversions SET unit_price = @price, unit_wprice = @wprice, unit_w2price = @w2price WHERE product_id = @id AND from_unit_id = @unitid";
                string[] _params = { "@price", "@wprice", "@w2price", "@id" ,"@unitid" };
                object[] _values = { price, wprice,w2price, id ,unitid};
                SQLHelper.InsertAndUpdateQuery(query, _params, _values);
            }
            else
            {
                string query = "UPDATE products SET price =@price,w_price=@wprice,w2_price = @w2price WHERE product_id=@id";
                string[] _params = { "@price", "@wprice", "@w2price", "@id" };
                object[] _values = { price, wprice, w2price, id };
                SQLHelper.InsertAndUpdateQuery(query, _params, _values);
            }
        }

        /// <summary>
        /// Copies an item's expiry date and warning days to the inventory row for the same product
        /// and unit. Rows with no expiry date (DBNull turns into an empty string in InsertDTtoDb)
        /// leave inventory unchanged.
        /// </summary>
        void UpdateExpiryDateinInventory(int pid,int uid,string eDate,int eday)
        {
            if (!string.IsNullOrEmpty(eDate))
            {
                string? checkquery = string.Empty;
                if (NUDWarningDay.Text != "0.00" || NUDWarningDay.Text != string.Empty)
                {
                    // This is an UPDATE only: if no inventory row exists yet for this product and
                    // unit, nothing is written.
                    checkquery = "UPDATE inventory SET product_id=@pid, " +
                                    "unit_id=@uid, " +
                                    "expiry_date = @edate, " +
                                    "warning_days = @eday " +
                                    "WHERE product_id = @pid AND unit_id = @uid";
                    string[] _params = { "@pid", "@uid", "@edate", "@eday" };
                    object[] _values = { pid, uid, eDate, eday };
                    SQLHelper.InsertAndUpdateQuery(checkquery, _params, _values);
                }
                else
                {
                    notiMan.Show("Error", "သက်တမ်းကုန်ရက်ထည့်သွင်းပါက ကြိုတင်သတိပေးမည့်ရက် ကိုထည့်သွင်းရပါမည်", NotificationType.Error);
                }
            }
        }
        /// <summary>
        /// Shows the items already saved for order `id`, joined to product and unit names. These
        /// columns differ from `_dt`, and this view is not part of the cart that SaveandClose
        /// writes.
        /// </summary>
        void DGLoad(int id)
        {
            string queryRaw = $@"SELECT poi.purchase_order_item_id, p.name, poi.quantity, u.unit_name, poi.unit_price  FROM  purchaseorderitems poi INNER JOIN purchaseorders po ON poi.purchase_order_id = po.purchase_order_id INNER JOIN  products p ON poi.product_id = p.product_id INNER JOIN units u ON poi.unit_id = u.unit_id WHERE poi.purchase_order_id = {id};                        ";
            var purOrderDetail = SQLHelper.DGFill(queryRaw);
            DGPurchase.ItemsSource = purOrderDetail.DefaultView;
        }
        //Allow Price Defined
        private void TxtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allows digits and at most one decimal point in the purchase price, judged against
            // the box's current text.
            TextBox textBox = sender as TextBox;
            string fullText = textBox.Text;

            // Check if the input is a digit
            if (!char.IsDigit(e.Text, 0) && e.Text != ".")
            {
                e.Handled = true; // Block non-digit input except for the decimal point
            }
            // Check if decimal point is allowed
            else if (e.Text == "." && fullText.Contains("."))
            {
                e.Handled = true; // Prevent multiple decimal points
            }
        }
        
        /// <summary>
        /// Fills the product list, shows the order's saved items, and sets up the status choice. In
        /// edit mode it copies the saved total (column 7) and status (column 6) from the parent's
        /// selected order row.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLoad();
            //Get Grid INfo
            var orderRow = (System.Data.DataRowView)_ucPurchase.DGPurchaseOrders.SelectedItem;
            
            DGLoad(_ucPurchase.EditID);
            // "Pending" is index 0 and "Paid" is index 1. SaveandClose uses index 1 to choose a
            // payment record instead of a remaining balance.
            List<ComboBoxItemModel> combobox = new List<ComboBoxItemModel>
                    {
                        new ComboBoxItemModel { Display = "ပေးရန်ကျန်", Value = "Pending" },
                        new ComboBoxItemModel { Display = "ပေးချေပြီး", Value = "Paid" }
                    };
            ComboStatus.ItemsSource = combobox;
            ComboStatus.SelectedIndex = 0;
            if (_ucPurchase.EditID != 0)
            {
                TxtTotalPrice.Text = orderRow[7].ToString();  
                ComboStatus.SelectedValue = orderRow[6].ToString();
                // In edit mode the status stays at the saved value but is hidden, and the entry
                // grid is disabled, so only a save with the existing total is possible.
                ComboStatus.Visibility = Visibility.Collapsed;
                EditGrid.IsEnabled = false;
            }
            else
            {
                ComboStatus.Visibility = Visibility.Visible;
                EditGrid.IsEnabled = true;
            }
            
        }

        /// <summary>
        /// Lists only rows of type 'product', ordered by name. It also runs on every mouse-down of
        /// the combo, so products added meanwhile appear there.
        /// </summary>
        void ComboLoad()
        {
            string queryRaw = "SELECT product_id, name from products WHERE type = 'product' ORDER by name ASC";
            SQLHelper.ComboFills(queryRaw, ComboProduct, "name", "product_id");
        }

        /// <summary>
        /// Offers the product's base unit plus every unit on either side of its conversions; UNION
        /// removes duplicates. Selecting index 0 raises ComboUnit_SelectionChanged for that unit.
        /// </summary>
        void ComboUnitLoad()
        {
            if (ComboProduct.SelectedValue != null)
            {
                string comboData = $@"SELECT DISTINCT u.unit_id, u.unit_name
                            FROM units u
                            WHERE u.unit_id = (
                                SELECT p.unit_id
                                FROM products p
                                WHERE p.product_id = {ComboProduct.SelectedValue}
                            )

                            UNION

                            SELECT DISTINCT u.unit_id, u.unit_name
                            FROM units u
                            JOIN unitconversions uc ON u.unit_id = uc.to_unit_id
                            WHERE uc.product_id = {ComboProduct.SelectedValue}

                            UNION

                            SELECT DISTINCT u.unit_id, u.unit_name
                            FROM units u
                            JOIN unitconversions uc ON u.unit_id = uc.from_unit_id
                            WHERE uc.product_id = {ComboProduct.SelectedValue};
                            ";
                SQLHelper.ComboFills(comboData, ComboUnit, "unit_name", "unit_id");
                ComboUnit.SelectedIndex = 0;
            }
        }
        
        /// <summary>
        /// Saves each cart row in three steps: upsert the item, push its selling prices to the
        /// catalogue, then copy its expiry to inventory. An empty cart writes nothing.
        /// </summary>
        void InsertDTtoDb()
        {
            if (_dt.Rows.Count > 0)
            {
                foreach (DataRow row in _dt.Rows)
                {
                    // The UPDATE branch runs only when the insert collides with a unique key on
                    // purchaseorderitems; the new row carries no item id of its own.
                    var query = "INSERT INTO purchaseorderitems (purchase_order_id, product_id, quantity, unit_id, unit_price,expiry_date) " +
                                "VALUES (@purchaseorderid, @productid, @qty, @unit, @price,@edate) " +
                                "ON DUPLICATE KEY UPDATE " +
                                "product_id = VALUES(product_id), " +
                                "quantity = VALUES(quantity)," +
                                "unit_id = VALUES(unit_id)," +
                                "unit_price = VALUES(unit_price)," +
                                "expiry_date= VALUES(expiry_date);";

                    var _params = new[] { "@purchaseorderid", "@productid", "@qty", "@unit", "@price", "@edate" };
                    var _values = new object[] { _poID, row["product_id"], row["quantity"], row["unit_id"], row["unit_price"],row["expiry_date"] };
                    SQLHelper.InsertAndUpdateQuery(query, _params, _values);
                    
                    
                    UpdateSellingPrice(Convert.ToInt32(row["product_id"]), Convert.ToInt32(row["unit_id"]), row["selling_price"].ToString(), row["wselling_price"].ToString(), row["w2selling_price"].ToString());
                    // warning_day is an int column defaulting to 0, so Convert.ToInt32 always
                    // receives a number here.
                    UpdateExpiryDateinInventory(Convert.ToInt32(row["product_id"]), Convert.ToInt32(row["unit_id"]), row["expiry_date"].ToString(),Convert.ToInt32(row["warning_day"]));
                }
            }
        }
        
        //Allow Amount TextChange
        private void TxtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            TxtPrice.TextChanged -= TxtPrice_TextChanged;
            // Record the current caret position
            int caretPosition = TxtPrice.SelectionStart;
            // Modify the text
            TxtPrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtPrice.Text);
            // Restore the caret position
            TxtPrice.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtPrice.TextChanged += TxtPrice_TextChanged;
        }

        private void BtnCloseForm_Click(object sender, RoutedEventArgs e)
        {
            // SaveandClose writes the items together with the order status and payment, so a save
            // refused for a missing total or status writes nothing and keeps the order id.
            SaveandClose();
        }

        /// <summary>
        /// Order matters: items go in before the order status, payment and balance writes.
        /// </summary>
        void SaveandClose()
        {
            // The items, the status write and the payment or balance write require a non-empty
            // total and a chosen status. Otherwise the window stays open with an error.
            if (TxtTotalPrice.Text != string.Empty && ComboStatus.SelectedValue != null)
            {
                InsertDTtoDb();
                string query = "UPDATE purchaseorders SET " +
                    "status = @status WHERE purchase_order_id= @poid";
                SQLHelper.InsertAndUpdateQuery(query, new[] { "@status", "@poid" }, new object[] { ComboStatus.SelectedValue, _poID });

                // The supplier is read from the order itself, so the payment is charged to
                // whichever supplier the order was created with.
                int supplierid = Convert.ToInt32(SQLHelper.getData($"SELECT supplier_id FROM purchaseorders WHERE purchase_order_id={_poID} "));
                // Index 1 is "Paid". The upsert adds the total to an existing payment row for the
                // same key instead of replacing it: a stored 1000 plus a total of 4750 becomes
                // 5750.
                if (ComboStatus.SelectedIndex == 1)
                {
                    var paymentquery = @"INSERT INTO supplierpayments (supplier_id, purchase_order_id, payment_amount, payment_date) 
                                        VALUES (@supplierid, @poid, @amount, CURDATE())
                                        ON DUPLICATE KEY UPDATE 
                                            payment_amount = payment_amount + VALUES(payment_amount), 
                                            payment_date = VALUES(payment_date);
                                        ";
                    SQLHelper.InsertAndUpdateQuery(paymentquery, new[] { "@supplierid", "@poid", "@amount" }, new object[] { supplierid, _poID, TxtTotalPrice.Text });
                }
                else
                {
                    //Update Purchase Order Remaining Balance
                    var poQuery = "UPDATE purchaseorders SET remaining_balance = @amount WHERE purchase_order_id=@poid";
                    // A pending order records the full total as still owed, replacing any earlier
                    // remaining balance.
                    SQLHelper.InsertAndUpdateQuery(poQuery, new[] { "@amount", "@poid" }, new object[] { TxtTotalPrice.Text, _poID });
                }
                notiMan.Show("Success", "Success", NotificationType.Success);

                _ucPurchase.DGLoad(string.Empty, 1, Properties.Settings.Default.RowCount);
                this.Close();
                // Cleared after closing so this instance can no longer write to the saved order.
                _poID = 0;
            }
            else
            {
                notiMan.Show("Error", "ငွေပေးချေမှု မရွေးချယ်ရသေးပါ။", NotificationType.Error);
                return;
            } 
        }

        /// <summary>
        /// The date picker can be used only while the expiry box is checked.
        /// </summary>
        private void CheckExpiry_Checked(object sender, RoutedEventArgs e)
        {
            DPExpiry.IsEnabled = true;
        }

        private void CheckExpiry_Unchecked(object sender, RoutedEventArgs e)
        {
            DPExpiry.IsEnabled = false;
        }

        /// <summary>
        /// The lookup is queued at Background priority so it runs after the selection change has
        /// finished and combo.Text holds the newly picked name. editUnit waits at a lower priority
        /// so this work completes before it sets its own values.
        /// </summary>
        private void ComboProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;

            if (combo == null || combo.SelectedValue == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                string getname = combo.Text;
               
                // Combo Unit
                string ComboUnitData = @"
            SELECT DISTINCT u.unit_id, u.unit_name 
            FROM units u 
            INNER JOIN products p ON p.unit_id = u.unit_id 
            WHERE p.product_id = '" + ComboProduct.SelectedValue?.ToString() + @"' 
            UNION  
            SELECT DISTINCT u2.unit_id, u2.unit_name 
            FROM units u2 
            INNER JOIN unitconversions uc 
            ON uc.to_unit_id = u2.unit_id OR uc.from_unit_id = u2.unit_id 
            WHERE uc.product_id = '" + ComboProduct.SelectedValue?.ToString() + "';";
                // First unit fill: the base unit plus any unit that appears on either side of a
                // conversion for this product.
                SQLHelper.ComboFills(ComboUnitData, ComboUnit, "unit_name", "unit_id");

                if (ComboProduct.SelectedIndex > -1)
                {
                    // Combo Product
                    string ComboProductData = @"
               SELECT 
                        p.name, 
                        p.price, 
                        p.w_price, 
                        p.w2_price,
                        u.unit_name, 
                        IFNULL(poi.unit_price, 0) AS last_purchase_price
                    FROM 
                        products p
                    LEFT JOIN 
                        units u ON p.unit_id = u.unit_id
                    LEFT JOIN 
                        purchaseorderitems poi 
                            ON poi.product_id = p.product_id                            
                    WHERE 
                        p.name = @name 
                    ORDER BY 
                        poi.purchase_order_item_id DESC
                    LIMIT 1;
                    ";

                    // Looks the product up by name and takes its latest purchase line (highest
                    // purchase_order_item_id). LEFT JOIN with IFNULL gives 0 as the purchase price
                    // for a product never bought.
                    DataTable dt = SQLHelper.GetMultipleData(ComboProductData, "@name", getname);

                    if (dt.Rows.Count > 0)
                    {
                        //Auto Combo Fill
                        ComboProduct.Text = dt.Rows[0][0].ToString();
                        ComboUnit.Text = dt.Rows[0][4].ToString();

                        //Auto TextBox Fill
                        TxtSellPrice.Text = dt.Rows[0][1].ToString();
                        TxtWSalePrice.Text = dt.Rows[0][2].ToString();
                        TxtW2SalePrice.Text = dt.Rows[0][3].ToString();
                        TxtPrice.Text = dt.Rows[0][5].ToString();
                        // Extra cost is reset for each newly picked product, so the previous
                        // product's cost is not carried over.
                        TxtCost.Text = "0.00";
                        // Stored as the base-unit purchase price that ComboUnit_SelectionChanged
                        // scales when another unit is chosen.
                        _lastPurchasePrice = Convert.ToDecimal(dt.Rows[0][5]);                        
                    }
                    else
                    {
                        notiMan.Show("Error", "Product Not Found", NotificationType.Error);
                    }
                }
                // Refills the units and selects the first one, which raises
                // ComboUnit_SelectionChanged and may overwrite the prices set just above with that
                // unit's conversion values.
                ComboUnitLoad();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Opens the add-product dialog modally with its own UCProducts instance. The product combo
        /// picks up the new product on its next mouse-down, but the name search list does not.
        /// </summary>
        private void BtnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            UCProducts uCProducts = new UCProducts();
            FrmAddProduct frmAddProduct = new FrmAddProduct(uCProducts);
            frmAddProduct.ShowDialog();
        }

        private void ComboProduct_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ComboLoad();
        }

        private void TxtTotalPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Only digits and control characters can be typed here, with no decimal point; totals
        /// assigned from code may still contain decimals.
        /// </summary>
        private void TxtTotalPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow control characters and digits only
            if (char.IsControl(e.Text, 0) ||
                char.IsDigit(e.Text, 0))
            {
                // Allow valid input
                return;
            }
            // Disallow everything else
            e.Handled = true;
        }

        private void TxtSellPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            TxtSellPrice.TextChanged -= TxtSellPrice_TextChanged;
            // Record the current caret position
            int caretPosition = TxtSellPrice.SelectionStart;
            // Modify the text
            TxtSellPrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtSellPrice.Text);
            // Restore the caret position
            TxtSellPrice.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtSellPrice.TextChanged += TxtSellPrice_TextChanged;
        }

        private void TxtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            TxtQty.TextChanged -= TxtQty_TextChanged;
            // Record the current caret position
            int caretPosition = TxtQty.SelectionStart;
            // Modify the text
            TxtQty.Text = UIHelper.ConvertUnicodeToEnglish(TxtQty.Text);
            // Restore the caret position
            TxtQty.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtQty.TextChanged += TxtQty_TextChanged;
            
        }

        /// <summary>
        /// Same rule as the purchase price: digits and at most one decimal point.
        /// </summary>
        private void TxtWSalePrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string fullText = textBox.Text;

            // Check if the input is a digit
            if (!char.IsDigit(e.Text, 0) && e.Text != ".")
            {
                e.Handled = true; // Block non-digit input except for the decimal point
            }
            // Check if decimal point is allowed
            else if (e.Text == "." && fullText.Contains("."))
            {
                e.Handled = true; // Prevent multiple decimal points
            }
        }

        private void TxtWSalePrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            TxtWSalePrice.TextChanged -= TxtWSalePrice_TextChanged;
            // Record the current caret position
            int caretPosition = TxtWSalePrice.SelectionStart;
            // Modify the text
            TxtWSalePrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtWSalePrice.Text);
            // Restore the caret position
            TxtWSalePrice.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtWSalePrice.TextChanged += TxtWSalePrice_TextChanged;
        }

        /// <summary>
        /// Removes the row whose delete button was pressed, then renumbers and recomputes the total
        /// from `_dt`. It is refused in edit mode.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_ucPurchase.EditID != 0)
            {
                notiMan.Show("Error", "Cannot delete items from an existing purchase order.", NotificationType.Error);
                return;
            }
            // The row is the one whose delete button was pressed, as the grid's current item may be
            // none or another row.
            var rowView = (sender as FrameworkElement)?.DataContext as DataRowView;
            if (rowView == null) return;

            // Cart rows were added and never accepted, so DataRow.Delete removes them from `_dt`
            // at once; the loop below therefore never touches a deleted row, whose values would
            // throw on read.
            rowView.Row.Delete();

            int counter = 1;
            decimal totalPrice = 0;
            foreach (DataRow row in _dt.Rows)
            {
                row["No"] = counter++;
                // Same formula as BtnSave: quantity × unit price, for example 2 × 500 + 1 × 1250 =
                // 2250.
                totalPrice += Convert.ToDecimal(row["quantity"]) * Convert.ToDecimal(row["unit_price"]);
            }
            DGPurchase.ItemsSource = _dt.DefaultView;
            TxtTotalPrice.Text = totalPrice.ToString();
        }

        /// <summary>
        /// Started without awaiting, because editUnit waits on the dispatcher before it fills the
        /// boxes.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            _ = editUnit();
        }

        /// <summary>
        /// Moves the grid's current row back into the input boxes and removes it from the cart.
        /// Saving again re-adds it with any changes; closing instead drops it.
        /// </summary>
        async Task editUnit()
        {
            // Check if an item is selected
            var rowView = (DataRowView)DGPurchase.CurrentItem;

            if (rowView != null)
            {
                //proc id
                ComboProduct.SelectedValue = rowView["product_id"];
                // Picking the product queues its lookup at Background priority, which refills the
                // units and prices from the database; the row's own values are set after it has run.
                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.ContextIdle);
                TxtQty.Text = rowView["quantity"].ToString();
                ComboUnit.SelectedValue = rowView["unit_id"];
                TxtPrice.Text = rowView["unit_price"].ToString();
                TxtSellPrice.Text = rowView["selling_price"].ToString();
                TxtWSalePrice.Text = rowView["wselling_price"].ToString();
                TxtW2SalePrice.Text = rowView["w2selling_price"].ToString();
                // An empty or unparseable expiry leaves the date picker as it was.
                if (DateTime.TryParse(rowView["expiry_date"].ToString(), out DateTime dtExp))
                    DPExpiry.SelectedDate = dtExp;

                NUDWarningDay.Text = rowView["warning_day"].ToString();
                // The row is gone from `_dt` from here on, so it is not written by SaveandClose
                // unless BtnSave adds it again.
                rowView.Row.Delete();

                int counter = 1;
                foreach (DataRow row in _dt.Rows)
                {
                    row["No"] = counter++;
                }
                DGPurchase.ItemsSource = _dt.DefaultView;
            }
        }

        /// <summary>
        /// On Enter, finds a product by its product_code and fills the inputs in the same way as
        /// the name lookup, including the latest purchase price, or 0 for a product never bought.
        /// The barcode box is cleared whether or not a product was found.
        /// </summary>
        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (TxtBarcode.Text != string.Empty)
                {
                    // Combo Product
                    string ComboProductData = @"SELECT 
                            p.name, 
                            p.price, 
                            p.w_price, 
                            p.w2_price,
                            u.unit_name, 
                            IFNULL(poi.unit_price, 0) AS last_purchase_price
                        FROM 
                            products p
                        LEFT JOIN 
                            units u ON p.unit_id = u.unit_id
                        LEFT JOIN 
                            purchaseorderitems poi ON poi.product_id = p.product_id
                        WHERE 
                            p.product_code = @barcode
                        ORDER BY 
                            poi.purchase_order_item_id DESC
                        LIMIT 1;
                        ";

                    DataTable dt = SQLHelper.GetMultipleData(ComboProductData, "@barcode", TxtBarcode.Text);

                    if (dt.Rows.Count > 0)
                    {
                        ComboProduct.Text = dt.Rows[0][0].ToString();
                        ComboUnit.Text = dt.Rows[0][4].ToString();
                        //Auto TextBox Fill
                        TxtSellPrice.Text = dt.Rows[0][1].ToString();
                        TxtWSalePrice.Text = dt.Rows[0][2].ToString();
                        TxtW2SalePrice.Text = dt.Rows[0][3].ToString();
                        TxtPrice.Text = dt.Rows[0][5].ToString();
                        _lastPurchasePrice = Convert.ToDecimal(dt.Rows[0][5]);
                    }
                    else
                    {
                        notiMan.Show("Error", "Product Not Found", NotificationType.Error);
                    }
                }
                // Clearing readies the box for the next scan.
                TxtBarcode.Clear();
            }
        }
        private void TxtBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void TxtBarcode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allow editing, navigation and Enter keys
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab || e.Key == Key.Enter)
            {
                e.Handled = false; // Allow these keys
            }
        }

        /// <summary>
        /// Accepts exactly one ASCII letter or digit per text input event.
        /// </summary>
        private void TxtBarcode_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[a-zA-Z0-9]$");
        }

        /// <summary>
        /// Loads the conversion row whose from_unit_id is the chosen unit and takes the selling
        /// prices from it. The purchase price becomes `_lastPurchasePrice` × conversion_rate,
        /// rounded to 2 places: 500 × 12 gives "6000.00". With no matching row, such as the base
        /// unit, the fields are left as they are.
        /// </summary>
        private void ComboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboProduct.SelectedValue != null && ComboUnit.SelectedValue != null)
            {
                string query = $@"SELECT uc.conversion_rate, uc.unit_price, uc.unit_wprice,uc.unit_w2price 
                                FROM unitconversions uc 
                                WHERE uc.product_id = {ComboProduct.SelectedValue} 
                                AND (uc.from_unit_id = {ComboUnit.SelectedValue}) 
                                LIMIT 1;";

                DataTable dt = SQLHelper.DGFill(query);

                if (dt.Rows.Count > 0)
                {
                    // Update fields
                    TxtSellPrice.Text = dt.Rows[0]["unit_price"].ToString();
                    TxtWSalePrice.Text = dt.Rows[0]["unit_wprice"].ToString();
                    TxtW2SalePrice.Text = dt.Rows[0]["unit_w2price"].ToString();
                    if (decimal.TryParse(TxtPrice.Text, out decimal tPrice) &&
                        decimal.TryParse(dt.Rows[0]["conversion_rate"].ToString(), out decimal tCRate))
                    {
                        TxtPrice.Text = (_lastPurchasePrice * Convert.ToDecimal(dt.Rows[0]["conversion_rate"])).ToString("F2"); // Format to 2 decimal places
                    }
                    else
                    {
                        // Reached when the current price text or the rate is not a number; the
                        // stored base price is then dropped, so later unit changes compute 0.
                        _lastPurchasePrice = 0;
                    }
                        
                }
            }
        }

        /// <summary>
        /// Digits and control characters only, so the extra cost is always a whole number.
        /// </summary>
        private void TxtCost_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow control characters and digits only
            if (char.IsControl(e.Text, 0) ||
                char.IsDigit(e.Text, 0))
            {
                // Allow valid input
                return;
            }
            // Disallow everything else
            e.Handled = true;
        }

        private void TxtCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            TxtCost.TextChanged -= TxtCost_TextChanged;
            // Record the current caret position
            int caretPosition = TxtCost.SelectionStart;
            // Modify the text
            TxtCost.Text = UIHelper.ConvertUnicodeToEnglish(TxtCost.Text);
            // Restore the caret position
            TxtCost.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtCost.TextChanged += TxtCost_TextChanged;
        }

        /// <summary>
        /// Filters the in-memory product table with a DataTable LIKE expression. Doubling single
        /// quotes keeps a name such as Tom's a valid literal ('%Tom''s%'), and the popup opens only
        /// when at least one name matches.
        /// </summary>
        private void TxtName_KeyUp(object sender, KeyEventArgs e)
        {
            var searchText = TxtName.Text;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                SuggestsPopup.IsOpen = false; // Hide popup if search text is empty
                return;
            }

            // Filter products based on the search text
            var filteredProducts = productsTable.Select($"name LIKE '%{searchText.Replace("'", "''")}%'");

            // Populate the suggestions list
            var suggestions = new List<string>();

            foreach (DataRow row in filteredProducts)
            {
                suggestions.Add(row["name"].ToString());
            }

            // Bind the suggestions to the ListBox
            SuggestionsListBox.ItemsSource = suggestions;

            // Show/hide the popup based on the number of results
            SuggestsPopup.IsOpen = suggestions.Count > 0;
        }

        /// <summary>
        /// Maps the chosen name back to an id, where -1 means not found. Setting
        /// ComboProduct.SelectedValue raises ComboProduct_SelectionChanged, which fills units and
        /// prices. The popup closes in every case.
        /// </summary>
        private void SuggestionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SuggestionsListBox.SelectedItem != null)
            {
                var selectProduct = SuggestionsListBox.SelectedItem.ToString();
                int id = SQLHelper.GetProductIdFromDataTable(productsTable, selectProduct);
                if (id != -1)
                {
                    // Set the SelectedValue of the ComboBox to the matching ProductID
                    ComboProduct.SelectedValue = id;
                    TxtName.Clear();
                }
                else
                {
                    notiMan.Show("Error", "Product not found.", NotificationType.Error);
                }
            }
            SuggestsPopup.IsOpen = false;
        }

        private void TxtW2SalePrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtW2SalePrice.TextChanged -= TxtW2SalePrice_TextChanged;
            // Record the current caret position
            int caretPosition = TxtW2SalePrice.SelectionStart;
            // Modify the text
            TxtW2SalePrice.Text = UIHelper.ConvertUnicodeToEnglish(TxtW2SalePrice.Text);
            // Restore the caret position
            TxtW2SalePrice.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            TxtW2SalePrice.TextChanged += TxtW2SalePrice_TextChanged;
        }

        /// <summary>
        /// Warning days accept digits and control characters only, so AddPurCart's int column
        /// receives a whole number.
        /// </summary>
        private void NUDWarningDay_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Allow control characters and digits only
            if (char.IsControl(e.Text, 0) ||
                char.IsDigit(e.Text, 0))
            {
                // Allow valid input
                return;
            }
            // Disallow everything else
            e.Handled = true;
        }

        private void NUDWarningDay_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Temporarily unsubscribe from the TextChanged event
            NUDWarningDay.TextChanged -= NUDWarningDay_TextChanged;
            // Record the current caret position
            int caretPosition = NUDWarningDay.SelectionStart;
            // Modify the text
            NUDWarningDay.Text = UIHelper.ConvertUnicodeToEnglish(NUDWarningDay.Text);
            // Restore the caret position
            NUDWarningDay.SelectionStart = caretPosition;
            // Resubscribe to the TextChanged event
            NUDWarningDay.TextChanged += NUDWarningDay_TextChanged;
        }
    }
}
