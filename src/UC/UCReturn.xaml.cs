/*
 * Switches between purchase-return, sale-return and removal views inside UCReturnHost and pages
 * through the selected one. Each child view is created on its first button click and then reused,
 * and _currentView records which one the shared Next, Prev and search handlers reload. The child
 * controls receive this control as their parent. totalPages is a public field that this code only
 * reads, so something must assign it before Next can advance. currentPage resets to 1 whenever a
 * view is opened or the search text changes.
 */
using Notification.Wpf;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.UC.Returns;

namespace ZaltaLio.UC
{
    public partial class UCReturn : UserControl
    {
        public int currentPage = 1;
        /// <summary>
        /// Page size comes from the saved RowCount setting and is read once, when the control is
        /// constructed.
        /// </summary>
        public int pageSize = Properties.Settings.Default.RowCount;
        private UCPurchaseReturns purReturn;
        private UCRemoves ucRemove;
        private UCSaleReturns uCSaleReturns;
        /// <summary>
        /// Starts at 0; while it is 0 or 1, NextButton_Click does nothing.
        /// </summary>
        public int totalPages;

        // Track which view is currently active
        public enum ReturnView { None, Purchase, Sale, Remove }
        /// <summary>
        /// None means no view has been opened yet, so the paging and search switches match no case
        /// and load nothing.
        /// </summary>
        private ReturnView _currentView = ReturnView.None;

        public UCReturn()
        {
            InitializeComponent();
        }

        private void ShowView(UserControl uc)
        {
            UCReturnHost.Children.Clear();
            UCReturnHost.Children.Add(uc);
        }

        private async void BtnPurchaseReturn_Click(object sender, RoutedEventArgs e)
        {
            if (purReturn == null)
                purReturn = new UCPurchaseReturns(this);

            _currentView = ReturnView.Purchase;
            currentPage = 1;
            ShowView(purReturn);
            // A button click loads with an empty keyword even if TxtSearch still holds text, while
            // later paging and searching use that text.
            await purReturn.PurchaseDGLoad(currentPage, pageSize, string.Empty);
        }

        private async void BtnSaleReturn_Click(object sender, RoutedEventArgs e)
        {
            if (uCSaleReturns == null)
                uCSaleReturns = new UCSaleReturns(this);

            _currentView = ReturnView.Sale;
            currentPage = 1;
            ShowView(uCSaleReturns);
            await uCSaleReturns.DGSaleReturnLoad(currentPage, pageSize, string.Empty);
        }

        private async void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (ucRemove == null)
                ucRemove = new UCRemoves(this);

            _currentView = ReturnView.Remove;
            currentPage = 1;
            ShowView(ucRemove);
            await ucRemove.RemoveDGLoad(currentPage, pageSize, string.Empty);
        }

        private async void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: with totalPages 3, clicks move the page 1 → 2 → 3, and any further click is
            // ignored.
            if (currentPage < totalPages)
            {
                currentPage++;
                switch (_currentView)
                {
                    case ReturnView.Purchase:
                        // Paging keeps the search text in the box as the keyword.
                        await purReturn.PurchaseDGLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                    case ReturnView.Sale:
                        await uCSaleReturns.DGSaleReturnLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                    case ReturnView.Remove:
                        await ucRemove.RemoveDGLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                }
            }
        }

        private async void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the Next guard at the lower bound, so the page never drops below 1.
            if (currentPage > 1)
            {
                currentPage--;
                switch (_currentView)
                {
                    case ReturnView.Purchase:
                        await purReturn.PurchaseDGLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                    case ReturnView.Sale:
                        await uCSaleReturns.DGSaleReturnLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                    case ReturnView.Remove:
                        await ucRemove.RemoveDGLoad(currentPage, pageSize, TxtSearch.Text.Trim());
                        break;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private async void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string keyword = TxtSearch.Text.Trim();
            // Each change restarts at page 1, so a smaller filtered result is not requested at a
            // page past its end.
            currentPage = 1;

            switch (_currentView)
            {
                case ReturnView.Purchase:
                    if (purReturn != null)
                        await purReturn.PurchaseDGLoad(currentPage, pageSize, keyword);
                    break;

                case ReturnView.Sale:
                    if (uCSaleReturns != null)
                        await uCSaleReturns.DGSaleReturnLoad(currentPage, pageSize, keyword);
                    break;
                case ReturnView.Remove:
                    if (ucRemove != null)
                        await ucRemove.RemoveDGLoad(currentPage, pageSize, keyword);
                    break;
            }
        }
    }
}
