/*
 * Builds printable Code 128 barcode labels on an on-screen page (BarcodeFixedPage) and sends that
 * page to a printer. Generate reads the code, name, price and quantity fields and appends one
 * bordered label per copy, each holding a ZXing-rendered image converted from raw pixels into a
 * WPF BitmapImage. The paper-size combo box resizes the page, Clear empties it, and Print sends
 * the page as it is currently laid out. Labels pile up across Generate clicks until Clear is
 * pressed.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCBarcode.xaml
    /// </summary>
    public partial class UCBarcode : UserControl
    {
        public UCBarcode()
        {
            InitializeComponent();
            // Removes anything the XAML placed on the page, so the first Generate starts from an
            // empty page.
            BarcodeFixedPage.Children.Clear();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, so only an explicit OK prints; Cancel or closing
            // the dialog returns false and nothing is sent.
            if (printDialog.ShowDialog() == true)
            {
                // Print the BarcodeFixedPage
                printDialog.PrintVisual(BarcodeFixedPage, "Barcode Print Job");
            }
        }

        private BitmapImage GenerateBarcodeImage(string code)
        {
            // Only the raw pixel buffer is requested from ZXing, and the conversion below turns it
            // into an image WPF can show.
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Width = 150,  // Adjust width as needed
                    Height = 60,  // Adjust height as needed
                }
            };

            var pixelData = writer.Write(code);

            // The GDI+ bitmap matches the writer's pixel size and 32-bit ARGB layout, so for a 150
            // by 60 result the buffer holds 150 * 60 * 4 = 36,000 bytes.
            using (var bitmap = new System.Drawing.Bitmap(pixelData.Width, pixelData.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, pixelData.Width, pixelData.Height),
                    System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    // At 32 bits per pixel each bitmap row is exactly Width * 4 bytes with no
                    // padding, so the whole flat pixel array can be copied in one call.
                    System.Runtime.InteropServices.Marshal.Copy(pixelData.Pixels, 0, bitmapData.Scan0, pixelData.Pixels.Length);
                }
                finally
                {
                    // Unlocking in finally leaves the bitmap usable for Save even if the copy
                    // throws.
                    bitmap.UnlockBits(bitmapData);
                }

                using (var memory = new MemoryStream())
                {
                    bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the stream at its end, so it is rewound before BitmapImage reads
                    // it.
                    memory.Position = 0;

                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = memory;
                    // OnLoad decodes the whole image during EndInit, so the image still works
                    // after the using block disposes the stream on return.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();

                    return bitmapImage;
                }
            }
        }

        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // An empty code field does nothing, with no message, so no empty labels are added.
            if (!string.IsNullOrEmpty(CodeTextBox.Text))
            {
                string code = CodeTextBox.Text;
                string name = CodeTxtName.Text;
                string price = TxtPrice.Text;
                // Determine the number of barcodes to generate based on the quantity
                int quantity = QuantityTextBox.Value;

                // A quantity of 0 or less skips the loop and adds nothing, and the same code is
                // rendered again for every copy.
                for (int i = 0; i < quantity; i++)
                {
                    BitmapImage barcodeImage;
                    try
                    {
                        // The code is the same on every pass, so an encoding failure happens on
                        // the first pass, before any label from this click is added.
                        barcodeImage = GenerateBarcodeImage(code);
                    }
                    catch (Exception ex)
                    {
                        // Text Code 128 cannot encode, e.g. non-ASCII characters.
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    StackPanel stackPanel = new StackPanel()
                    {
                        Orientation = Orientation.Vertical,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 5, 0, 0) // Add space between each barcode
                    };

                    stackPanel.Children.Add(new TextBlock()
                    {
                        Text = name,
                        FontSize = 12,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0)
                    });
                    // The 150 by 60 rendering is scaled down to 120 by 50 on the label.
                    stackPanel.Children.Add(new System.Windows.Controls.Image()
                    {
                        Source = barcodeImage,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0),
                        Width = 120,
                        Height = 50
                    });

                    stackPanel.Children.Add(new TextBlock()
                    {
                        Margin = new Thickness(0),
                        FontSize = 12,
                        Text = code, // Barcode data as text
                        HorizontalAlignment = HorizontalAlignment.Center
                    });
                    stackPanel.Children.Add(new TextBlock()
                    {
                        Margin = new Thickness(0),
                        FontSize = 12,
                        Text = price,
                        HorizontalAlignment = HorizontalAlignment.Center
                    });

                    // Optionally wrap each barcode with a border and some padding
                    var border = new Border
                    {
                        BorderBrush = System.Windows.Media.Brushes.Gray,
                        BorderThickness = new Thickness(0.5),
                        Margin = new Thickness(5),
                        Padding = new Thickness(0),
                        Child = stackPanel
                    };
                    // Labels are appended after any already on the page, so repeated clicks add to
                    // earlier batches.
                    BarcodeFixedPage.Children.Add(border);
                }
            }


        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string[] s = new string[]
            {
                "58mm x 210mm (POS Thermal)", "80mm x 210mm (POS Thermal)", "A4 (210mm x 297mm)"
            };
            ComboPaperSize.ItemsSource = s;
            // Setting the index raises SelectionChanged, which gives the page its A4 size when the
            // control loads.
            ComboPaperSize.SelectedIndex = 2;
        }

        private void ComboPaperSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboPaperSize.SelectedIndex == 0)
            {
                // Sizes are in WPF units of 1/96 inch: 58 mm is about 2.28 in, and 2.28 * 96 is
                // about 219; 80 mm gives about 302, and the 1123 height is 297 mm (about 1122.5).
                BarcodeFixedPage.Width = 219;
                BarcodeFixedPage.Height = 1123;
            }
            else if (ComboPaperSize.SelectedIndex == 1)
            {
                BarcodeFixedPage.Width = 302;
                BarcodeFixedPage.Height = 1123;
            }
            else
            {

                // Any index other than 0 or 1, including -1 when nothing is selected, falls back
                // to A4, where 210 mm is about 794 units.
                BarcodeFixedPage.Width = 794;
                BarcodeFixedPage.Height = 1123;
            }

        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Removes every label from the page; the paper size stays as it is.
            BarcodeFixedPage.Children.Clear();
        }
    }
}
