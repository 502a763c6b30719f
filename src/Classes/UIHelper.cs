using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Notification.Wpf;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ClosedXML.Excel;
using System.Windows.Controls;
using System.Data;
using Microsoft.Win32;


namespace ZaltaLio.Classes
{
    /// <summary>
    /// Static helpers for formatting, export and invoice images; export and image saving report
    /// failures through notifications rather than throwing.
    /// </summary>
    static class UIHelper
    {
        /// <summary>
        /// One shared manager, so every export and image-save result appears through the same
        /// notification host.
        /// </summary>
        private static NotificationManager notiman = new NotificationManager();

        public static double HeaderGridSize { get; set; } = 0;
        /// <summary>
        /// Extension that re-formats a money string with group separators and two decimals, e.g.
        /// "1234567.5" becomes "1,234,567.50" under a culture that uses comma grouping.
        /// </summary>
        public static string StringtoMoney(this string moneyString)
        {
            if (!string.IsNullOrWhiteSpace(moneyString))
            {
                // Remove commas
                moneyString = moneyString.Replace(",", "");

                // Commas are removed first so that an already formatted value such as "1,234.5"
                // parses again as 1234.5.
                try
                {
                    // Parse
                    double amount = Convert.ToDouble(moneyString);

                    // Format with commas
                    string formattedMoney = string.Format("{0:N2}", amount);
                    return formattedMoney;
                }
                catch (FormatException)
                {
                    // Only FormatException is caught, and the error comes back as text in the
                    // return value, so callers must compare against this string.
                    return "Invalid number format";
                }
            }
            else
            {
                // Null, empty and whitespace-only input all yield "0.00".
                return "0.00";
            }
        }


        /// <summary>
        /// Expects two hex characters per byte; with integer division an odd trailing character is
        /// ignored. The result is the decrypted bytes read as text. Any failure returns a
        /// "Decryption failed: " message instead of throwing.
        /// </summary>
        public static string DecryptMacAddress(string encryptedMacAddress)
        {
            try
            {
                // Convert the encoded MAC address from hex string to byte array
                byte[] encryptedBytes = new byte[encryptedMacAddress.Length / 2];
                for (int i = 0; i < encryptedBytes.Length; i++)
                {
                    // A non-hex pair makes Convert.ToByte throw FormatException, which the catch
                    // below turns into the failure string.
                    encryptedBytes[i] = Convert.ToByte(encryptedMacAddress.Substring(i * 2, 2), 16);
                }

                // Use AES decryption with a key for decoding
                using (var aesAlg = Aes.Create())
                {
                    // AES accepts only 16, 24 or 32 key bytes; any other UTF-8 length throws when
                    // assigned and ends in the failure string.
                    aesAlg.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_KEY"); // Same secret key used for encryption
                    aesAlg.IV = new byte[16]; // IV should be the same as used during encryption

                    // Aes.Create defaults to CBC with PKCS7 padding, so the key, IV and mode must
                    // match the encrypting side or reading fails on padding.
                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (var msDecrypt = new MemoryStream(encryptedBytes))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                return srDecrypt.ReadToEnd();  // Return the decrypted MAC address
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return "Decryption failed: " + ex.Message;
            }
        }

        /// <summary>
        /// Takes the first interface, in GetAllNetworkInterfaces order, whose address has bytes and
        /// formats it as "00:1A:2B:3C:4D:5E". Interfaces with empty addresses are skipped, and the
        /// method returns an empty string when none qualify.
        /// </summary>
        public static string MacAddress()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();

            var macAddress = interfaces.Select(ni => ni.GetPhysicalAddress()).Select(pa => string.Join(":", pa.GetAddressBytes().Select(b => b.ToString("X2"))))
                .FirstOrDefault(mac => !string.IsNullOrEmpty(mac));

            return  macAddress ?? string.Empty;
        }

