using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ZaltaLio.Classes;
using Microsoft.Win32;
using MySql.Data.MySqlClient;

namespace ZaltaLio.UC.Reports
{
    /// <summary>
    /// Interaction logic for UCRPWaste.xaml
    /// </summary>
    public partial class UCRPWaste : UserControl
    {
        UCReport _ucReport;
        DataTable _wasteDT;
        
        public UCRPWaste(UCReport ucReport)
        {
            InitializeComponent();
            _ucReport = ucReport;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void ComboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void DPTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void DPFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoad();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the two dates below fires their change handlers, so the grid reloads with
            // today's range. DGLoad calls are not awaited and can overlap, and whichever finishes
            // last fills the grid.
            DGLoad();
            ComboLoad();

            DPFrom.SelectedDate = DateTime.Today;
            DPTo.SelectedDate = DateTime.Today;

            // This report shows a single total, so the secondary total fields of the shared report
            // view are hidden.
            _ucReport.TxtAmt2.Visibility = Visibility.Hidden;
            _ucReport.TxtTitle2.Visibility = Visibility.Hidden;
        }

        private async Task DGLoad()
        {
            // The unit price is the highest purchase price per product. The inner joins drop
            // removed products that have no purchase order item. TotalLoad reads columns by
            // position, so keep quantity at index 1 and price at index 3.
            var qry = "SELECT products.name , removedproducts.quantity , removedproducts.reason_of_remove , po.unit_price, DATE_FORMAT(removedproducts.remove_date, '%d/%m/%Y') " +
                      " FROM removedproducts JOIN products ON removedproducts.product_id = products.product_id JOIN (SELECT product_id, FORMAT(MAX(unit_price), 2) AS unit_price " +
                      " FROM purchaseorderitems GROUP BY product_id) po ON po.product_id = products.product_id ";

            // Define conditions
            string dateFromCondition = DPFrom.SelectedDate.HasValue
                ? $"removedproducts.remove_date >= '{DPFrom.SelectedDate.Value.ToString("yyyy-MM-dd")}'"
                : "";
            string dateToCondition = DPTo.SelectedDate.HasValue
                ? $"removedproducts.remove_date <= '{DPTo.SelectedDate.Value.ToString("yyyy-MM-dd")}'"
                : "";
            // No selected reason means no reason filter, so all reasons are listed.
            string TypeCondition = ComboType.SelectedValue != null
                ? $"removedproducts.reason_of_remove = '{MySqlHelper.EscapeString(ComboType.SelectedValue.ToString())}'"
                : "";

            // Add conditions
            var conditions = new List<string>
                {
                    dateFromCondition,
                    dateToCondition,
                    TypeCondition
                }.Where(condition => !string.IsNullOrEmpty(condition));
            // Check if any conditions exist
            if (conditions.Any())
            {
                // Empty conditions are dropped above, so with no filter no WHERE is added. Each
                // fragment ends with a space so the clauses stay separated.
                qry += "WHERE " + string.Join(" AND ", conditions) + " ";
            }

            _wasteDT = await SQLHelper.DGFillAsync(qry);
            DGWaste.ItemsSource = _wasteDT.DefaultView;

            TotalLoad();
        }

        private void TotalLoad()
        {
            double sum = 0;

            // Loop through DataGrid rows and calculate the sum
            foreach (var item in DGWaste.Items)
            {
                DataRowView row = item as DataRowView;
                if (row != null)
                {
                    // Quantity and unit price columns
                    double quantity = Convert.ToDouble(row[2]); // Index 0 is DGFill's "No"
                    double unitprice = Convert.ToDouble(row[4]);
                    // E.g. quantity 3 at unit price 1500 adds 4500 to the loss total.
                    sum += quantity * unitprice;
                }
            }

            // Set the sum value
            _ucReport.TxtTitle.Text = "စုစုပေါင်းအလေအလွင့်တန်ဖိုး - ";
            _ucReport.TxtAmt.Text = UIHelper.StringtoMoney(sum.ToString());
        }

        private void ColumnHeader(DataGrid dg)
        {
            dg.Columns[0].MinWidth = 40;
            dg.Columns[0].Header = "စဉ်";

            dg.Columns[1].Header = "ပစ္စည်းအမည်";
            dg.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            dg.Columns[2].Header = "အရေအတွက်";
            dg.Columns[2].Width = 100;

            dg.Columns[3].Width = 200;
            dg.Columns[3].Header = "အကြောင်းအရာ";

            dg.Columns[4].Width = 200;
            dg.Columns[4].Header = "တန်ဖိုး";

            dg.Columns[5].Width = 100;
            dg.Columns[5].Header = "ရက်စွဲ";
        }

        private void ComboLoad()
        {
            // Value must match the reason_of_remove text stored in the database; Display is only
            // the label.
            var list = new List<ComboBoxItemModel>
    {
        new ComboBoxItemModel { Display = "ပစ္စည်းပျက်စီး", Value = "Damaged" },
        new ComboBoxItemModel { Display = "သက်တမ်းကုန်", Value = "Expired" },
        new ComboBoxItemModel { Display = "အခြား", Value = "Other" }
    };

            ComboType.ItemsSource = list;
        }

        private void BtnExcelExport_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = "WasteReport" + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".xlsx"// Default file name
                                                 
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                UIHelper.ExportDataGridToExcel(_wasteDT, DGWaste, saveFileDialog.FileName);
            }
        }
    }
}
