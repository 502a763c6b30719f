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

        /// <summary>The reprint from the sale report, as FrmInvoiceA4A5Window2.</summary>
        protected FrmInvoiceA4A5Window(UCRPSale report, FrmRPVoucherDetail voucher)
        {
            InitializeComponent();
            Load(PnlInvoice, report, voucher);
        }
    }
}
