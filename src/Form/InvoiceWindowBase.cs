using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.Properties;
using ZaltaLio.UC.Reports;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.Form
{
    /// <summary>One printed line. Foc is null when nothing was given free.</summary>
    public record InvoiceLine(string Name, string Qty, string Unit, string Price, string Total, string Foc);

    /// <summary>
    /// What the invoice windows share: the values they show (each window is its own
    /// DataContext and binds to these), printing and saving of the panel, and closing.
    /// </summary>
    public class InvoiceWindowBase : Window
    {
        private FrameworkElement _panel;

        public string Code { get; private set; }
        public string Date { get; private set; }
        public string Customer { get; private set; }
        public List<InvoiceLine> Lines { get; private set; }
        /// <summary>Label and amount of each line under the items, payment type last.</summary>
        public List<KeyValuePair<string, string>> Totals { get; private set; }

        /// <summary>The cart of the sale page. Mode 0 is a preview with no code yet; mode 1 follows the committed sale and prints once loaded.</summary>
        protected void Load(FrameworkElement panel, UCSalePage page, int mode)
        {
            Code = mode == 1 ? SQLHelper.getData("SELECT sale_code FROM sales ORDER BY sale_id DESC LIMIT 1") : "-";
            Date = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            DataTable cus = page._cusId == 0 ? null
                : SQLHelper.GetMultipleData("SELECT customer_name FROM customers WHERE customer_id = @id", "@id", page._cusId);
            Customer = cus?.Rows.Count > 0 ? cus.Rows[0][0].ToString() : "Walk-in Customer";
            Lines = page.GetCurrentCartAsDataTable().AsEnumerable().Select(r => new InvoiceLine(
                r["product_name"].ToString(), Num(r["quantity"]), r["unit_name"].ToString(), Money(r["price"]),
                Money(((decimal)r["quantity"] - (decimal)r["foc_quantity"]) * (decimal)r["price"]),
                (decimal)r["foc_quantity"] > 0 ? Num(r["foc_quantity"]) + " " + r["foc_unit_name"] : null)).ToList();
            Totals = new() { new("Total", page.TxtTotal.Text), new("Discount", page.TxtDiscount.Text), new("Tax", page.TxtTax.Text),
                new("Delivery", page.TxtDeli.Text), new("Grand Total", page.TxtGrandTotal.Text), new("Paid", page.TxtPaid.Text),
                new("Change", page.TxtChange.Text), new("Payment", page.ComboPayments.Text) };
            Show(panel);
            if (mode == 1) Loaded += BtnPrint_Click;
        }

        /// <summary>A recorded sale: the lines of the voucher detail and the sale row chosen in the report.</summary>
        protected void Load(FrameworkElement panel, UCRPSale report, FrmRPVoucherDetail voucher)
        {
            DataRowView sale = (DataRowView)report.DGSaleReport.CurrentItem;
            Code = sale["sale_code"].ToString();
            Date = sale["formatted_sale_date"].ToString();
            Customer = sale["customer"].ToString();
            Lines = voucher.DGDetail.Items.OfType<DataRowView>().Select(r => new InvoiceLine(
                r["name"].ToString(), Num(r["total_quantity"]), r["unit_name"].ToString(), Money(r["price"]),
                Money(r["totalPrice"]), Convert.ToDecimal(r["foc_quantity"]) > 0 ? Num(r["foc_quantity"]) : null)).ToList();
            // sale_grand_total is the items plus tax (total_amount - services + discount), sale_total_amount the amount due.
            Totals = new() { new("Total (incl. Tax)", Money(sale["sale_grand_total"])), new("Discount", Money(sale["discount"])),
                new("Delivery", Money(sale["services"])), new("Grand Total", Money(sale["sale_total_amount"])),
                new("Payment", sale["payment_type"].ToString()) };
            Show(panel);
        }

        private void Show(FrameworkElement panel)
        {
            _panel = panel;
            DataContext = this;
        }

        private static string Num(object value) => Convert.ToDecimal(value).ToString("0.##");

        private static string Money(object value) => value.ToString().StringtoMoney();

        /// <summary>
        /// Prints the panel on the default printer (FrmPrinterSettings sets it) at the width of
        /// the paper size: 58 or 80 mm rolls, A5 148 mm, A4 210 mm.
        /// </summary>
        protected void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            string size = Settings.Default.PaperSize ?? "";
            double width = (size.StartsWith("58") ? 58 : size.Contains("A5") ? 148 : size.Contains("A4") ? 210 : 80) * 96 / 25.4;
            double oldWidth = _panel.Width;
            try
            {
                _panel.Width = width - _panel.Margin.Left - _panel.Margin.Right;
                _panel.Measure(new Size(width, double.PositiveInfinity));
                _panel.Arrange(new Rect(_panel.DesiredSize));
                new PrintDialog().PrintVisual(_panel, "Invoice " + Code);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Print failed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _panel.Width = oldWidth;
            }
        }

        protected void BtnSaveImage_Click(object sender, RoutedEventArgs e)
        {
            UIHelper.SavePanelAsImage(_panel, Settings.Default.PaperSize.Contains("A5") ? "A5" : "A4");
        }

        protected void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        protected void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
