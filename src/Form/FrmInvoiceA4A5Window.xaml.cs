using ZaltaLio.UC.Reports;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.Form
{
    /// <summary>
    /// A4/A5 page invoice of the sale on a UCSalePage: mode 0 previews it before the sale, mode 1
    /// follows the committed sale.
    /// </summary>
    public partial class FrmInvoiceA4A5Window : InvoiceWindowBase
    {
        public FrmInvoiceA4A5Window(UCSalePage page, int mode)
        {
            InitializeComponent();
            Load(PnlInvoice, page, mode);
        }

        /// <summary>A4/A5 page invoice reprint of the sale shown in the sale report's voucher detail.</summary>
        public FrmInvoiceA4A5Window(UCRPSale report, FrmRPVoucherDetail voucher)
        {
            InitializeComponent();
            Load(PnlInvoice, report, voucher);
        }
    }
}
