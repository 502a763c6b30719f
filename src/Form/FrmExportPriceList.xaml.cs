/*
 * Shows a window that loads every product, with its category and unit names, into a grid and lets
 * the user save that grid to an .xlsx file. On load it starts an asynchronous query that fills
 * priceDT, and it shows the total product count. Export hands both the table and the grid to
 * UIHelper.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmExportPriceList.xaml
    /// </summary>
    public partial class FrmExportPriceList : Window
    {
        DataTable priceDT;
        public FrmExportPriceList()
        {
            InitializeComponent();
        }
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name appends today's date in day-month-year form to "PriceList".
            var sfd = new SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx", FileName = "PriceList" + DateTime.Now.Date.ToString("dd-MM-yyyy") + ".xlsx" };
            if (sfd.ShowDialog() == true)
            {
                // priceDT is set only after LoadProducts has finished its query.
                UIHelper.ExportDataGridToExcel(priceDT, DGPriceList, sfd.FileName);
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void BtnFClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // LoadProducts is async void and is not awaited, so the count query runs before the
            // grid is filled.
            LoadProducts();
            string query = "SELECT count(*) FROM products";
            TxtCount.Text = SQLHelper.getData(query);
        }
        private async void LoadProducts()
        {
            // LEFT JOINs keep products that have no unit or category, which then show empty names.
            string qry = "SELECT products.product_code, products.name, categories.category_name ,products.price, products.w_price, products.w2_price, units.unit_name " + "FROM products " + "LEFT JOIN units ON products.unit_id = units.unit_id " + "LEFT JOIN categories ON products.category_id = categories.category_id " + "ORDER BY `products`.`product_id` ASC";
            priceDT = await SQLHelper.DGFillAsync(qry);
            DGPriceList.ItemsSource = priceDT.DefaultView;
                       
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
        // WPF's DragMove requires the left button to be down, so the window is moved only then.
        if (e.LeftButton == MouseButtonState.Pressed)
            DragMove();
        }
    }
}
