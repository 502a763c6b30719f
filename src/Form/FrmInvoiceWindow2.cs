using ZaltaLio.UC.Reports;

namespace ZaltaLio.Form
{
    /// <summary>Receipt reprint of the sale shown in the sale report's voucher detail, on the receipt's XAML.</summary>
    public class FrmInvoiceWindow2 : FrmInvoiceWindow
    {
        public FrmInvoiceWindow2(UCRPSale report, FrmRPVoucherDetail voucher) : base(report, voucher)
        {
        }
    }
}
