/*
 * Lists service products in a grid and appends a sale item to the sale page's voucher panel each
 * time a row's add button is clicked. The grid starts on the table passed to the constructor.
 * Searching swaps it for rows read from the database, and an empty search restores the original
 * table. Items reach the sale page at the moment of each click, so the save and close buttons only
 * close the window.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;
using ZaltaLio.UC.Sales;
using Notification.Wpf;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FormCartAddService.xaml
    /// </summary>
    public partial class FormCartAddService : Window
    {
        private UCSalePage _ucSalePage;
        DataTable _itemTable;
        NotificationManager notiman = new NotificationManager();

        public FormCartAddService(UCSalePage ucSalePage, DataTable itemTable)
        {
            InitializeComponent();
            _ucSalePage = ucSalePage;
            _itemTable = itemTable;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The row comes from the grid, which is bound to a DefaultView, so its DataContext is
            // a DataRowView. The same column positions are read whether the grid shows the
            // original table or the SELECT * search results.
            DataRowView selectedRow = (DataRowView)((FrameworkElement)sender).DataContext;
            int productId = Convert.ToInt32(selectedRow.Row.ItemArray[1]);

            string price = string.Empty;
            price = selectedRow.Row.ItemArray[4].ToString();
            // The current child count is the index the new item will have in the panel, for
            // example 0 for the first item. Quantity is always 1, and repeated clicks add separate
            // items. Column 4 is converted through a string, so an empty value throws
            // FormatException.
            UCSaleItem newItem = new UCSaleItem(_ucSalePage, _ucSalePage.PnlVoucherContainer.Children.Count, Convert.ToInt32(selectedRow.Row.ItemArray[1]),
                                       selectedRow.Row.ItemArray[3].ToString(),1, string.Empty,Convert.ToDecimal(price));

            _ucSalePage.PnlVoucherContainer.Children.Add(newItem);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DGServices.ItemsSource = _itemTable.DefaultView;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TxtSearch.Text))
            {
                // An empty search box brings back the in-memory table without querying the
                // database.
                DGServices.ItemsSource = _itemTable.DefaultView;
            }
            else
            {
                // Define a SQL query with a LIKE clause for searching
                string query = string.Format("SELECT * FROM products WHERE name LIKE '%{0}%' AND type='service'", MySqlHelper.EscapeString(TxtSearch.Text));

                // Fill the DataTable with the search results
                DataTable filteredData = SQLHelper.DGFill(query);

                // When no table comes back, the grid keeps whatever it showed before.
                if (filteredData != null)
                {
                    DGServices.ItemsSource = filteredData.DefaultView;
                }
            }
        }
    }
}
