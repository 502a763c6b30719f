/*
 * Shows a filterable report of purchase orders, one row per order with its supplier, date, summed
 * line value and status. It reads its filters from the date pickers, the supplier and status
 * combos and the search box, and builds a SQL query from them. The rows are loaded asynchronously
 * into the grid. Every filter change triggers a reload, and a version counter keeps only the
 * newest result. After each load a total is written into the parent report control, and the loaded
 * table backs the Excel export.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZaltaLio.Classes;
using ZaltaLio.Form;

namespace ZaltaLio.UC.Reports
{
    public partial class UCRPPurchase : UserControl
    {
        /// <summary>
        /// Parent report control whose amount and title text blocks this view fills and hides.
        /// </summary>
        private UCReport _ucReport;
        private DataTable _purchaseDT;
        /// <summary>
        /// Counts reloads started so far; a finishing load compares its own number against it.
        /// </summary>
        private int _loadVersion;

        public UCRPPurchase(UCReport ucReport)
        {
            InitializeComponent();
            _ucReport = ucReport;
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            DGLoad();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLoad();
            DGLoad();
            // Only the first amount/title pair is used by this report, so the second pair is
            // collapsed.
            _ucReport.TxtAmt2.Visibility = Visibility.Collapsed;
            _ucReport.TxtTitle2.Visibility= Visibility.Collapsed;
        }

        /// <summary>
        /// Adds up column 5 of every row the grid currently shows and writes the sum,
        /// money-formatted, into the parent control. Rows that are not DataRowView are skipped.
        /// </summary>
        private void LoadTotal()
        {
            Double total = 0;
            foreach (var item in DGPurchaseOrderReport.Items)
            {
                var rowView = item as DataRowView;
                if (rowView != null)
                {                    
                    total += Convert.ToDouble(rowView[5]);
                }
            }
            _ucReport.TxtAmt.Text = UIHelper.StringtoMoney(total.ToString());
            _ucReport.TxtTitle.Text = "စုစုပေါင်းဝယ်ယူမှုအမှာစာတန်ဖိုး - ";
        }

        private void ComboLoad()
        {         
            // Index 0 searches by order code and index 1 by product name, matching the branches in
            // DGLoad.
            string[] arr = new[]{ "Order အမှတ်ဖြင့်ရှာရန်", "ပစ္စည်းအမည်ဖြင့်ရှာရန်" };
            ComboSearchType.ItemsSource = arr;
            ComboSearchType.SelectedIndex = 0;

            string query = "SELECT supplier_id, supplier_name from suppliers ";
            SQLHelper.ShowAllComboFills(query, ComboSupplier, "supplier_name", "supplier_id", "အားလုံးပြရန်");
            ComboSupplier.SelectedIndex = 0;

            var statusList = new List<ComboBoxItemModel>
            {                
                new ComboBoxItemModel
                {
                    // A null Value makes DGLoad leave the status condition out, so every status is
                    // listed.
                    Display = "အားလုံးပြရန်", Value = null
                },
                new ComboBoxItemModel 
                { 
                    Display = "မပေးချေရသေး", Value = "Pending" 
                },
                new ComboBoxItemModel
                {
                    Display = "ပေးချေပြီး", Value = "Paid" 
                }
            };
            ComboPaidStatus.ItemsSource = statusList;
            ComboPaidStatus.SelectedIndex = 0;

            DPFrom.SelectedDate = DateTime.Today;
            DPTo.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the text can sit inside a quoted SQL literal,
        /// e.g. O'Neil becomes O''Neil and a\b becomes a\\b.
        /// </summary>
        private static string EscapeSqlText(string text)
        {
            return text.Replace("\\", "\\\\").Replace("'", "''");
        }

        private async Task DGLoad()
        {
            // Empty pickers fall back to today, so both date conditions are always present and the
            // WHERE clause is never empty.
            if (!DPFrom.SelectedDate.HasValue) DPFrom.SelectedDate = DateTime.Today;
            if (!DPTo.SelectedDate.HasValue) DPTo.SelectedDate = DateTime.Today;
                           
            string query = @"
            SELECT 
                purchaseorders.purchase_order_id, 
                purchaseorders.purchase_code, 
                suppliers.supplier_name, 
                DATE_FORMAT(MAX(purchaseorders.order_date), '%d/%m/%Y') AS p_order_date, 
                SUM(purchaseorderitems.quantity * purchaseorderitems.unit_price) AS purchase_total_amount, 
                purchaseorders.status 
            FROM purchaseorders 
            INNER JOIN suppliers ON purchaseorders.supplier_id = suppliers.supplier_id 
            INNER JOIN purchaseorderitems ON purchaseorders.purchase_order_id = purchaseorderitems.purchase_order_id 
        ";

            // Both bounds are inclusive and compare the date part only, so From and To on the same
            // day list that day's orders.
            var dateFromCondition = $" DATE(purchaseorders.order_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'";
            var dateToCondition = $" DATE(purchaseorders.order_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'";
            
            // A null selection drops the supplier filter and shows all suppliers.
            var supplierCondition = ComboSupplier.SelectedValue != null ? $"suppliers.supplier_id = '{ComboSupplier.SelectedValue}'" : "";

            var paymentCondition = ComboPaidStatus.SelectedValue != null ? $"purchaseorders.status = '{ComboPaidStatus.SelectedValue}'" : "";

            string searchTextCondition = "";

            if(!string.IsNullOrWhiteSpace(TxtSearch.Text))
            {
                if (ComboSearchType.SelectedIndex == 0)
                {
                    searchTextCondition = ("purchaseorders.purchase_code LIKE '%" + EscapeSqlText(TxtSearch.Text) + "%'");
                }
                else if (ComboSearchType.SelectedIndex == 1)
                {
                    // The product is matched in a subquery, so the order keeps all its lines and
                    // its whole total.
                    searchTextCondition = ("EXISTS (SELECT 1 FROM purchaseorderitems poi JOIN products ON poi.product_id = products.product_id WHERE poi.purchase_order_id = purchaseorders.purchase_order_id AND products.name LIKE '%" + EscapeSqlText(TxtSearch.Text) + "%')");
                }                              
            }

            // Filters that came out empty are removed before joining, so no stray AND is produced.
            var conditions = new List<string>
            {
                dateFromCondition,
                dateToCondition,
                supplierCondition,
                paymentCondition,
                searchTextCondition,
            }.Where(c => !string.IsNullOrEmpty(c));

            // The base query ends in whitespace, so WHERE is not glued to the last join.
            query += "WHERE " + string.Join(" AND ", conditions) + " ";
            query += @"
        GROUP BY 
            purchaseorders.purchase_order_id, 
            purchaseorders.purchase_code, 
            suppliers.supplier_name, 
            purchaseorders.status
    ";

            // Taking the number before the await lets an overlapping later call raise _loadVersion
            // and mark this one stale.
            int loadVersion = ++_loadVersion;
            var dt = await SQLHelper.DGFillAsync(query);
            // A newer load has started meanwhile, so this older result is dropped.
            if (loadVersion != _loadVersion) return;
            // The table is kept so the Excel export uses the same rows the grid shows.
            _purchaseDT = dt;
            DGPurchaseOrderReport.ItemsSource = _purchaseDT.DefaultView;
            // The total is recomputed only after the grid has the new rows, since it reads the
            // grid's items.
            LoadTotal();
        }

        private void DPFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void DPTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void ComboPaidStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            DGLoad();            
        }

        private void ComboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void BtnExcelExport_Click(object sender, RoutedEventArgs e)
        {
            // The default file name carries today's date as dd-MM-yyyy.
            var sfd = new SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = "PurchaseReport" + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".xlsx"
            };

            if (sfd.ShowDialog() == true)
            {
                // Nothing is written if the dialog is cancelled.
                UIHelper.ExportDataGridToExcel(_purchaseDT, DGPurchaseOrderReport, sfd.FileName);
            }
        }

        private void BtnDetails_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's own row, since the click does not move CurrentItem to it.
            DataRowView dataRowView = ((FrameworkElement)sender).DataContext as DataRowView;
            // A sender without a row context opens nothing.
            if (dataRowView == null) return;
            var row = dataRowView.Row;
            // Column 1 of the clicked row is converted to an integer and handed to the detail
            // form, which is shown modally.
            var item = Convert.ToInt32(row.ItemArray[1]);

            var frm = new FrmOrderDetailReport(item);
            frm.ShowDialog();
        }

    }

}
