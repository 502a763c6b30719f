/*
 * Shows the line items of one sale in a grid and lets the user print that sale. The sale id and
 * the report page that opened the form are stored at construction. Loading the window runs the
 * detail query for that id into DGDetail. The print button hands the report page and this form to
 * an invoice window. The invoice window is chosen by the paper size in the application settings.
 */
using System.Data;
using System.Windows;
using System.Windows.Input;

namespace ZaltaLio.Form
{
    /// <summary>
    /// FrmRPVoucherDetail စာမျက်နှာသည် အရောင်းဘောက်ချာ၏ အသေးစိတ်အချက်အလက်များကို ပြသပေးသည်။
    /// </summary>
    public partial class FrmRPVoucherDetail : Window
    {
        /// <summary>
        /// ဤဖောင်ကိုဖွင့်ခဲ့သော UCRPSale ကို ရည်ညွှန်းသည့် variable။
        /// </summary>
        private UC.Reports.UCRPSale _ucrpSale;
        
        /// <summary>
        /// ရွေးချယ်ထားသော အရောင်းဘောက်ချာ၏ ID ကို သိမ်းဆည်းထားသည့် Variable။
        /// </summary>
        private int _saleId;

        
        /// <summary>
        /// FrmRPVoucherDetail ကို initialize လုပ်ပေးသည်။
        /// </summary>
        /// <param name="ucrpSale">References UCRPSale Constructor.</param>
        public FrmRPVoucherDetail(UC.Reports.UCRPSale ucrpSale, int saleId)
        {
            InitializeComponent();
            this._ucrpSale = ucrpSale;
            this._saleId = saleId;
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Awaits the query off the UI path, then binds the resulting table's default view to the
        /// grid. Window_Loaded starts it without awaiting.
        /// </summary>
        private async void DGLoad()
        {
            // Produces one row per sale item. FOC quantities come from a left join and become 0
            // when the item has none. The custom parameter subquery keeps only MAX(parameter_body)
            // per sale and product, so it adds at most one row per item. A missing parameter is
            // appended as an empty string to the product name. totalPrice is price times quantity,
            // formatted to two decimals.
            string query = $@"
                SELECT 
                    saleitems.sale_item_id, 
                    CONCAT(products.name, ' ', COALESCE(cp.parameter_body, '')) AS name, 
                    SUM(saleitems.quantity) AS total_quantity, 
                    COALESCE(SUM(focsales.quantity), 0) AS foc_quantity, 
                    units.unit_name, 
                    saleitems.price, 
                    FORMAT((saleitems.price * saleitems.quantity),2) AS totalPrice 
                FROM saleitems
                LEFT JOIN products ON saleitems.product_id = products.product_id 
                LEFT JOIN units ON saleitems.unit_id = units.unit_id 
                LEFT JOIN focsales ON saleitems.sale_id = focsales.sale_id AND saleitems.product_id = focsales.product_id 
                LEFT JOIN (
                    SELECT sale_id, product_id, MAX(parameter_body) AS parameter_body
                    FROM customparameters
                    GROUP BY sale_id, product_id
                ) cp ON saleitems.sale_id = cp.sale_id AND saleitems.product_id = cp.product_id
                WHERE saleitems.sale_id = {_saleId} 
                GROUP BY 
                    saleitems.product_id, 
                    units.unit_name, 
                    saleitems.price, 
                    saleitems.sale_item_id, 
                    products.name, 
                    cp.parameter_body
                ORDER BY saleitems.sale_item_id;

            ";

            DataTable dt = await SQLHelper.DGFillAsync(query);
            DGDetail.ItemsSource = dt.DefaultView;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DGLoad();
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Only these two exact setting strings select the A4/A5 invoice window. Any other
            // paper size value uses FrmInvoiceWindow. Either window is shown modally over this
            // form.
            if(Properties.Settings.Default.PaperSize == "A4 (210mm x 297mm)" || Properties.Settings.Default.PaperSize == "A5 (148mm x 210mm)")
            {
                FrmInvoiceA4A5Window frmInvoiceA4A5Window = new FrmInvoiceA4A5Window(_ucrpSale, this);
                frmInvoiceA4A5Window.ShowDialog();
            }
            else
            {
                FrmInvoiceWindow frmInvoiceWindow = new FrmInvoiceWindow(_ucrpSale, this);
                frmInvoiceWindow.ShowDialog();
            }
        }
    }
}
