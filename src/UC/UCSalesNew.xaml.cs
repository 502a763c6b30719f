/*
 * Hosts one tab per open sale, each holding a UCSalePage tied to a session id and customer. On
 * Loaded, every saved draft cart from DraftCartManager becomes a tab, and drafts that are empty or
 * fail to load are cleared. F1 or the new-voucher button opens the customer dialog with this
 * control. Quick sale opens a form on the selected tab's page. DeleteTabContaining clears a page's
 * draft and then removes its tab.
 */
using Notification.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.UC.Sales;


namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCSalesNew.xaml
    /// </summary>
    public partial class UCSalesNew : UserControl
    {
        /// <summary>
        /// Public, and set to 0 just before the new-voucher dialog opens.
        /// </summary>
        public int saleMode = 0;
        private NotificationManager notificationManager = new NotificationManager();
        /// <summary>
        /// Every product name, loaded once in the constructor and not refreshed afterwards.
        /// </summary>
        public List<string> allItems = new List<string>();

        public UCSalesNew()
        {
            InitializeComponent();
            LoadDataFromDatabase();
        }
        private void LoadDataFromDatabase()
        {
            string query = "SELECT name from products";
            System.Data.DataTable dt = SQLHelper.GetMultipleRow(query);
            {
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Column 0 is the only selected column, name.
                        allItems.Add(dt.Rows[i][0].ToString());
                    }
                }
            }
        }
        public void RestoreSavedSaleTabs()
        {
            bool first = true;
            // The ids are copied into a list so the loop walks a fixed set while drafts are
            // cleared inside it.
            var sessionIds = DraftCartManager.GetAllSessionIds().ToList();

            foreach (string sessionId in sessionIds)
            {
                var cartTable = DraftCartManager.LoadDraft(sessionId);
                if (cartTable == null || cartTable.Rows.Count == 0)
                {
                    DraftCartManager.ClearDraft(sessionId);
                    continue;
                }

                // Determine customer ID from session
                int customerId = sessionId.StartsWith("customer_") ? Convert.ToInt32(sessionId.Split('_')[1]) : 0;

                string customerName;
                if (customerId != 0)
                {
                    string query = $"SELECT customer_name FROM customers WHERE customer_id = {customerId}";
                    customerName = SQLHelper.getData(query);
                    // A missing name falls back to "Customer 42" style text.
                    if (string.IsNullOrWhiteSpace(customerName)) customerName = $"Customer {customerId}";
                }
                else
                {
                    customerName = "Walk-in Customer";
                }

                var salePage = new UCSalePage(customerId, this, sessionId);
                // The page is built with this control and the session id, so it can later be
                // deleted through DeleteTabContaining.
                salePage.RestoreCartFromDataTable(cartTable);

                var tab = new TabItem
                {
                    Header = customerName,
                    Content = salePage
                };

                TabSale.Items.Add(tab);

                // Only the first restored tab is selected.
                if (first)
                {
                    TabSale.SelectedItem = tab;
                    first = false;
                }
            }
        }

        public void DeleteTabContaining(UCSalePage page)
        {
            // The draft is cleared even when no tab holds the page.
            DraftCartManager.ClearDraft(page.SessionId);
            foreach (TabItem tab in TabSale.Items)
            {
                if (tab.Content == page)
                {
                    TabSale.Items.Remove(tab);
                    // The break is required: removing from Items during foreach would throw on the
                    // next iteration.
                    break; // Exit the loop since we found and removed the tab
                }
            }
        }


        private void BtnNewVoucher_Click(object sender, RoutedEventArgs e)
        {
            saleMode = 0;

            FrmAddSaleCustomersNew f = new FrmAddSaleCustomersNew(this);
            f.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes focus so key events reach this control.
            this.Focus();
            RestoreSavedSaleTabs();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 takes the same path as the new-voucher button.
            if (e.Key == Key.F1)
            {
                BtnNewVoucher_Click(sender, e);
            }
        }

        /// <summary>
        /// Uses the selected tab, falling back to the first tab, and warns when there are no tabs
        /// or the content is not a sale page.
        /// </summary>
        private void BtnQuickSale_Click(object sender, RoutedEventArgs e)
        {
            if (TabSale.Items.Count > 0)
            {
                var selectedTab = TabSale.SelectedItem as TabItem;
                if (selectedTab == null)
                {
                    selectedTab = TabSale.Items[0] as TabItem; // fallback
                }

                var salePage = selectedTab?.Content as UCSalePage;
                if (salePage != null)
                {
                    FrmQuickSale frmQuickSale = new FrmQuickSale(salePage);
                    frmQuickSale.ShowDialog();
                }
                else
                {
                    MessageBox.Show("Invalid sale page content.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("Please open or create a sale voucher first.", "No Active Sale", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handles F1 the same way in the preview phase.
            if (e.Key == Key.F1)
            {
                BtnNewVoucher_Click(sender, e);
            }
        }
    }
}
