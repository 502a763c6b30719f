/*
 * Builds an inventory report with one row per product and unit, filters it with the search box and
 * three combo boxes, and loads it asynchronously into DGInventory. Every filter change reruns
 * DGLoad, and a version counter drops results from loads that a newer one has overtaken. After
 * each load, two totals over all inventory (stock cost value and expected profit) are written into
 * text boxes owned by the parent UCReport. Last prices and both totals start blurred, and only the
 * admin role can toggle them through the parent's button.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using Notification.Wpf;

namespace ZaltaLio.UC.Reports
{
    /// <summary>
    /// Interaction logic for UCRPInventory.xaml
    /// </summary>
    public partial class UCRPInventory : UserControl
    {
        /// <summary>
        /// Parent report that owns TxtAmt, TxtAmt2, TxtTitle, TxtTitle2 and BtnShowSensitive; this
        /// control writes to them directly, and only the button is null-checked.
        /// </summary>
        private UCReport _mainReport;
        /// <summary>
        /// Created on the first blur and reused on later blurs.
        /// </summary>
        private Style _blurredCellStyle;
        NotificationManager notiman = new NotificationManager();

        public UCRPInventory(UCReport mainReport)
        {
            InitializeComponent();
            _mainReport = mainReport;
        }

        private void BlurSensitiveData()
        {
            if (_blurredCellStyle == null)
            {
                _blurredCellStyle = new Style(typeof(DataGridCell));
                // Radius 10 plus a grey background makes the LastPrice cells unreadable; the
                // parent totals get a separate, stronger radius-15 effect below.
                _blurredCellStyle.Setters.Add(new Setter(UIElement.EffectProperty, new BlurEffect { Radius = 10 }));
                _blurredCellStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.LightGray));
            }

            LastPriceColumn.CellStyle = _blurredCellStyle;

            // One effect instance is shared by both total text boxes.
            var blurEffect = new BlurEffect { Radius = 15 };
            _mainReport.TxtAmt2.Effect = blurEffect;
            _mainReport.TxtAmt.Effect = blurEffect;

            // ToggleSensitiveFromParent reads this flag to pick the direction of the next toggle.
            _sensitiveVisible = false;

            // The label names the action the next click will perform, so it reads "Show" while the
            // data is hidden.
            if (_mainReport.BtnShowSensitive != null)
            {
                _mainReport.BtnShowSensitive.Content = "Show Sensitive Data";
                _mainReport.BtnShowSensitive.Visibility = Visibility.Visible;
            }
        }

        private void UnblurSensitiveData()
        {
            // Clearing CellStyle returns LastPrice cells to the grid's default style.
            LastPriceColumn.CellStyle = null;

            _mainReport.TxtAmt2.Effect = null;
            _mainReport.TxtAmt.Effect = null;

            _sensitiveVisible = true;

            if (_mainReport.BtnShowSensitive != null)
            {
                _mainReport.BtnShowSensitive.Content = "Hide Sensitive Data";
                _mainReport.BtnShowSensitive.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Starts false, matching the blur applied in UserControl_Loaded.
        /// </summary>
        private bool _sensitiveVisible = false;
        public void ToggleSensitiveFromParent()
        {
            // Exact, case-sensitive role match; anyone else gets a notification and the blur state
            // stays as it is.
            if (Variables.usrRole != "admin")
            {
                notiman.Show("Error", "ယခုအကောင့်ဖြင့် အသုံးပြုခွင့်မရှိပါ", NotificationType.Notification);
                return;
            }

            // Visible data is hidden again, and hidden data is shown.
            if (_sensitiveVisible)
                BlurSensitiveData();
            else
                UnblurSensitiveData();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The combos are filled before the grid so that DGLoad reads their initial selections.
            ComboLoad();
            DGLoad();
            // This report uses the parent's second total slot for expected profit, so it is made
            // visible.
            _mainReport.TxtAmt2.Visibility = Visibility.Visible;
            _mainReport.TxtTitle2.Visibility = Visibility.Visible;
            // Start with sensitive values hidden
            BlurSensitiveData();
        }


        /// <summary>
        /// Table from the most recent completed load; the Excel export reads it and it stays null
        /// until a load finishes.
        /// </summary>
        DataTable _inventoryDataTable;
        /// <summary>
        /// Incremented when each load starts; DGLoad compares its captured copy after the await.
        /// </summary>
        int _loadVersion;
        private async void DGLoad()
        {
            string qry = string.Empty;

            // The inner joins to inventory and units give one row per inventory row, so products
            // with no inventory row do not appear. LastPrice is the price on the highest
            // purchase_order_id for the same product and unit, formatted as text with two
            // decimals. Added, sold and removed totals come from grouped subqueries, and IFNULL
            // turns a missing total into 0. Sold counts saleitems and focsales whose sale status
            // is neither 'Cancelled' nor 'Other'. ExpiryDate is the latest expiry for the product
            // and unit, shown as dd/mm/yyyy.
            string baseQuery = $@"
    SELECT         
        P.product_code AS Barcode,
        P.name AS ProductName, 
        C.category_name AS Category, 
        U.unit_name AS Unit,

        -- Last purchase price per unit
        (SELECT FORMAT(unit_price, 2)
         FROM purchaseorderitems 
         WHERE product_id = P.product_id AND unit_id = I.unit_id
         ORDER BY purchase_order_id DESC 
         LIMIT 1
        ) AS LastPrice,

        IFNULL(POQ.TotalPurchased, 0) AS AddedQuantity, 
        IFNULL(SI.SoldQuantity, 0) AS SoldQuantity,         
        IFNULL(RP.RemovedQuantity, 0) AS RemovedQuantity,
        IFNULL(I.quantity, 0) AS RemainingQuantity,  

        -- Last expiry date per unit
        (SELECT DATE_FORMAT(expiry_date, '%d/%m/%Y') 
         FROM inventory 
         WHERE product_id = P.product_id AND unit_id = I.unit_id
         ORDER BY expiry_date DESC 
         LIMIT 1
        ) AS ExpiryDate

    FROM 
        products P                         
    LEFT JOIN 
        categories C ON P.category_id = C.category_id 
    JOIN 
        inventory I ON P.product_id = I.product_id
    JOIN 
        units U ON I.unit_id = U.unit_id

    -- Total purchased quantity per product + unit
    LEFT JOIN (
        SELECT 
            product_id, unit_id,
            SUM(quantity) AS TotalPurchased 
        FROM 
            purchaseorderitems 
        GROUP BY 
            product_id, unit_id
    ) POQ ON P.product_id = POQ.product_id AND I.unit_id = POQ.unit_id

    -- Total sold quantity per product + unit
    LEFT JOIN (
        SELECT 
            CombinedSales.product_id,
            CombinedSales.unit_id,
            SUM(CombinedSales.quantity) AS SoldQuantity
        FROM (
            SELECT 
                SI.product_id,
                SI.unit_id,
                SI.quantity
            FROM 
                saleitems SI
            INNER JOIN 
                sales S ON SI.sale_id = S.sale_id
            WHERE 
                S.status <> 'Cancelled' AND S.status <> 'Other'

            UNION ALL

            SELECT 
                FS.product_id,
                FS.unit_id,
                FS.quantity
            FROM 
                focsales FS
            INNER JOIN 
                sales S ON FS.sale_id = S.sale_id
            WHERE 
                S.status <> 'Cancelled' AND S.status <> 'Other'
        ) AS CombinedSales
        GROUP BY CombinedSales.product_id, CombinedSales.unit_id
    ) SI ON P.product_id = SI.product_id AND I.unit_id = SI.unit_id

    -- Total removed quantity per product + unit
    LEFT JOIN (
        SELECT 
            product_id, unit_id,
            SUM(quantity) AS RemovedQuantity 
        FROM 
            removedproducts 
        GROUP BY 
            product_id, unit_id
    ) RP ON P.product_id = RP.product_id AND I.unit_id = RP.unit_id
    ";



            // Each filter adds one condition, and all of them are joined with AND.
            List<string> conditions = new List<string>();

            // A null SelectedValue adds no category condition.
            if (ComboCategory.SelectedValue != null)
            {
                conditions.Add($"P.category_id = {ComboCategory.SelectedValue}");
            }
            if (!string.IsNullOrWhiteSpace(TxtSearch.Text))
            {
                // The trimmed text is escaped and wrapped in wildcards, so "tea" becomes P.name
                // LIKE '%tea%'.
                conditions.Add("P.name LIKE '%" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(TxtSearch.Text.Trim()) + "%'");
            }
            // Index 1 keeps rows with fewer than 10 in stock, index 2 keeps products listed in
            // ProductsNearExpiry (matched by name), and index 0 adds nothing.
            if (ComboType.SelectedIndex == 1)
            {
                conditions.Add("I.quantity < 10");
            }
            else if (ComboType.SelectedIndex == 2)
            {
                conditions.Add("P.name IN (SELECT product_name FROM ProductsNearExpiry)");
            }

            if (ComboSupplier.SelectedValue != null)
            {
                // Keeps a row only if this product, in this unit, appears on at least one purchase
                // order from the chosen supplier.
                conditions.Add($@"
            EXISTS (
                SELECT 1
                FROM purchaseorderitems poi
                JOIN purchaseorders po ON po.purchase_order_id = poi.purchase_order_id
                WHERE poi.product_id = P.product_id
                  AND poi.unit_id = I.unit_id
                  AND po.supplier_id = {ComboSupplier.SelectedValue}
            )
        ");
            }

            // For example, category 3 plus search "tea" gives " WHERE P.category_id = 3 AND P.name
            // LIKE '%tea%'", while an empty list adds no WHERE at all.
            string whereClause = conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty;

            qry = $@"
    {baseQuery}
    {whereClause}
    ORDER BY P.product_id, I.unit_id;
    ";

            // Each keystroke or selection change starts a load; only the one holding the latest
            // version number may update the grid.
            int loadVersion = ++_loadVersion;
            var dt = await SQLHelper.DGFillAsync(qry);
            // A newer load has started meanwhile, so this older result is dropped.
            if (loadVersion != _loadVersion) return;
            _inventoryDataTable = dt;
            DGInventory.ItemsSource = _inventoryDataTable.DefaultView;
            // Both totals ignore the filters and cover all inventory rows, yet they are recomputed
            // after every grid load.
            LoadExpectedProfit();
            LoadStockValue();
        }

        private void LoadStockValue()
        {
            // Multiplies each inventory quantity by the latest purchase price in the same unit and
            // sums the results. For example, 5 at 1200 plus 2 at 300 gives 6,600.00. Rows with no
            // matching purchase yield NULL, and SUM skips them.
            string qry = @"SELECT FORMAT(SUM(I.quantity * (
            SELECT PO.unit_price
            FROM purchaseorderitems PO
            WHERE PO.product_id = I.product_id
              AND PO.unit_id = I.unit_id
            ORDER BY PO.purchase_order_id DESC
            LIMIT 1
                        )), 2) AS total_value
                FROM inventory I;
                ";
            _mainReport.TxtTitle.Text = "စုစုပေါင်းလက်ကျန်အရင်းတန်ဖိုး - ";
            string getData = SQLHelper.getData(qry);
            _mainReport.TxtAmt.Text = UIHelper.StringtoMoney(getData);
        }

        private void LoadExpectedProfit()
        {
            // Sums quantity × (selling price − cost) for each inventory row. The selling price is
            // P.price in the product's own unit; for any other unit it is the unit_price on the
            // conversion from that unit to the product unit. Cost is the latest purchase price in
            // the same unit, or else a converted purchase price. Example: no same-unit purchase, a
            // box bought at 6000 with a box-to-piece rate of 12, a sale price of 700 per piece,
            // and 10 pieces in stock give 10 × (700 − 500) = 2000. A NULL in either price drops
            // the row from the sum.
            string qry = $@"SELECT
                SUM(
                    I.quantity *
                    (
                        -- selling price per inventory unit
                        CASE
                            WHEN I.unit_id = P.unit_id THEN P.price
                            ELSE UC_Sell.unit_price
                        END
                        -
                        -- purchase price per inventory unit
                        (
                            CASE
                                WHEN PO_Same.unit_price IS NOT NULL THEN PO_Same.unit_price
                                WHEN I.unit_id = P.unit_id THEN (
                                      SELECT poi.unit_price / uc.conversion_rate
                                      FROM purchaseorderitems poi
                                      JOIN unitconversions uc
                                            ON uc.product_id = poi.product_id
                                           AND uc.from_unit_id = poi.unit_id
                                           AND uc.to_unit_id   = P.unit_id
                                      WHERE poi.product_id = I.product_id
                                      ORDER BY uc.conversion_rate ASC
                                      LIMIT 1
                                )
                                ELSE (
                                      SELECT poi.unit_price / uc.conversion_rate
                                      FROM purchaseorderitems poi
                                      JOIN unitconversions uc
                                            ON uc.product_id = I.product_id
                                           AND uc.from_unit_id = poi.unit_id
                                           AND uc.to_unit_id   = I.unit_id
                                      WHERE poi.product_id = I.product_id
                                        AND poi.unit_id     = P.unit_id
                                      ORDER BY poi.purchase_order_id DESC
                                      LIMIT 1
                                )
                            END
                        )
                    )
                ) AS future_profit
            FROM inventory I
            JOIN products P
                  ON I.product_id = P.product_id
            LEFT JOIN (
                SELECT product_id, unit_id, unit_price
                FROM purchaseorderitems
                WHERE (purchase_order_id, product_id, unit_id) IN (
                    SELECT MAX(purchase_order_id), product_id, unit_id
                    FROM purchaseorderitems
                    GROUP BY product_id, unit_id
                )
            ) PO_Same
                   ON PO_Same.product_id = I.product_id
                  AND PO_Same.unit_id    = I.unit_id
            LEFT JOIN unitconversions UC_Sell
                   ON UC_Sell.product_id   = I.product_id
                  AND UC_Sell.from_unit_id = I.unit_id
                  AND UC_Sell.to_unit_id   = P.unit_id;
                        ";
            // The label is set before the query runs.
            _mainReport.TxtTitle2.Text = "ခန့်မှန်းခြေအမြတ်တန်ဖိုး - ";
            string getData = SQLHelper.getData(qry);
            _mainReport.TxtAmt2.Text = UIHelper.StringtoMoney(getData);
        }

        /// <summary>
        /// Reloads on every keystroke; the version check keeps only the newest result.
        /// </summary>
        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            DGLoad();
        }

        private void ComboLoad()
        {
            string qry = "SELECT category_id, category_name from categories";
            SQLHelper.ShowAllComboFills(qry, ComboCategory, "category_name", "category_id", "အားလုံးပြရန်");
            // Index 0 is selected in each combo after it is filled.
            ComboCategory.SelectedIndex = 0;
            // The positions 0, 1 and 2 must match the ComboType.SelectedIndex branches in DGLoad,
            // so this order has to stay.
            string[] typeVal = { "အားလုံးပြရန်", "လျော့နည်းနေသောပစ္စည်းများ", "သက်တမ်းကုန်ခါနီးပစ္စည်းများ" };
            ComboType.ItemsSource = typeVal;


            string qry2 = "SELECT supplier_id, supplier_name FROM suppliers";
            SQLHelper.ShowAllComboFills(qry2, ComboSupplier, "supplier_name", "supplier_id", "အားလုံးပြရန်");
            ComboSupplier.SelectedIndex = 0;

            // Set after ItemsSource has been assigned, so that index 0 exists.
            ComboType.SelectedIndex = 0;
        }

        private void ComboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void BtnExcelExport_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"InventoryReport{DateTime.Now.Date.ToString("dd-MM-yyyy")}.xlsx"
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                // Exports the table from the latest completed load together with the grid's
                // current view.
                UIHelper.ExportDataGridToExcel(_inventoryDataTable, DGInventory, saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// A supplier change reruns the filtered load like the other filters.
        /// </summary>
        private void ComboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }
    }
}
