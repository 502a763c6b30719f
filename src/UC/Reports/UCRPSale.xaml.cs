/*
 * Shows sales for a date range in one grid, either one row per sale or one row per sold item, as
 * chosen in ComboReportType, and writes the grid's total into the parent UCReport. Each filter
 * change calls DGLoad for the per-sale view or DGLoadTodaySales for the per-item view. Both build
 * MySQL query text from the current filter controls, fetch it through SQLHelper.DGFillAsync, bind
 * the result and sum it with LoadTotal; only the per-sale view redraws the payment-type bar chart.
 * Loads are started without awaiting, so several can overlap, and the shared _loadVersion counter
 * keeps only the newest result. Switching report type rebuilds the grid columns before loading.
 */
using LiveCharts;
using LiveCharts.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZaltaLio.Classes;
using ZaltaLio.Form;

namespace ZaltaLio.UC.Reports;

public partial class UCRPSale : UserControl
{
    /// <summary>
    /// Parent report control; this control writes its total into the parent's TxtTitle and TxtAmt
    /// and hides the parent's second title and amount.
    /// </summary>
    UCReport _ucReport;
    /// <summary>
    /// Last accepted query result from either report type. The chart check and the Excel export
    /// read it, and it is null until the first load finishes.
    /// </summary>
    private DataTable _SaleDT;
    /// <summary>
    /// Incremented at the start of every load of either kind. A finished load whose captured value
    /// no longer matches is discarded.
    /// </summary>
    private int _loadVersion;
    public UCRPSale(UCReport ucReport)
    {
        InitializeComponent();
        _ucReport = ucReport;
        // Both dates start at today, so the first load covers only today's sales; cashiers keep
        // this range because UserControl_Loaded disables the pickers for them.
        DPFrom.SelectedDate = DateTime.Today;
        DPTo.SelectedDate = DateTime.Today;
        // Setting the combos' SelectedIndex inside ComboLoad raises their SelectionChanged
        // handlers, which start loads during construction; _loadVersion decides which result is
        // shown.
        ComboLoad();
        // When this changes the selection it raises ComboReportType_SelectionChanged, which builds
        // the voucher columns and starts the first DGLoad.
        ComboReportType.SelectedIndex = 0;
    }

