/*
 * Fills the page's boxes from the stored settings when it loads, and on Save writes them back only
 * once every field is valid. Save checks the backup path, rows per page, discount and tax in that
 * order. The first failure shows an error notification, focuses that box and returns, so nothing
 * is stored. Numbers are shown and parsed in the current culture, so what Loaded writes, Save
 * reads back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Notification.Wpf;
using ZaltaLio.Form;
using ZaltaLio.Properties;

namespace ZaltaLio.UC
{
    /// <summary>
    /// The settings page: the settings no other window sets (backup folder, rows per page, default
    /// discount and tax, unit style) and the windows nothing else opens (database server,
    /// activation), plus the printer settings.
    /// </summary>
    public partial class NewSettings : UserControl
    {
        NotificationManager noman = new NotificationManager();

        public NewSettings()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Settings s = Settings.Default;
            TxtBackupPath.Text = s.backupPath;
            // Under a culture with a decimal comma, a Discount of 12.5 shows as '12,5', which
            // TryPercent parses back to 12.5.
            TxtRowCount.Text = s.RowCount.ToString(CultureInfo.CurrentCulture);
            TxtDiscount.Text = s.Discount.ToString(CultureInfo.CurrentCulture);
            TxtTax.Text = s.Tax.ToString(CultureInfo.CurrentCulture);
            // Only a stored 1 ticks the box; any other value shows unticked and is saved back as
            // 0.
            CheckUnitStyle.IsChecked = s.UnitStyle == 1;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFolderDialog dialog = new OpenFolderDialog { Title = "Backup folder" };
            string current = TxtBackupPath.Text.Trim();
            if (current.Length > 0 && Directory.Exists(current))
            {
                dialog.InitialDirectory = current;
            }
            // ShowDialog returns bool?, so a cancelled dialog gives false and leaves the text as
            // it was.
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                TxtBackupPath.Text = dialog.FolderName;
            }
        }

        /// <summary>A percentage 0-100 in the current culture's number format.</summary>
        private static bool TryPercent(string text, out double value)
        {
            // Float allows a sign, a decimal point and an exponent but no group separators. '1e2'
            // gives 100 and passes, '1,000' in an English culture fails to parse, and 'NaN' parses
            // but fails both comparisons.
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                && value >= 0 && value <= 100;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string backupPath = TxtBackupPath.Text.Trim();
            // Blank means no backup; otherwise a full path (BackupDatabase creates the folder).
            if (backupPath.Length > 0 && !Path.IsPathFullyQualified(backupPath))
            {
                noman.Show("Error", "Backup folder must be a full path, or empty for no backup.", NotificationType.Error);
                TxtBackupPath.Focus();
                return;
            }
            // RowCount is the page size of every list: it must be above 0.
            if (!int.TryParse(TxtRowCount.Text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out int rowCount) || rowCount <= 0)
            {
                noman.Show("Error", "Rows per page must be a whole number above 0.", NotificationType.Error);
                TxtRowCount.Focus();
                return;
            }
            if (!TryPercent(TxtDiscount.Text, out double discount))
            {
                noman.Show("Error", "Default discount must be a number from 0 to 100.", NotificationType.Error);
                TxtDiscount.Focus();
                return;
            }
            if (!TryPercent(TxtTax.Text, out double tax))
            {
                noman.Show("Error", "Default tax must be a number from 0 to 100.", NotificationType.Error);
                TxtTax.Focus();
                return;
            }

            // Nothing is assigned until all four checks pass, so a rejected Save leaves every
            // stored value unchanged.
            Settings s = Settings.Default;
            s.backupPath = backupPath;
            s.RowCount = rowCount;
            s.Discount = discount;
            s.Tax = tax;
            s.UnitStyle = CheckUnitStyle.IsChecked == true ? 1 : 0;
            s.Save();

            noman.Show("Success", "Settings have been saved!", NotificationType.Success);
        }

        private void BtnNetwork_Click(object sender, RoutedEventArgs e)
        {
            new FrmNetworkSettings().ShowDialog();
        }

        private void BtnPrinter_Click(object sender, RoutedEventArgs e)
        {
            new FrmPrinterSettings().ShowDialog();
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            new FrmActivate().ShowDialog();
        }
    }
}
