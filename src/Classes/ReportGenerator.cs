using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaLio.Classes
{
    internal class ReportGenerator
    {
        public void GenerateInventoryReport(DataGrid dataGrid,string totalValue)
            {
            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            document.Info.Title = "Inventory Report";

            // Add a blank page
            PdfPage page = document.AddPage();
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Define fonts
            XFont titleFont = new XFont("Verdana", 16);
            XFont textFont = new XFont("Verdana", 12);

            // Draw a title on the PDF
            gfx.DrawString("Inventory Report", titleFont, XBrushes.Black, new XPoint(40, 40));
            gfx.DrawString("Date: " + DateTime.Now.ToString("G"), textFont, XBrushes.Black, new XPoint(40, 70));

            // Draw column headers
            gfx.DrawString("Item Name", textFont, XBrushes.Black, new XPoint(40, 100));
            gfx.DrawString("Category", textFont, XBrushes.Black, new XPoint(150, 100));
            gfx.DrawString("Purchase", textFont, XBrushes.Black, new XPoint(250, 100));
            gfx.DrawString("Sold", textFont, XBrushes.Black, new XPoint(350, 100));
            gfx.DrawString("Remaining", textFont, XBrushes.Black, new XPoint(450, 100));

            // Draw a horizontal line below headers
            gfx.DrawLine(XPens.Black, 40, 115, 550, 115);

            // Add the item rows
            int yPos = 130;
            // Only a source of InventoryItem objects works. Anything else gives null and the loop
            // below throws.
            IEnumerable<InventoryItem> items = dataGrid.ItemsSource as IEnumerable<InventoryItem>;

            // Rows that would pass the bottom margin go on a new page, as does the total.
            foreach (var row in items)
            {
                // Draw each item row
                gfx.DrawString(row.ItemName, textFont, XBrushes.Black, new XPoint(40, yPos));
                // Columns are 100 points apart and text is not clipped, so long names run into the
                // next column.
                gfx.DrawString(row.Category, textFont, XBrushes.Black, new XPoint(150, yPos));
                gfx.DrawString(row.PurchaseQuantity.ToString(), textFont, XBrushes.Black, new XPoint(250, yPos));
                gfx.DrawString(row.SoldQuantity.ToString(), textFont, XBrushes.Black, new XPoint(350, yPos));
                gfx.DrawString(row.RemainQuantity.ToString(), textFont, XBrushes.Black, new XPoint(450, yPos));
                yPos += 20; // Move down for the next row
                // The next row, or the line and total below, would pass the bottom margin.
                if (yPos > page.Height.Point - 70)
                {
                    gfx.Dispose();
                    page = document.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    yPos = 40;
                }
            }

            // Draw a line at the end of the rows
            gfx.DrawLine(XPens.Black, 40, yPos, 550, yPos);

            // Add space for the total row
            yPos += 10;
   

            // Add the total remaining quantity at the bottom
            gfx.DrawString("Total Remaining Quantity: " + totalValue, titleFont, XBrushes.Black, new XPoint(40, yPos + 20));

            // Save the document to a location (e.g., MyDocuments)
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string fileName = Path.Combine(documentsPath, "InventoryReport.pdf");
            // The same file name is used every time. An earlier report is overwritten, and saving
            // fails if that PDF is still open in another program.
            document.Save(fileName);

            // Open the PDF file
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = true
            };
            // UseShellExecute opens the file in the program the system links to PDF files.
            Process.Start(processStartInfo);
        }
    }

    // Class representing an inventory item
    public class InventoryItem
    {
        public string ItemName { get; set; }
        public string Category { get; set; }
        public int PurchaseQuantity { get; set; }
        public int SoldQuantity { get; set; }
        public int RemainQuantity { get; set; }
    }
}
