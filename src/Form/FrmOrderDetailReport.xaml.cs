using System;
using System.Data;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmOrderDetailReport.xaml
    /// </summary>
    public partial class FrmOrderDetailReport : Window
    {
        /// <summary>
        /// Purchase order whose items are listed.
        /// </summary>
        private int _purchaseID;
        public FrmOrderDetailReport(int purchaseID)
        {
            InitializeComponent();
            _purchaseID = purchaseID;
        }

        #region Mouse Event
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }

        }
        #endregion

        #region Function

        /// <summary>
        /// async void with no catch, so an error from the query is not handled here.
        /// </summary>
        private async void DGLoad()
        {
            // The joins leave out items whose product or unit row is missing. The id is an int, so
            // only a number goes into the SQL.
            string qry = $@"SELECT poi.purchase_order_item_id, p.name, poi.quantity, u.unit_name, poi.unit_price " +
                $" FROM " +
                $"purchaseorderitems poi INNER JOIN purchaseorders po ON poi.purchase_order_id = po.purchase_order_id INNER JOIN " +
                $"products p ON poi.product_id = p.product_id INNER JOIN units u ON poi.unit_id = u.unit_id" +
                $" WHERE poi.purchase_order_id = {_purchaseID};";

            DataTable dt = await SQLHelper.DGFillAsync(qry);

            DGPurchaseDetail.ItemsSource = dt.DefaultView;

        }

        private void ColumnHeader(DataGrid dg)
        {
            dg.Columns[0].MinWidth = 40;
            dg.Columns[0].Header = "စဉ်";

            dg.Columns[1].Visibility = Visibility.Collapsed;

            dg.Columns[2].MinWidth = 150;
            dg.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            dg.Columns[2].Header = "အမည်";

            dg.Columns[3].Width = 100;
            dg.Columns[3].Header = "အရေအတွက်";

            dg.Columns[4].Width = 100;
            dg.Columns[4].Header = "ယူနစ်";

            dg.Columns[5].Width = 150;
            dg.Columns[5].Header = "တစ်ခုဝယ်ဈေး";

        }
        #endregion
        #region Button_Click

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        /// <summary>
        /// ColumnHeader is not called here, so the grid keeps its generated headers.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DGLoad();


        }
    }
}