        /// <summary>
        /// Only strips commas, without validating, so "1,234.50" becomes "1234.50". Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string MoneyToString(this string moneyString)
        {
            if (!string.IsNullOrEmpty(moneyString))
            {
                string numericString = moneyString.Replace(",", "");
                return numericString;
            }
            return moneyString;
        }
        /// <summary>
        /// Headers come from the grid, values from the DataTable in the table's own row order. Any
        /// failure, including saving, is shown as a notification.
        /// </summary>
        public static void ExportDataGridToExcel(DataTable dataTable, DataGrid dataGrid, string filePath)
        {
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var worksheet =  workbook.Worksheets.Add("DataGrid Export");

                    // Each column that binds a field gets its header and, under it, that field of
                    // every row; columns that bind nothing, such as buttons, are skipped.
                    var fields = dataGrid.Columns.OfType<DataGridBoundColumn>()
                        .Select(c => (c.Header, Path: (c.Binding as System.Windows.Data.Binding)?.Path?.Path))
                        .Where(c => c.Path != null).ToList();
                    for (int i = 0; i < fields.Count; i++)
                    {
                        // A header-less column is labelled by its 1-based position among the
                        // exported columns.
                        var header = fields[i].Header?.ToString() ?? $"Column {i + 1}";
                        worksheet.Cell(1, i + 1).Value = header;
                        for (int row = 0; row < dataTable.Rows.Count; row++)
                        {
                            // The binding path is used as the DataTable column name; a path with
                            // no such column throws and aborts the whole export. Values are
                            // written as text, and DBNull becomes an empty string.
                            worksheet.Cell(row + 2, i + 1).Value = dataTable.Rows[row][fields[i].Path]?.ToString() ?? string.Empty;
                        }
                    }

                    // Saving to an existing path replaces that workbook.
                    workbook.SaveAs(filePath);
                }