    private void DPTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        // Index 0 is the per-sale report and 1 the per-item report; any other index, such as no
        // selection, loads nothing.
        if(ComboReportType.SelectedIndex == 0)
        {
            DGLoad();
        } else if(ComboReportType.SelectedIndex == 1)
        {
            DGLoadTodaySales();
        }
    }

    private void ComboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Runs DGLoad whatever the report type, because the customer filter exists only in the
        // per-sale query.
        DGLoad();
    }

    private void ComboPaidStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        DGLoad();
    }

    private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        if(ComboReportType.SelectedIndex == 0)
        {
            DGLoad();
        } else if(ComboReportType.SelectedIndex == 1)
        {
            DGLoadTodaySales();
        }
        
    }

    private void DPFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        if(ComboReportType.SelectedIndex == 0)
        {
            DGLoad();
        } else if(ComboReportType.SelectedIndex == 1)
        {
            DGLoadTodaySales();
        }
        
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Every Loaded event reloads the grid and applies the role check again.
        if (!IsLoaded) return;
        DGLoad();
        _ucReport.TxtAmt2.Visibility = Visibility.Hidden;
        _ucReport.TxtTitle2.Visibility = Visibility.Hidden;
        // Cashiers cannot change the dates, so they stay held to the range set in the constructor.
        if (Variables.usrRole == "cashier")
        {
            DPFrom.IsEnabled = false;
            DPTo.IsEnabled = false;
        }
        else
        {
            DPFrom.IsEnabled = true;
            DPTo.IsEnabled = true;
        }
    }

    private void BarLoadFromDataGrid()
    {
        // With no rows the method returns before touching the chart, so the previous bars stay
        // shown.
        if (_SaleDT == null || !_SaleDT.Rows.Cast<DataRow>().Any())
            return;
        // Groups the rows in the grid's view by payment_type; a DBNull value turns into an empty
        // string, so rows without a type form one group with an empty label.
        var paymentGroup = DGSaleReport.Items.OfType<DataRowView>()
            .GroupBy(r => r["payment_type"]?.ToString())
            .Select(g => new
            {
                PaymentType = g.Key,
                TotalAmount = g.Sum(r =>
                {
                    // FORMAT in the query adds thousands separators, so commas are stripped first:
                    // "12,500.00" becomes "12500.00" and then 12500. Text that still fails to
                    // parse counts as 0.
                    string temp = r["sale_total_amount"]?.ToString()?.Replace(",", "") ?? "0";
                    return double.TryParse(temp, out double amt) ? amt : 0;
                })
            })
            .ToList();
        if (!paymentGroup.Any())
            return;
        // Values and axis labels both come from paymentGroup in the same order, so bar i lines up
        // with label i.
        var paymentValues = new ChartValues<double>(paymentGroup.Select(pg => pg.TotalAmount));

        var seriesCollection = new SeriesCollection()
        {
            new RowSeries
            {
                Title = "Payment Methods",
                Values = paymentValues,
                DataLabels = true,
                Fill = new SolidColorBrush(Colors.LimeGreen)
            }
        };
        PaymentChart.Series = seriesCollection;
        PaymentChart.AxisX.Clear();
        // RowSeries draws horizontal bars, so amounts go on the X axis and payment types on the Y
        // axis.
        PaymentChart.AxisX.Add(new Axis
        {
            Title = "Total Amount",
            LabelFormatter = value => value.ToString("N0")
        });

        PaymentChart.AxisY.Clear();
        PaymentChart.AxisY.Add(new Axis
        {
            Title = "Payment Method",
            Labels = paymentGroup.Select(pg => pg.PaymentType).ToList()
        });
    }

    private async Task DGLoad()
    {
        // Per-sale query. sale_grand_total is total minus service plus discount; for example,
        // 10000 - 500 + 1000 gives "10,500.00". Both FORMAT columns come back as text with
        // separators.
        var qry = @"
        SELECT 
            sales.sale_id, 
            sales.sale_code, 
            users.username, 
            COALESCE(customers.customer_name, 'Walk-in Customer') AS customer, 
            FORMAT(sales.total_amount,2) AS sale_total_amount, 
            COALESCE(discountfees.discount_value, 0) AS discount, 
            COALESCE(servicefees.service_value, 0) AS services, 
            FORMAT((sales.total_amount - COALESCE(servicefees.service_value, 0)) 
                + COALESCE(discountfees.discount_value, 0),2) AS sale_grand_total,
            DATE_FORMAT(sales.sale_date, '%d/%m/%Y %H:%i') AS formatted_sale_date, 
            sales.status,
            sales.payment_type
        FROM sales 
        LEFT JOIN users ON sales.user_id = users.user_id 
        LEFT JOIN customers ON sales.customer_id = customers.customer_id 
        LEFT JOIN discountfees ON sales.sale_id = discountfees.sale_id 
        LEFT JOIN servicefees ON sales.sale_id = servicefees.sale_id 
    ";

        // DATE() compares only the date part, so both bounds are inclusive, and a sale late in the
        // day on the To date still matches.
        string dateFromCondition = DPFrom.SelectedDate.HasValue
            ? $"DATE(sales.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "";

        string dateToCondition = DPTo.SelectedDate.HasValue
            ? $"DATE(sales.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "";

        // A null SelectedValue adds no customer condition.
        string customerCondition = ComboCustomer.SelectedValue != null
            ? $"customers.customer_id = '{ComboCustomer.SelectedValue}'" : "";

        // The first paid-status item has a null Value and adds no condition; the others filter on
        // "Pending" or "Paid".
        string paymentCondition = ComboPaidStatus.SelectedValue != null
            ? $"sales.status = '{ComboPaidStatus.SelectedValue}'" : "";

        string searchTextCondition = "";
        if (!string.IsNullOrEmpty(TxtSearch.Text))
        {
            // The % on each side matches the text anywhere in sale_code; any % or _ the user types
            // still acts as a LIKE wildcard.
            string search = TxtSearch.Text.Replace("\\", "\\\\").Replace("'", "''");
            searchTextCondition = "sales.sale_code LIKE '%" + search + "%'";
        }

        // Empty conditions are dropped, so when every filter is blank no WHERE clause is added;
        // the rest are joined with AND.
        var conditions = new List<string> { dateFromCondition, dateToCondition, customerCondition, paymentCondition, searchTextCondition }
            .Where(c => !string.IsNullOrEmpty(c));

        if (conditions.Any())
        {
            // The base query ends in whitespace, and the trailing space here keeps the GROUP BY
            // text apart from the last condition.
            qry += "WHERE " + string.Join(" AND ", conditions) + " ";
        }

        qry += @"
            GROUP BY 
                sales.sale_id, 
                sales.sale_code, 
                users.username, 
                customers.customer_name, 
                FORMAT(sales.total_amount,2), 
                discountfees.discount_value, 
                servicefees.service_value, 
                sales.status;
        ";
        // Captured before the await. For example, this load takes 3, a filter change then starts a
        // load with 4, and when load 3 finishes it sees 4 and leaves the grid alone.
        int loadVersion = ++_loadVersion;
        var dt = await SQLHelper.DGFillAsync(qry);
        // A newer load of either report type has started meanwhile, so this older result is dropped.
        if (loadVersion != _loadVersion) return;
        _SaleDT = dt;
        DGSaleReport.ItemsSource = _SaleDT.DefaultView;
        // LoadTotal and the chart read DGSaleReport.Items, so they must run after
        // ItemsSource is replaced.
        LoadTotal("sale_total_amount");
        BarLoadFromDataGrid();
    }

    private void ComboLoad()
    {
        string qry1 = $"SELECT customer_id, customer_name FROM customers";
        SQLHelper.ShowAllComboFills(qry1, ComboCustomer, "customer_name", "customer_id", "Walk-in Customer");
        ComboCustomer.SelectedIndex = 0;

        // The null Value on the first item is what makes DGLoad skip the status filter.
        List<ComboBoxItemModel> paidStatuses = new List<ComboBoxItemModel>
        {
            new ComboBoxItemModel { Display = "အားလုံးပြရန်", Value = null },
            new ComboBoxItemModel { Display = "အကြွေးရောင်း", Value = "Pending" },
            new ComboBoxItemModel { Display = "လက်ငင်းရောင်း", Value = "Paid" }
        };


        ComboPaidStatus.ItemsSource = paidStatuses;
        // Raises ComboPaidStatus_SelectionChanged, which starts a DGLoad.
        ComboPaidStatus.SelectedIndex = 0;

        string qry2 = $"SELECT category_id, category_name FROM categories";
        SQLHelper.ShowAllComboFills(qry2, ComboCategory, "category_name", "category_id","အားလုံးပြရန်");
        // Setting these two combos raises handlers that run DGLoadTodaySales even while the
        // per-sale type is active.
        ComboCategory.SelectedIndex = 0;

        string qry3 = $"SELECT supplier_id, supplier_name FROM suppliers";
        SQLHelper.ShowAllComboFills(qry3, ComboSupplier, "supplier_name", "supplier_id","အားလုံးပြရန်");
        ComboSupplier.SelectedIndex = 0;
    }

    private void LoadTotal(string ColName)
    {
        // Sums the named column over the grid's items, not over _SaleDT, so the total follows what
        // the grid view holds.
        double total = 0;

        foreach (var item in DGSaleReport.Items)
        {
            // Items that are not DataRowView, such as the grid's new-row placeholder, are skipped.
            DataRowView? rowView = item as DataRowView;
            if (rowView != null)
            {
                total += Convert.ToDouble(rowView[ColName]);
            }

        }
        _ucReport.TxtTitle.Text = "စုစုပေါင်းအရောင်းတန်ဖိုး - ";
        _ucReport.TxtAmt.Text = total.ToString().StringtoMoney();
    }

    private void BtnExcelExport_Click(object sender, RoutedEventArgs e)
    {
        // The default name is "SaleReport", then today's date as day-month-year, then ".xlsx".
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Filter = "Excel Files (*.xlsx)|*.xlsx",
            FileName = "SaleReport" + DateTime.Now.Date.ToString("dd-MM-yyyy") +".xlsx"
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            // Exports the last accepted table together with the grid, and only after the user
            // confirms the dialog.
            UIHelper.ExportDataGridToExcel(_SaleDT, DGSaleReport, saveFileDialog.FileName);
        }
    }

    private void BtnDetails_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's own row, since the click does not move CurrentItem to it.
        DataRowView selectedRow = ((FrameworkElement)sender).DataContext as DataRowView;
        if (selectedRow == null) return;

        // Takes the field at index 1 of ItemArray, which follows the query's column order, and
        // passes it to the detail form as the sale id.
        int SaleID = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

        FrmRPVoucherDetail frmRPVoucherDetail = new FrmRPVoucherDetail(this,SaleID);
        // ShowDialog blocks until the detail form closes.
        frmRPVoucherDetail.ShowDialog();
    }

    private void SetVoucherColumns()
    {
        // Clearing first makes a switch of report type replace the columns instead of adding to
        // them.
        DGSaleReport.Columns.Clear();

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 40,
            Binding = new System.Windows.Data.Binding("No"),
            Header = "စဉ်"
        });

        // Hidden column that keeps sale_id in the column set without showing it.
        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Binding = new System.Windows.Data.Binding("sale_id"),
            Visibility = Visibility.Hidden
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("sale_code"),
            Header = "Voucher No"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            MinWidth = 80,
            Binding = new System.Windows.Data.Binding("username"),
            Header = "ရောင်းချသူ"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            MinWidth = 120,
            Binding = new System.Windows.Data.Binding("customer"),
            Header = "ဝယ်ယူသူ"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("sale_grand_total"),
            Header = "စုစုပေါင်း",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("discount"),
            Header = "Discount",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("services"),
            Header = "Services",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 150,
            Binding = new System.Windows.Data.Binding("sale_total_amount"),
            Header = "ကျသင့်ငွေ",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 150,
            Binding = new System.Windows.Data.Binding("formatted_sale_date"),
            Header = "ရောင်းချချိန်",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 70,
            Binding = new System.Windows.Data.Binding("status"),
            Header = "ပေးချေမှု"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("payment_type"),
            Header = "စနစ်"
        });

        // Builds one button per row. Its Click goes to BtnDetails_Click, where the button's
        // DataContext is that row's DataRowView.
        DataTemplate buttonTemplate = new DataTemplate();
        FrameworkElementFactory buttonFactory = new FrameworkElementFactory(typeof(Button));
        buttonFactory.SetValue(ContentProperty, "Sale Details");
        buttonFactory.SetValue(BackgroundProperty, new SolidColorBrush(Color.FromRgb(17, 139, 80)));
        buttonFactory.SetValue(ForegroundProperty, Brushes.White);
        buttonFactory.SetValue(WidthProperty, 100.0);
        buttonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler(BtnDetails_Click));
        buttonTemplate.VisualTree = buttonFactory;

        DGSaleReport.Columns.Add(new DataGridTemplateColumn
        {
            Width = 100,
            Header = "အသေးစိတ်",
            CellTemplate = buttonTemplate,
        });
    }

    private void SetTodaySalesColumns()
    {
        // Cleared for the same reason as in SetVoucherColumns, so the per-item columns replace the
        // voucher ones.
        DGSaleReport.Columns.Clear();

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 40,
            Binding = new System.Windows.Data.Binding("No"),
            Header = "စဉ်"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Binding = new System.Windows.Data.Binding("sale_item_id"),
            Visibility = Visibility.Hidden
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Binding = new System.Windows.Data.Binding("sale_code"),
            Width = 100,
            Header = "Voucher No",
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            MinWidth = 150,
            Binding = new System.Windows.Data.Binding("product_name"),
            Header = "အမည်"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 40,
            Binding = new System.Windows.Data.Binding("quantity"),
            Header = "Qty"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 50,
            Binding = new System.Windows.Data.Binding("unit_name"),
            Header = "ယူနစ်"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 120,
            Binding = new System.Windows.Data.Binding("category_name"),
            Header = "အမျိုးအစား"
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 120,
            Binding = new System.Windows.Data.Binding("selling_price"),
            Header = "ရောင်းဈေး",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 120,
            Binding = new System.Windows.Data.Binding("total_price"),
            Header = "စုစုပေါင်း",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 150,
            Binding = new System.Windows.Data.Binding("sale_time"),
            Header = "ရောင်းချရက်စွဲ",
            ElementStyle = NumberCellStyle
        });

        DGSaleReport.Columns.Add(new DataGridTextColumn
        {
            Width = 100,
            Binding = new System.Windows.Data.Binding("sold_by"),
            Header = "ရောင်းချသူ"
        });
    }

    /// <summary>
    /// One static right-aligned TextBlock style shared by every numeric column in both layouts.
    /// </summary>
    static readonly Style NumberCellStyle = new Style(typeof(TextBlock))
    {
        Setters = {
            new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right)
        }
    };

    private void ComboReportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Shows Voucher1 and Voucher2 for the per-sale type or Consign1 and Consign2 for the
        // per-item type, and sets the columns before starting the load, so the new rows bind to
        // the matching columns.
        if (ComboReportType.SelectedIndex == 0)
        {
            //Voucher
            Consign1.Visibility = Visibility.Hidden;
            Consign2.Visibility = Visibility.Hidden;
            Voucher1.Visibility = Visibility.Visible;
            Voucher2.Visibility = Visibility.Visible;
            TxtSearchType.Text = "Voucher အမှတ်ဖြင့်ရှာရန်  ";
            SetVoucherColumns();

            DGLoad();
        
        } else if(ComboReportType.SelectedIndex == 1)
        {
            //Consignments
            Consign1.Visibility = Visibility.Visible;
            Consign2.Visibility = Visibility.Visible;
            Voucher1.Visibility = Visibility.Hidden;
            Voucher2.Visibility = Visibility.Hidden;
            TxtSearchType.Text = "ပစ္စည်းအမည်ဖြင့်ရှာရန်  ";
            SetTodaySalesColumns();
            DGLoadTodaySales();
        }
    }

    private async Task DGLoadTodaySales()
    {
        // The LEFT JOINs to purchase order items repeat a sale item once for each purchase order
        // line of its product. None of those columns are selected, so DISTINCT collapses the
        // copies. WHERE 1 = 1 lets every filter below append " AND ...".
        var qry = @"
        SELECT DISTINCT
            si.sale_item_id, 
            s.sale_code,
            p.name AS product_name, 
            si.quantity, 
            u.unit_name, 
            c.category_name, 
            si.price AS selling_price,
            (si.price * si.quantity) AS total_price,
            DATE_FORMAT(s.sale_date,'%d/%m/%Y') AS sale_time, 
            usr.username AS sold_by 
        FROM saleitems si
        JOIN sales s ON si.sale_id = s.sale_id
        JOIN products p ON si.product_id = p.product_id
        JOIN units u ON si.unit_id = u.unit_id
        LEFT JOIN categories c ON p.category_id = c.category_id
        JOIN users usr ON s.user_id = usr.user_id
        LEFT JOIN purchaseorderitems poi ON p.product_id = poi.product_id
        LEFT JOIN purchaseorders po ON poi.purchase_order_id = po.purchase_order_id
        WHERE 1 = 1
    ";

        if (DPFrom.SelectedDate.HasValue)
            qry += $" AND DATE(s.sale_date) >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'";

        if (DPTo.SelectedDate.HasValue)
            qry += $" AND DATE(s.sale_date) <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'";

        if (ComboCategory.SelectedValue != null)
            qry += $" AND c.category_id = '{ComboCategory.SelectedValue}'";

        // Keeps an item if its product appears on any purchase order from the chosen supplier;
        // rows with no purchase order fail this condition.
        if (ComboSupplier.SelectedValue != null)
            qry += $" AND po.supplier_id = '{ComboSupplier.SelectedValue}'";

        if (!string.IsNullOrWhiteSpace(TxtSearch.Text))
        {
            // Escape backslashes and single quotes so the search text stays inside the string literal
            string search = TxtSearch.Text.Replace("\\", "\\\\").Replace("'", "''");
            qry += " AND p.name LIKE '%" + search + "%'";
        }

        // Highest sale_item_id first.
        qry += " ORDER BY si.sale_item_id DESC;";

        int loadVersion = ++_loadVersion;
        var dt = await SQLHelper.DGFillAsync(qry);
        // The same version check as in DGLoad, drawn from the same counter, so a per-sale load and
        // a per-item load also supersede each other.
        if (loadVersion != _loadVersion) return;
        _SaleDT = dt;
        DGSaleReport.ItemsSource = _SaleDT.DefaultView;
        // total_price is price times quantity; for example, 3 × 1500 gives 4500. The chart is not
        // redrawn here and keeps what DGLoad last drew.
        LoadTotal("total_price");
    }

    private void ComboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Runs whatever the report type, because category and supplier filter only the per-item
        // query.
        DGLoadTodaySales();
    }

    private void ComboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        DGLoadTodaySales();
    }
}
