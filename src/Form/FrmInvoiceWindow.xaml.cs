using ZaltaLio.UC.Reports;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Receipt for the 58 mm and 80 mm rolls of the sale on a UCSalePage: mode 0 previews it
    /// before the sale, mode 1 follows the committed sale.
    /// </summary>
    public partial class FrmInvoiceWindow : InvoiceWindowBase
    {
        public FrmInvoiceWindow(UCSalePage page, int mode)
        {
            InitializeComponent();
            Load(PnlInvoice, page, mode);
        }

        /// <summary>Receipt reprint of the sale shown in the sale report's voucher detail.</summary>
        public FrmInvoiceWindow(UCRPSale report, FrmRPVoucherDetail voucher)
        {
            InitializeComponent();
            Load(PnlInvoice, report, voucher);
        }
    }
}