                notiman.Show("Success", "Data exported successfully!", NotificationType.Success);
            }
            catch (Exception ex)
            {
                notiman.Show("Error", $"Error exporting data: {ex.Message}", NotificationType.Error);
            }
        }

        // Helper function to map keys to characters, handling shift (uppercase) for letters and special characters
        public static string GetCharFromKey(this System.Windows.Input.Key key, bool isShift)
        {
            // Handle letters (A-Z)
            if (key >= System.Windows.Input.Key.A && key <= System.Windows.Input.Key.Z)
            {
                // Key.A through Key.Z are consecutive in the enum, so the offset from Key.A gives
                // the letter.
                char letter = (char)('a' + (key - System.Windows.Input.Key.A));
                return isShift ? letter.ToString().ToUpper() : letter.ToString();
            }

            // Handle number row (D0-D9)
            if (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
            {
                string numbers = "0123456789";
                string shiftNumbers = ")!@#$%^&*(";
                // Both strings are indexed by offset from D0, so shiftNumbers[0] pairs ')' with
                // the 0 key, following the US layout.
                return isShift ? shiftNumbers[key - System.Windows.Input.Key.D0].ToString() : numbers[key - System.Windows.Input.Key.D0].ToString();
            }

            // Handle number pad (NumPad0-NumPad9)
            if (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9)
            {
                // Number-pad digits ignore Shift.
                return ((char)('0' + (key - System.Windows.Input.Key.NumPad0))).ToString();
            }

            // Handle specific normal keys (spacebar, etc.)
            switch (key)
            {
                case System.Windows.Input.Key.Space:
                    return " ";

                case System.Windows.Input.Key.OemMinus:
                    return isShift ? "_" : "-";
                case System.Windows.Input.Key.OemPlus:
                    return isShift ? "+" : "=";
                case System.Windows.Input.Key.OemOpenBrackets:
                    return isShift ? "{" : "[";
                case System.Windows.Input.Key.OemCloseBrackets:
                    return isShift ? "}" : "]";
                case System.Windows.Input.Key.Oem5: // Backslash/Pipe key
                    return isShift ? "|" : "\\";
                case System.Windows.Input.Key.OemSemicolon:
                    return isShift ? ":" : ";";
                case System.Windows.Input.Key.OemQuotes:
                    return isShift ? "\"" : "'";
                case System.Windows.Input.Key.OemComma:
                    return isShift ? "<" : ",";
                case System.Windows.Input.Key.OemPeriod:
                    return isShift ? ">" : ".";
                case System.Windows.Input.Key.OemQuestion:
                    return isShift ? "?" : "/";

                default:
                    // Enter, Backspace, arrows and any other unlisted key give an empty string.
                    // Caps Lock is never consulted.
                    return ""; // For non-printable keys
            }
        }
        public static async Task PreloadChartDataAsync()
        {

            // Cancelled sales are excluded, and quantities are summed per product to rank the ten
            // best sellers.
            string topSalesQuery = @"
                    SELECT 
                        p.name AS product_name,
                        SUM(si.quantity) AS total_quantity_sold
                    FROM saleitems si
                    JOIN products p ON si.product_id = p.product_id
                    JOIN sales s ON si.sale_id = s.sale_id
                    WHERE s.status != 'cancelled'
                    GROUP BY si.product_id
                    ORDER BY total_quantity_sold DESC
                    LIMIT 10;";

            var topSales = await SQLHelper.LoadChartDataAsync(topSalesQuery);
            HomeDataCache.TopSalesChartData = topSales;


            var monthlyData = await SQLHelper.GetMonthlySalesReportAsync();
            // Index 0 is January; months without a row stay at 0.
            decimal[] monthlyTotals = new decimal[12];

            foreach (var sale in monthlyData)
            {
                // Month must be 1 to 12 or the index throws. If a month appears twice, the later
                // row wins.
                monthlyTotals[sale.Month - 1] = sale.TotalSales;
            }

            HomeDataCache.MonthlySalesData = monthlyTotals;

            // Set only after both caches are filled; if either query throws, the flag is left
            // unchanged.
            HomeDataCache.ChartsLoaded = true;
        }

        /// <summary>
        /// Maps the Myanmar digits to ASCII 0 to 9 and leaves every other character unchanged. Null
        /// input throws at input.Length.
        /// </summary>
        public static string ConvertUnicodeToEnglish(this string input)
        {
            var dict = new Dictionary<char, char>
            {
                { '၀', '0' }, { '၁', '1' }, { '၂', '2' }, { '၃', '3' }, { '၄', '4' },
                { '၅', '5' }, { '၆', '6' }, { '၇', '7' }, { '၈', '8' }, { '၉', '9' }
            };

            var sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if (dict.TryGetValue(c, out char eng))
                    sb.Append(eng);
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Saves any UIElement as a PNG image with fixed A4 dimensions (210mm x 297mm)
        /// </summary>
        /// <param name="element">The UI element to save (e.g., invoice panel)</param>
        /// <param name="paperSize">A4 or A5 (default: A4)</param>
        /// <param name="dpi">DPI for high quality (default: 96)</param>
        public static void SavePanelAsImage(UIElement element, string paperSize = "A4", double dpi = 96)
        {
            // The dialog comes first; cancelling returns without any notification.
            SaveFileDialog dlg = new SaveFileDialog
            {
                Filter = "PNG Image (*.png)|*.png",
                DefaultExt = ".png",
                FileName = "InvoiceImage_" + paperSize
            };

            if (dlg.ShowDialog() != true) return;

            try
            {
                // A4 dimensions: 210mm x 297mm
                // Convert to pixels: (210/25.4) * dpi = 8.27 inches * 96 = 794px
                // Height: (297/25.4) * 96 = 11.69 inches * 96 = 1123px
                double widthMm, heightMm;

                // Paper names are matched case-insensitively, and anything else throws into the
                // error notification.
                if (paperSize.Equals("A4", StringComparison.OrdinalIgnoreCase))
                {
                    widthMm = 210;  // A4 width in mm
                    heightMm = 297; // A4 height in mm
                }
                else if (paperSize.Equals("A5", StringComparison.OrdinalIgnoreCase))
                {
                    widthMm = 148;  // A5 width in mm
                    heightMm = 210; // A5 height in mm
                }
                else
                {
                    throw new ArgumentException("Unsupported paper size. Use A4 or A5.");
                }

                // Convert mm to pixels
                double paperWidthPx = (widthMm / 25.4) * dpi;
                // For A5 at 96 dpi this gives about 559.4 x 793.7 px.
                double paperHeightPx = (heightMm / 25.4) * dpi;

                // Content area with margins (0.2 inch margins)
                double marginPx = 0.2 * dpi;
                double contentWidthPx = paperWidthPx - (2 * marginPx);
                // The margin is 19.2 px at 96 dpi, so the A4 content area is about 755.3 x 1084.1
                // px.
                double contentHeightPx = paperHeightPx - (2 * marginPx);

                UIElement contentToRender = element;

                // Handle ScrollViewer unwrapping
                if (element is ScrollViewer scroll)
                {
                    // Renders the scrolled content rather than the viewport, so parts scrolled out
                    // of view are included.
                    contentToRender = scroll.Content as UIElement ?? element;
                }

                // Store original properties
                double originalWidth = double.NaN;
                double originalHeight = double.NaN;
                Transform originalTransform = null;

                // Force the content to fit within our content width
                if (contentToRender is FrameworkElement fe)
                {
                    originalWidth = fe.Width;
                    originalHeight = fe.Height;
                    // Kept so the element's size and transform can be restored after rendering.
                    originalTransform = fe.LayoutTransform;

                    // Force fixed width to fit page content area
                    fe.Width = contentWidthPx;
                    fe.Height = double.NaN; // Auto height

                    // Apply a slight scale down to ensure content fits without horizontal scroll
                    double scaleFactor = contentWidthPx / fe.DesiredSize.Width * 0.97; // 97% to ensure no cut-off
                    fe.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
                }

                // Manually force layout measure to get full desired height
                contentToRender.Measure(new Size(contentWidthPx, double.PositiveInfinity));
                // Measuring with unlimited height yields the content's full natural height, not
                // the height visible on screen.
                contentToRender.Arrange(new Rect(0, 0, contentWidthPx, contentToRender.DesiredSize.Height));
                contentToRender.UpdateLayout();

                double fullContentHeight = contentToRender.DesiredSize.Height;

                // Calculate number of pages needed for long content
                int totalPages = (int)Math.Ceiling(fullContentHeight / contentHeightPx);

                if (totalPages == 1)
                {
                    // Content fits in one page
                    CreateSinglePageImage(contentToRender, dlg.FileName, paperWidthPx, paperHeightPx,
                        contentWidthPx, fullContentHeight, marginPx, dpi);
                }
                else
                {
                    // Content needs multiple pages - create a combined image
                    CreateMultiPageImage(contentToRender, dlg.FileName, paperWidthPx, paperHeightPx,
                        contentWidthPx, contentHeightPx, fullContentHeight, marginPx, totalPages, dpi);
                }

                // Restore original properties
                if (contentToRender is FrameworkElement originalFE)
                {
                    originalFE.Width = originalWidth;
                    originalFE.Height = originalHeight;
                    originalFE.LayoutTransform = originalTransform;
                }

                notiman.Show("Success", $"Invoice saved as {paperSize} ({totalPages} page(s))!", NotificationType.Success);
            }
            catch (Exception ex)
            {
                notiman.Show("Error", "Failed to save image: " + ex.Message, NotificationType.Error);
            }
        }

        /// <summary>
        /// Creates a single page image with A4 fixed dimensions
        /// </summary>
        private static void CreateSinglePageImage(UIElement content, string filePath, double paperWidthPx,
            double paperHeightPx, double contentWidthPx, double contentHeight, double marginPx, double dpi)
        {
            // Create A4-sized bitmap
            var rtb = new RenderTargetBitmap(
                (int)paperWidthPx,
                (int)paperHeightPx,
                dpi, dpi,
                PixelFormats.Pbgra32);

            // Drawn into a visual first so the white background sits under the content.
            var dv = new DrawingVisual();

            using (var dc = dv.RenderOpen())
            {
                // Fill with white background
                dc.DrawRectangle(Brushes.White, null,
                    new Rect(0, 0, paperWidthPx, paperHeightPx));

                // Draw the content with margins
                var vb = new VisualBrush(content)
                {
                    Stretch = Stretch.None
                };

                // Stretch.None keeps the element at its laid-out scale, offset by the margin.
                dc.DrawRectangle(vb, null,
                    new Rect(marginPx, marginPx, contentWidthPx, contentHeight));
            }

            rtb.Render(dv);
            // The bitmap size is truncated to whole pixels, e.g. 793 x 1122 for A4 at 96 dpi.
            SaveBitmapToFile(rtb, filePath);
        }

        /// <summary>
        /// Creates multiple pages stitched together with proper page breaks
        /// </summary>
        private static void CreateMultiPageImage(UIElement content, string filePath, double paperWidthPx,
            double paperHeightPx, double contentWidthPx, double contentHeightPx,
            double fullContentHeight, double marginPx, int totalPages, double dpi)
        {
            // Create a tall bitmap that contains all pages stacked vertically
            double totalHeight = paperHeightPx * totalPages;

            var rtb = new RenderTargetBitmap(
                (int)paperWidthPx,
                (int)totalHeight,
                dpi, dpi,
                PixelFormats.Pbgra32);

            var dv = new DrawingVisual();

            using (var dc = dv.RenderOpen())
            {
                // Fill entire background white
                dc.DrawRectangle(Brushes.White, null,
                    new Rect(0, 0, paperWidthPx, totalHeight));

                double currentYOffset = 0;

                for (int page = 0; page < totalPages; page++)
                {
                    // Calculate what portion of content to show on this page
                    double pageStartOffset = page * contentHeightPx;
                    double pageEndOffset = Math.Min(pageStartOffset + contentHeightPx, fullContentHeight);
                    // Shorter on the last page, so it never draws past the end of the content.
                    double visibleHeight = pageEndOffset - pageStartOffset;

                    // Create a specific brush that shows only the needed portion of content
                    var contentBrush = new VisualBrush(content)
                    {
                        Stretch = Stretch.None,
                        Viewbox = new Rect(
                            0,
                            pageStartOffset / fullContentHeight,
                            1,
                            visibleHeight / fullContentHeight
                        ),
                        ViewboxUnits = BrushMappingMode.RelativeToBoundingBox
                    };

                    // Draw this portion of content at the correct Y position
                    dc.DrawRectangle(contentBrush, null,
                        new Rect(marginPx, currentYOffset + marginPx, contentWidthPx, visibleHeight));

                    // Draw page divider line between pages (except after last page)
                    if (page < totalPages - 1)
                    {
                        var pageDividerPen = new Pen(Brushes.LightGray, 1);
                        // Drawn along the bottom edge of each page except the last.
                        dc.DrawLine(pageDividerPen,
                            new Point(0, currentYOffset + paperHeightPx),
                            new Point(paperWidthPx, currentYOffset + paperHeightPx));
                    }

                    currentYOffset += paperHeightPx;
                }
            }

            rtb.Render(dv);
            SaveBitmapToFile(rtb, filePath);
        }

        /// <summary>
        /// Helper method to save bitmap to file
        /// </summary>
        private static void SaveBitmapToFile(RenderTargetBitmap bitmap, string filePath)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            // FileMode.Create overwrites an existing file at the chosen path.
            using var fs = new FileStream(filePath, FileMode.Create);
            encoder.Save(fs);
        }
    }
}
