/*
 * Lets the user pick a receipt paper size and a default printer. LoadCombo lists the installed
 * printers and preselects the current default and the saved paper size; BtnSavePrint_Click stores
 * the paper size and asks Windows, through the winspool SetDefaultPrinter call, to make the chosen
 * printer the default.
 */
using Notification.Wpf;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmPrinterSettings.xaml
    /// </summary>
    public partial class FrmPrinterSettings : Window
    {
        NotificationManager noman = new NotificationManager();
        public FrmPrinterSettings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadCombo();
        }

        private void LoadCombo()
        {
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                ComboPrinters.Items.Add(printer);
            }
            string[] paperSize = { "58mm x 210mm (POS Thermal)", "80mm x 210mm (POS Thermal)", "A5 (148mm x 210mm)", "A4 (210mm x 297mm)" };
            ComboPaperSize.ItemsSource = paperSize;

            PrinterSettings printerSettings = new PrinterSettings();
            // A new PrinterSettings refers to the system default printer, so its name preselects
            // that entry.
            ComboPrinters.Text = printerSettings.PrinterName;

            ComboPaperSize.Text = Properties.Settings.Default.PaperSize;

        }

        private void BtnSavePrint_Click(object sender, RoutedEventArgs e)
        {

            Properties.Settings.Default.PaperSize = ComboPaperSize.Text;
            // Set the selected printer as the default printer
            bool isDefault = SetDefaultPrinter(ComboPrinters.Text);
            // Settings are saved before the result is checked, so the paper size is kept even when
            // the printer change fails.
            Properties.Settings.Default.Save();
            if (!isDefault)
            {
                noman.Show("Error", "The printer could not be set as the default printer!", NotificationType.Error);
                return;
            }


            noman.Show("Success", "Success", NotificationType.Success);

            // The window closes only on success, so after an error the user can pick another
            // printer.
            this.Close();

        }

        /// <summary>
        /// Windows API call that returns false on failure; SetLastError lets the error code be read
        /// with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
