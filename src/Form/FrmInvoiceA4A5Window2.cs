using ZaltaLio.UC.Reports;

namespace ZaltaLio.Form
{
    /// <summary>A4/A5 page invoice reprint of the sale shown in the sale report's voucher detail, on the page invoice's XAML.</summary>
    public class FrmInvoiceA4A5Window2 : FrmInvoiceA4A5Window
    {
        public FrmInvoiceA4A5Window2(UCRPSale report, FrmRPVoucherDetail voucher) : base(report, voucher)
        {
        }
    }
}
