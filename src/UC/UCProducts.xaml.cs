/*
 * Shows rows of products whose type is 'product' in a paged, searchable grid, and opens the
 * dialogs that add, edit, price, import and export them. DGLoad builds either a name-filtered or
 * an unfiltered query, using LIMIT and OFFSET worked out from the page number, and binds the
 * result. UpdatePaginationInfo then counts rows to set totalPages and the pager buttons.
 * currentPage and totalPages are shared state: the search box resets currentPage to 1, Next and
 * Prev move it within 1..totalPages, and DeleteProduct reloads the current page. Row buttons read
 * the product id from the clicked row and store it in EditID before opening FrmAddProduct with
 * this control.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.Properties;
using Notification.Wpf;
using LiveCharts.Wpf;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace ZaltaLio.UC
{
    public partial class UCProducts : UserControl
    {
        /// <summary>
        /// EditID is 0 when adding. Otherwise it holds the product_id of the row whose Edit or
        /// Delete button was clicked last.
        /// </summary>
        public int EditID = 0;
        private NotificationManager noman = new NotificationManager();

        public int currentPage = 1;
        /// <summary>
        /// pageSize is read from settings once, when the control is constructed. It is used both
        /// for LIMIT and as the divisor for totalPages.
        /// </summary>
        private int pageSize = Settings.Default.RowCount; // Number of rows per page
        private DataTable? _dt;
        private int totalPages;

        public UCProducts()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load uses no filter and page 1. The returned Task is not awaited, so the
            // handler returns before the grid is filled.
            DGLoad(String.Empty, 1, pageSize);
        }

        public async Task DGLoad(string name, int currentPage, int pageSize)
        {
            // Page 3 with a pageSize of 20 gives offset 40, so rows 41 to 60 in descending
            // product_id order are fetched.
            int offset = (currentPage - 1) * pageSize;
            string qry;

            // The two query forms differ only in their WHERE clause. The search form adds a LIKE
            // on name, with the term escaped by MySqlHelper.EscapeString and wrapped in % so it
            // matches anywhere in the name. FORMAT(...,2) returns the prices as text with two
            // decimals. The LEFT JOINs keep products that have no unit or category; their names
            // come back null.
            qry = string.IsNullOrEmpty(name)
                ? $@"SELECT 
                products.product_id,
                products.product_code,
                products.name,
                FORMAT(products.price, 2) AS price,
                FORMAT(products.w_price, 2) AS w_price,
                FORMAT(products.w2_price,2) AS w2_price,
                units.unit_name,
                categories.category_name
            FROM 
                products 
            LEFT JOIN 
                units ON products.unit_id = units.unit_id 
            LEFT JOIN 
                categories ON products.category_id = categories.category_id 
            WHERE products.type = 'product'
            ORDER BY products.product_id DESC
            LIMIT {pageSize} OFFSET {offset};"
                : $@"SELECT 
                products.product_id,
                products.product_code,
                products.name,
                FORMAT(products.price, 2) AS price,
                FORMAT(products.w_price, 2) AS w_price,
                FORMAT(products.w2_price,2) AS w2_price,
                units.unit_name,
                categories.category_name
            FROM 
                products 
            LEFT JOIN 
                units ON products.unit_id = units.unit_id 
            LEFT JOIN 
                categories ON products.category_id = categories.category_id 
            WHERE products.name LIKE '%{MySqlHelper.EscapeString(name)}%' and products.type = 'product'
            ORDER BY products.product_id DESC
            LIMIT {pageSize} OFFSET {offset};";

            // The grid is bound to the table's DefaultView. DGFill's "No" column comes first, so
            // product_id is at ItemArray index 1, which the row buttons read.
            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGProduct.ItemsSource = dt.DefaultView;
            // Pagination is refreshed after the rows are bound, so the label and buttons describe
            // the page just shown.
            UpdatePaginationInfo(name, currentPage, pageSize);
        }

        private void UpdatePaginationInfo(string name, int currentPage, int pageSize)
        {
            // The count query applies only the name filter when a term is given.
            string totalCountQuery = string.IsNullOrEmpty(name)
                ? "SELECT COUNT(*) FROM products"
                : $"SELECT COUNT(*) FROM products WHERE name LIKE '%{MySqlHelper.EscapeString(name)}%'";

            int totalRecords = Convert.ToInt32(SQLHelper.getData(totalCountQuery));
            // Rounds up so a partial last page still counts: 45 records at 20 per page gives 2.25,
            // so 3 pages. Zero records gives 0 pages, which shows "Page 1 of 0" with both Prev and
            // Next disabled.
            totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);

            PageLabel.Content = $"Page {currentPage} of {totalPages}";
            PrevButton.IsEnabled = currentPage > 1;
            NextButton.IsEnabled = currentPage < totalPages;
        }

        private void DeleteProduct(int productid)
        {
            // Nothing is deleted unless the user answers Yes.
            MessageBoxResult result = MessageBox.Show("Do you want to delete this item?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // productid is an int read from the grid row, so it is placed straight into the
                // SQL text.
                string qrydel = $"DELETE FROM products WHERE product_id = {productid}";

                try
                {
                    // A database failure is shown as an error notification instead of propagating,
                    // and the grid reloads either way.
                    SQLHelper.ExeQuery(qrydel);
                }
                catch (Exception ex)
                {
                    noman.Show("Error", ex.Message, NotificationType.Error);

                }
                // Reloads the current page with an empty search term, so the grid shows unfiltered
                // rows even if TxtSearch still holds text.
                DGLoad(String.Empty, currentPage, pageSize);
            }
        }

        private void BtnCatUnit_Click(object sender, RoutedEventArgs e)
        {
            FrmCatNUnit d = new FrmCatNUnit(this);
            d.ShowDialog();
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("You Clicked Test Button!");
        }

        private void BtnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            // Reset to 0 so an id left over from an earlier Edit or Delete click is not in EditID
            // when FrmAddProduct is created.
            EditID = 0;
            FrmAddProduct f = new FrmAddProduct(this);
            f.ShowDialog();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change restarts at page 1, because the filtered result may have fewer
            // pages than the current page number.
            currentPage = 1;
            DGLoad(TxtSearch.Text, 1, pageSize);
        }

        private void BtnPrice_Click(object sender, RoutedEventArgs e)
        {
            // Only users whose role is not "cashier" can open the price adjustment form; cashiers
            // get an error notification instead.
            if (Variables.usrRole != "cashier")
            {
                FrmPriceAdjust f = new FrmPriceAdjust(this);
                f.ShowDialog();
            }
            else
            {
                noman.Show("Error", "ယခုအကောင့်ဖြင့် ဈေးနှုန်းပြောင်းလဲ၍မရနိုင်ပါ။", NotificationType.Error);
            }
        }

        private void BtnStockImport_Click(object sender, RoutedEventArgs e)
        {
            FrmStockImportExcel f = new FrmStockImportExcel(this);
            f.ShowDialog();
        }

        /// <summary>
        /// Paging reloads with the search term, so a typed filter is kept across pages.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard against totalPages keeps a click from moving past the last page, even if
            // the button's enabled state is stale.
            if (currentPage < totalPages)
            {
                currentPage++;
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                DGLoad(TxtSearch.Text, currentPage, pageSize);
            }
        }

        private void BtnPriceExport_Click(object sender, RoutedEventArgs e)
        {
            FrmExportPriceList f = new FrmExportPriceList();
            f.ShowDialog();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's own row. Index 1 is product_id, after DGFill's "No" column.
            DataRowView? rowview = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(rowview.Row.ItemArray[1]);
            FrmAddProduct f = new FrmAddProduct(this);
            f.ShowDialog();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowview = (DataRowView)((Button)sender).DataContext;
            // The id is stored in EditID as well as passed to DeleteProduct.
            EditID = Convert.ToInt32(rowview.Row.ItemArray[1]);
            DeleteProduct(EditID);
        }

        private void BtnServices_Click(object sender, RoutedEventArgs e)
        {
            FrmAddServices f = new FrmAddServices();
            f.ShowDialog();
        }

        private void BtnUnitConvert_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rowview = (DataRowView)((Button)sender).DataContext;
            // The unit conversion form receives the id directly rather than through EditID.
            int productid = Convert.ToInt32(rowview.Row.ItemArray[1]);
            FrmAddUnitConversion f = new FrmAddUnitConversion(productid);
            f.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            FrmExportPriceList f = new FrmExportPriceList();
            f.ShowDialog();
        }
    }
}
