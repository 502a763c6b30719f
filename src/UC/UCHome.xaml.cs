/*
 * Builds the home dashboard: four count cards, a grid of today's sold items, and two charts drawn
 * from cached data. The constructor starts the card queries and the grid query without waiting for
 * them. Their results reach the controls through Application.Current.Dispatcher.Invoke, because
 * they finish off the UI thread. On Loaded, UIHelper.PreloadChartDataAsync is awaited before
 * HomeDataCache is read, so the charts use whatever data that call leaves in the cache.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Form;
using ZaltaLio.Classes;
using System.Threading.Tasks;

namespace ZaltaLio.UC
{
    public partial class UCHome : UserControl
    {
        public UCHome()
        {
            InitializeComponent();
            // Neither call blocks, so the constructor returns at once and the cards and grid fill
            // in later.
            LoadCards();
            DGLoad();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Awaiting here makes sure the cache is filled before the two chart methods read it.
            await UIHelper.PreloadChartDataAsync();

            LoadCachedMonthlyChart();
            LoadCachedChart();
        }

        private void LoadCards()
        {
            
            // Order matters: each result is placed into a card by its index in this array.
            var queries = new[]
            {
                "SELECT COUNT(product_id) FROM products",
                "SELECT COUNT(*) FROM inventory WHERE quantity < 10",
                "SELECT COUNT(*) FROM productsnearexpiry",
                $"SELECT COUNT(*) FROM sales WHERE DATE(sale_date) = '{DateTime.Now:yyyy-MM-dd}'"
            };

            // All four queries start at once, not one after another.
            var tasks = queries.Select(q => SQLHelper.GetDataAsync(q)).ToArray();

            // The continuation runs on a pool thread, which is why the card updates go through the
            // Dispatcher.
            Task.WhenAll(tasks).ContinueWith(t =>
            {
                // If any query faults, WhenAll faults too, no card is updated and the exception is
                // not rethrown.
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var results = t.Result;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        TxtQty.Text = results[0];
                        TxtLow.Text = results[1];
                        TxtExpiry.Text = results[2];
                        TxtSaleToday.Text = results[3];
                    });
                }
            });
        }

        private void LoadCachedChart()
        {
            var data = HomeDataCache.TopSalesChartData;

            // When the cache holds no data, the existing chart is left as it is.
            if (data == null) return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                salesChart.Series = new SeriesCollection
                {
                    new ColumnSeries
                    {
                        Title = "Quantity Sold",
                        Values = new ChartValues<int>(data.Select(d => d.Quantity))
                    }
                };
                
                // Clearing first stops repeated loads from stacking extra axes on the same chart.
                salesChart.AxisX.Clear();
                // Separator Step 1 shows a label for every product instead of letting the chart
                // skip some.
                salesChart.AxisX.Add(new Axis
                {
                    Title = "ကုန်ပစ္စည်းအမည်",
                    Labels = data.Select(d => d.Name).ToList(),
                    LabelsRotation = 15,
                    FontSize = 10,
                    Separator = new LiveCharts.Wpf.Separator { Step = 1 }
                });

                salesChart.AxisY.Clear();
                // N0 shows whole numbers with group separators, e.g. 1234.5 becomes "1,235".
                // MinValue 0 keeps the axis starting at zero.
                salesChart.AxisY.Add(new Axis
                {
                    Title = "ရောင်းချသည့်အရေအတွက်",
                    LabelFormatter = value => value.ToString("N0"),
                    MinValue = 0,
                    FontSize = 10,
                    Separator = new LiveCharts.Wpf.Separator { Step = 1 }
                });
            });
        }

        private void LoadCachedMonthlyChart()
        {
            var values = HomeDataCache.MonthlySalesData;

            if (values == null) return;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // A new chart is built on every call rather than reusing an existing one.
                var chart = new CartesianChart
                {
                    Series = new SeriesCollection
                    {
                        new LineSeries
                        {
                            Title = "Total Sales",
                            Values = new ChartValues<decimal>(values)
                        }
                    },
                    AxisX = new AxesCollection
                    {
                        new Axis
                        {
                            // Values are matched to labels by position: the first value goes under
                            // JAN, and fewer than twelve values leave the later months without
                            // points.
                            Title = "Month",
                            Labels = new[] { "JAN", "FEB", "MAR", "APR", "MAY", "JUN",
                         "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" }
                        }
                    },
                    AxisY = new AxesCollection
                    {
                        new Axis
                        {
                            // "C" formats values in the current culture's currency.
                            Title = "Total Sales",
                            LabelFormatter = value => value.ToString("C")
                        }
                    }
                };

                // Clearing MainGrid keeps only one monthly chart in it after a reload.
                MainGrid.Children.Clear();
                MainGrid.Children.Add(chart);
            });
        }

        private void DGLoad()
        {
            string qry = @"SELECT si.sale_item_id, p.name AS product_name, si.quantity, u.unit_name, c.category_name, s.sale_date AS sale_time, usr.username AS sold_by 
                           FROM saleitems si 
                           JOIN sales s ON si.sale_id = s.sale_id 
                           JOIN products p ON si.product_id = p.product_id 
                           JOIN units u ON si.unit_id = u.unit_id 
                           JOIN categories c ON p.category_id = c.category_id 
                           JOIN users usr ON s.user_id = usr.user_id 
                           WHERE DATE(s.sale_date) = CURDATE() 
                           ORDER BY si.sale_item_id DESC;";

            // Runs the query away from the UI thread, then binds the result on the UI thread.
            Task.Run(async () =>
            {
                var dt = await SQLHelper.DGFillAsync(qry);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    DGTodaySales.ItemsSource = dt.DefaultView;
                });
            });
        }
    }


}
