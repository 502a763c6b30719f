/*
 * Computes a profit summary from filter controls. LoadData builds one filtered SUM query per money
 * figure: item cost, product sales, free-of-charge items, discounts, service sales, expenses and
 * removed stock. It shows each figure, then derives profit as sales plus services minus the five
 * cost figures. The date pickers and the category and paid-status combos are shared by all
 * queries, but each query applies only some of them. PieLoad separately charts payment-method
 * totals for the same date range, and the parent report's title and amount fields are cleared or
 * collapsed whenever this view loads or recomputes.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;

namespace ZaltaLio.UC.Reports
{
    public partial class UCRPProfit : UserControl
    {
        #region Propeties

        /// <summary>
        /// Parent report view whose TxtTitle, TxtAmt, TxtAmt2 and TxtTitle2 fields this control
        /// clears or collapses.
        /// </summary>
        private UCReport _mainReport;
        #endregion

        #region Initialize
        public UCRPProfit(UCReport mainReport)
        {
            InitializeComponent();
            // Loaded fires after construction, so _mainReport is already set by the time the chart
            // is drawn; the chart is also redrawn at the end of every LoadData.
            this.Loaded += (s, e) => PieLoad();
            _mainReport = mainReport;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each filter handler reruns the whole LoadData, so every total and the pie chart stay in
        /// step with the current filters.
        /// </summary>
        private void DPFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData();
        }

        private void DPTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData();
        }

        private void ComboCat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData();
        }

        private void ComboPaidStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadData();
        }
        #endregion

        #region Functions
        private void LoadData()
        {
            // Cost of sold items: the purchase price of each sale line times its quantity. There
            // is no product-type condition here, so lines of every type contribute.
            string spendSql = @"SELECT SUM(si.purchase_price * si.quantity) AS total_sales_value 
                               FROM sales s 
                               JOIN saleitems si ON s.sale_id = si.sale_id 
                               JOIN products p ON si.product_id = p.product_id";
            List<string> spendWhere = new List<string>();
            spendWhere.Add(DPFrom.SelectedDate != null ? $" DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "");
            spendWhere.Add(DPTo.SelectedDate != null ? $" DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "");
            // EscapeString escapes the selected value so it can sit inside the single-quoted SQL
            // literal.
            spendWhere.Add(ComboCat.SelectedValue != null ? $"p.category_id = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboCat.SelectedValue.ToString())}'" : "");
            spendWhere.Add(ComboPaidStatus.SelectedValue != null ? $"s.status = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboPaidStatus.SelectedValue.ToString())}'" : "");
            // Always present, so the WHERE clause is never empty.
            spendWhere.Add("s.status <> 'Cancelled'");
            var filteredSpendWhere = spendWhere.Where(c => !string.IsNullOrEmpty(c));
            string spend = spendSql + (filteredSpendWhere.Any() ? " WHERE " + string.Join(" AND ", filteredSpendWhere) : "");
            string spendAmt = SQLHelper.getData(spend);
            TxtSpend.Text = UIHelper.StringtoMoney(spendAmt);

            // Revenue from lines whose product type is 'product', at the selling price times
            // quantity. The subquery is left open so its WHERE clause can be added before it is
            // closed.
            string saleSql = @"
SELECT SUM(total) AS total_sales_value 
FROM (
    SELECT si.price * si.quantity AS total
    FROM saleitems si 
    JOIN sales s ON si.sale_id = s.sale_id 
";
            saleSql += "JOIN products p ON si.product_id = p.product_id ";
            string saleFromCondition = DPFrom.SelectedDate != null ? $" DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "";
            string saleToCondition = DPTo.SelectedDate != null ? $" DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "";
            string saleCategoryCondition = ComboCat.SelectedValue != null ? $"p.category_id = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboCat.SelectedValue.ToString())}'" : "";
            string saleStatusCondition = ComboPaidStatus.SelectedValue != null ? $"s.status = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboPaidStatus.SelectedValue.ToString())}'" : "";
            string productTypeCondition = $"p.type = 'product'";
            string saleNotCancelledCondition = $"s.status <> 'Cancelled'";

            var saleConditions = new List<string> { saleFromCondition, saleToCondition, saleCategoryCondition, saleStatusCondition, saleNotCancelledCondition, productTypeCondition }
                .Where(condition => !string.IsNullOrEmpty(condition));

            if (saleConditions.Any())
            {
                saleSql += " WHERE " + string.Join(" AND ", saleConditions);
            }

            saleSql += ") sub;";
            string saleammt = SQLHelper.getData(saleSql);
            TxtSale.Text = UIHelper.StringtoMoney(saleammt);

            // DISTINCT collapses focsales rows with the same sale, product and purchase price into
            // one, and quantity is not multiplied in. For example, two identical rows priced 500
            // add 500, not 1000.
            string focsql = @"SELECT SUM(unique_sales.purchase_price) AS total_sales_value 
                            FROM (
                                SELECT DISTINCT si.sale_id, si.product_id, si.purchase_price 
                                FROM focsales si
                            ) AS unique_sales
                            JOIN sales s ON unique_sales.sale_id = s.sale_id 
                            JOIN products p ON unique_sales.product_id = p.product_id";
            // FOC ignores the paid-status filter, unlike the sales and services totals. Cancelled
            // sales are excluded as there.
            List<string> focWhere = new List<string>();
            focWhere.Add(DPFrom.SelectedDate != null ? $" DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "");
            focWhere.Add(DPTo.SelectedDate != null ? $" DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "");
            focWhere.Add(ComboCat.SelectedValue != null ? $"p.category_id = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboCat.SelectedValue.ToString())}'" : "");
            focWhere.Add("s.status <> 'Cancelled'");

            var filteredFocWhere = focWhere.Where(c => !string.IsNullOrEmpty(c));
            string foc = focsql + (filteredFocWhere.Any() ? " WHERE " + string.Join(" AND ", filteredFocWhere) : "");
            string focammt = SQLHelper.getData(foc);
            TxtFOC.Text = UIHelper.StringtoMoney(focammt);

            string Discountsql = @"SELECT SUM(df.discount_value) AS total_discount_value 
                                 FROM discountfees df 
                                 JOIN sales s ON df.sale_id = s.sale_id";
            // Discounts use only the date range and the not-cancelled rule; category and paid
            // status do not narrow them.
            List<string> DiscountWhere = new List<string> {
                DPFrom.SelectedDate != null ? $" DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "",
                DPTo.SelectedDate != null ? $" DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "",
                $"s.status <> 'Cancelled'"
            };
            var filteredDiscountWhere = DiscountWhere.Where(c => !string.IsNullOrEmpty(c));
            string Discount = Discountsql + (filteredDiscountWhere.Any() ? " WHERE " + string.Join(" AND ", filteredDiscountWhere) : "");
            string Discountammt = SQLHelper.getData(Discount);
            TxtDiscount.Text = UIHelper.StringtoMoney(Discountammt);

            string servicesql = @"
                SELECT SUM(total) AS total_service_sales_value 
                FROM (
                    SELECT si.price * si.quantity AS total
                    FROM saleitems si 
                    JOIN sales s ON si.sale_id = s.sale_id 
                    JOIN products p ON si.product_id = p.product_id 
                ";

            string serviceFromCondition = DPFrom.SelectedDate != null ? $" DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "";
            string serviceToCondition = DPTo.SelectedDate != null ? $" DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "";
            string serviceCategoryCondition = ComboCat.SelectedValue != null ? $"p.category_id = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboCat.SelectedValue.ToString())}'" : "";
            string serviceStatusCondition = ComboPaidStatus.SelectedValue != null ? $"s.status = '{MySql.Data.MySqlClient.MySqlHelper.EscapeString(ComboPaidStatus.SelectedValue.ToString())}'" : "";
            string serviceTypeCondition = $"p.type = 'service'";
            string serviceNotCancelledCondition = $"s.status <> 'Cancelled'";

            var serviceConditions = new List<string> { serviceFromCondition, serviceToCondition, serviceCategoryCondition, serviceStatusCondition, serviceNotCancelledCondition, serviceTypeCondition }
                .Where(condition => !string.IsNullOrEmpty(condition));

            if (serviceConditions.Any())
            {
                servicesql += " WHERE " + string.Join(" AND ", serviceConditions);
            }

            servicesql += ") sub;";
            string serviceammt = SQLHelper.getData(servicesql);
            TxtServices.Text = UIHelper.StringtoMoney(serviceammt);

            // Expenses carry no sale, category or status, so only the date range applies, against
            // expense_date.
            string expensesql = @"SELECT SUM(expense_amount) AS total_expense 
                                FROM expenses";
            List<string> expenseWhere = new List<string>();
            // With no dates chosen the list filters to empty and the query sums every expense.
            expenseWhere.Add(DPFrom.SelectedDate != null ? $" DATE(expense_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "");
            expenseWhere.Add(DPTo.SelectedDate != null ? $" DATE(expense_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "");

            var filteredExpenseWhere = expenseWhere.Where(c => !string.IsNullOrEmpty(c));
            string expense = expensesql + (filteredExpenseWhere.Any() ? " WHERE " + string.Join(" AND ", filteredExpenseWhere) : "");
            string expenseammt = SQLHelper.getData(expense);
            TxtEspense.Text = UIHelper.StringtoMoney(expenseammt);

            // Removed stock is priced at the highest unit_price ever recorded for that product in
            // purchase orders. The inner join leaves out products with no purchase order rows.
            string wastesql = @"SELECT SUM(removedproducts.quantity * po.unit_price) AS total_value 
                              FROM removedproducts 
                              JOIN products ON removedproducts.product_id = products.product_id 
                              JOIN (
                                  SELECT product_id, MAX(unit_price) AS unit_price 
                                  FROM purchaseorderitems 
                                  GROUP BY product_id
                              ) po ON po.product_id = products.product_id";
            List<string> wasteWhere = new List<string>();
            // Unlike the other queries, remove_date is compared directly, without DATE().
            wasteWhere.Add(DPFrom.SelectedDate != null ? $"removedproducts.remove_date >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "");
            wasteWhere.Add(DPTo.SelectedDate != null ? $"removedproducts.remove_date <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "");

            var filteredWasteWhere = wasteWhere.Where(c => !string.IsNullOrEmpty(c));
            string waste = wastesql + (filteredWasteWhere.Any() ? " WHERE " + string.Join(" AND ", filteredWasteWhere) : "");
            string wasteammt = SQLHelper.getData(waste);
            TxtWaste.Text = UIHelper.StringtoMoney(wasteammt);

            // TryParse leaves 0 when the text is null, empty or not numeric, such as a SUM over no
            // rows. An empty figure therefore counts as zero instead of throwing.
            double.TryParse(saleammt, out double saleAmount);
            double.TryParse(focammt, out double focAmount);
            double.TryParse(spendAmt, out double spendamt);
            double.TryParse(expenseammt, out double expenseamt);
            double.TryParse(wasteammt, out double wasteamt);
            double.TryParse(Discountammt, out double discountamt);
            double.TryParse(serviceammt, out double serviceamt);
            // Example: sales 1000 and services 200, minus item cost 500, expenses 100, waste 50,
            // FOC 20 and discount 30, gives 1200 - 700 = 500.
            double profit = saleAmount + serviceamt - (spendamt + expenseamt + wasteamt + focAmount + discountamt);

            TxtProfit.Text = UIHelper.StringtoMoney(profit.ToString());
            PieLoad();
            // Clears the parent's title and amount after each recompute.
            _mainReport.TxtTitle.Text = string.Empty;
            _mainReport.TxtAmt.Text = string.Empty;

        }
        /// <summary>
        /// LoadData runs before ComboLoad, so the first totals use whatever the combos hold before
        /// they are filled.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            ComboLoad();
            // This report hides the parent's second title and amount pair.
            _mainReport.TxtAmt2.Visibility = Visibility.Collapsed;
            _mainReport.TxtTitle2.Visibility = Visibility.Collapsed;
        }

        private void PieLoad()
        {
            DateTime? from = DPFrom.SelectedDate;
            DateTime? to = DPTo.SelectedDate;

            // GetTotalAmounts returns nine totals for the date range only; category and paid
            // status do not affect the chart. The names here bind by position, so their order must
            // match the tuple the helper returns.
            var (Tordevik_Cash, Tordevik_KPay, Tordevik_Kbz, Tordevik_Wave, Tordevik_Ayapay, Tordevik_AyaBank, Tordevik_Cbpay, Tordevik_YomaBank, Tordevik_CBBank) = SQLHelper.GetTotalAmounts(from, to);


            // One single-value series per payment method, so each method becomes one slice of the
            // pie; the titles here are the legend labels.
            SeriesCollection paymentPies = new SeriesCollection
                    {
                        new PieSeries
                        {
                            Title = "Cash",
                            Values = new ChartValues<double> { Tordevik_Cash },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "KPay",
                            Values = new ChartValues<double> { Tordevik_KPay },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "KBZ-MBanking",
                            Values = new ChartValues<double> { Tordevik_Kbz },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "Wave",
                            Values = new ChartValues<double> { Tordevik_Wave },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "AYA Pay",
                            Values = new ChartValues<double> { Tordevik_Ayapay },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "AYA Banking",
                            Values = new ChartValues<double> { Tordevik_AyaBank },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "CB Pay",
                            Values = new ChartValues<double> { Tordevik_Cbpay },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "Yoma Pay",
                            Values = new ChartValues<double> { Tordevik_YomaBank },
                            DataLabels = true
                        },
                        new PieSeries
                        {
                            Title = "Citizen Pay",
                            Values = new ChartValues<double> { Tordevik_CBBank },
                            DataLabels = true
                        }
                    };
            PaymentPieChart.Series = paymentPies;
            // Places the legend to the left of the chart.
            PaymentPieChart.LegendLocation = LiveCharts.LegendLocation.Left;
        }

        private void ComboLoad()
        {
            string sql = "SELECT category_id, category_name from categories";
            // The last argument is passed as the label for an added entry; selecting index 0 makes
            // the first item the default.
            SQLHelper.ShowAllComboFills(sql, ComboCat, "category_name", "category_id", "အားလုံးပြရန်");
            ComboCat.SelectedIndex = 0;

            // The first entry has a null Value, so if it is the selected value the status
            // condition in LoadData is left out and every status except cancelled is included.
            var paidStatuses = new List<ComboBoxItemModel>
            {
                 new ComboBoxItemModel() { Display="အားလုံးပြရန်", Value=null },
                 new ComboBoxItemModel() { Display="အကြွေးရောင်း", Value="Pending" },
                 new ComboBoxItemModel() { Display="လက်ငင်းရောင်း", Value="Paid" },
            };
            ComboPaidStatus.ItemsSource = paidStatuses;
            ComboPaidStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Resets every filter to its unfiltered state: no dates, and the first entry in each
        /// combo.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            DPFrom.SelectedDate = null;
            DPTo.SelectedDate = null;
            ComboCat.SelectedIndex = 0;
            ComboPaidStatus.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds a single condition: an empty value gives "", which the Where filters above drop,
        /// and isDate gives only a &gt;= lower bound.
        /// </summary>
        internal static string cp(string column, string value, bool isDate = false)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            // DateTime.Parse throws when the value is not a readable date; other values are
            // escaped and compared for equality.
            return isDate
                ? $"{column} >= '{DateTime.Parse(value):yyyy-MM-dd}'"
                : column + " = '" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(value) + "'";
        }

        #endregion
    }
}
