/*
 * Hosts one report view at a time in UCReportHost, chosen by the report buttons. Each button
 * builds a new report control, passes this control to it as its parent, and routes it through
 * ShowReport, which is open to every role, or ShowAdminReport, which shows the view only when
 * Variables.usrRole is "admin" and otherwise raises an error notification. Both paths clear the
 * effects on TxtAmt and TxtAmt2 and make BtnShowSensitive visible only for admins. The inventory
 * view is kept in a field so the sensitive-data toggle can be forwarded to it.
 */
using Notification.Wpf;
using System.Windows;
using System.Windows.Controls;
using ZaltaLio.Classes;
using ZaltaLio.UC.Reports;

namespace ZaltaLio.UC
{
    public partial class UCReport : UserControl
    {
        NotificationManager notiman = new NotificationManager();

        // Store inventory report instance
        private UCRPInventory _inventoryReport;

        public UCReport()
        {
            InitializeComponent();
            BtnShowSensitive.Visibility = Visibility.Collapsed; // hide by default
        }

        // Toggle button visibility
        private void ShowAdminReport(UserControl uc)
        {
            // The toggle visibility is set before the role check, so a refused attempt still hides
            // it while the previously shown view stays in the host.
            BtnShowSensitive.Visibility = Variables.usrRole == "admin"
                ? Visibility.Visible
                : Visibility.Collapsed;

            if (Variables.usrRole != "admin")
            {
                notiman.Show("Error", "ယခုအကောင့်ဖြင့် အသုံးပြုခွင့်မရှိပါ",
                    NotificationType.Error, "");
            }
            else
            {
                UCReportHost.Children.Clear();
                UCReportHost.Children.Add(uc);
                // Clearing the effects after the swap removes any effect left on the totals by the
                // previous report.
                TxtAmt.Effect = TxtAmt2.Effect = null;
            }
        }

        // No role check. Always allowed
        private void ShowReport(UserControl uc)
        {
            UCReportHost.Children.Clear();
            UCReportHost.Children.Add(uc);
            // The inventory report blurs the totals again on its own load.
            TxtAmt.Effect = TxtAmt2.Effect = null;
            BtnShowSensitive.Visibility = Variables.usrRole == "admin" ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnInventoryReport_Click(object sender, RoutedEventArgs e)
        {
            // Every click replaces the stored instance, so the toggle button always forwards to
            // the inventory view created most recently.
            _inventoryReport = new UCRPInventory(this);
            ShowReport(_inventoryReport);
        }

        private void BtnPurchaseReport_Click(object sender, RoutedEventArgs e)
        {
            UCRPPurchase uc = new UCRPPurchase(this);
            ShowAdminReport(uc);
        }

        private void BtnSaleReport_Click(object sender, RoutedEventArgs e)
        {
            UCRPSale uc = new UCRPSale(this);
            ShowReport(uc);
        }

        private void BtnProfitReport_Click(object sender, RoutedEventArgs e)
        {
            UCRPProfit uc = new UCRPProfit(this);
            ShowAdminReport(uc);
            // Runs after ShowAdminReport, so it overrides the admin visibility and the toggle stays hidden
            // on the profit view.
            BtnShowSensitive.Visibility = Visibility.Collapsed; // hide by default

        }

        private void BtnWasteReport_Click(object sender, RoutedEventArgs e)
        {
            UCRPWaste uc = new UCRPWaste(this);
            ShowAdminReport(uc);
        }

        private void BtnReport_Click(object sender, RoutedEventArgs e)
        {
            ReportGenerator report = new ReportGenerator();
            var inventory = new UCRPInventory(this);
            // The report is built from the grid of a newly created inventory control rather than
            // the one shown in the host, together with the current text of TxtAmt.
            report.GenerateInventoryReport(inventory.DGInventory, TxtAmt.Text);
            MessageBox.Show("Report generated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void BtnShowSensitive_Click(object sender, RoutedEventArgs e)
        {
            // Forward to UCRPInventory if it has been created

            _inventoryReport?.ToggleSensitiveFromParent();
        }
    }
}
