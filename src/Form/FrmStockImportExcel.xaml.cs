/*
 * Builds a sample .xlsx template for stock import, and imports stock rows from an Excel workbook
 * into the database through SQLHelper. The import reads the first worksheet and groups its data
 * rows by supplier name in column 12. For each supplier it creates one purchase order and one
 * supplier payment, then adds a purchase order item and updates inventory for each row. Failing
 * rows are reported and skipped, and the payment is then corrected to the sum of the items
 * actually written. After a template is saved or an import finishes, the products control passed
 * to the constructor is reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ClosedXML.Excel;
using ZaltaLio.Properties;
using ZaltaLio.UC;
using Notification.Wpf;

namespace ZaltaLio.Form;

public partial class FrmStockImportExcel : Window
{
    /// <summary>
    /// Products control supplied by the caller; its DGLoad is called after a template is saved and
    /// after an import finishes.
    /// </summary>
    private UCProducts _ucProducts;
    private NotificationManager notiman = new NotificationManager();
    public FrmStockImportExcel(UCProducts ucProducts)
    {
        InitializeComponent();
        _ucProducts = ucProducts;
    }

    private void GenerateExcelTemplate()
    {
        // The header row has twelve columns in the same order as the cell indexes
        // ImportExcelToDatabase reads, so a filled-in template can be imported directly. The
        // second row is one example whose expiry date is three months from now.
        List<List<string>> samples = new()
        {
            new() { "ပစ္စည်းအမည်", "Barcode အမှတ်", "ပစ္စည်းအမျိုးအစား", "အခြေခံယူနစ်", "အရေအတွက်", "တစ်ခုဝယ်ယူဈေးနှုန်း", "ဈေးနှုန်း(၁)", "ဈေးနှုန်း(၂)", "ဈေးနှုန်း(၃)", "သက်တမ်းကုန်ဆုံးရက်", "ကြိုတင်သတိပေးမည့်ရက်", "တင်သွင်းသူအမည်" },
            new() { "နမူနာအမည်", "BKZ103480", "စားသောက်ကုန်များ", "ခု", "100", "1000", "1200", "1100", "1050", DateTime.Now.AddMonths(3).ToShortDateString(), "5", "Supplier1" },
        };

        var saveFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "Excel Files|*.xlsx",
            Title = "Save Excel Template"
        };

        if (saveFileDialog.ShowDialog() == true)
        {
            string filePath = saveFileDialog.FileName;

            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.AddWorksheet("SampleData");

                // The lists are 0-based but worksheet cells are 1-based, hence the +1 on both
                // indexes.
                for (int row = 0; row < samples.Count; row++)
                {
                    for (int col = 0; col < samples[row].Count; col++)
                    {
                        worksheet.Cell(row + 1, col + 1).Value = samples[row][col];
                    }
                }

                var expiryDateColumn = worksheet.Column(10);
                // With two sample rows, Cells(2, samples.Count) covers only row 2, the example row
                // under the header in column 10.
                expiryDateColumn.Cells(2, samples.Count).Style.DateFormat.NumberFormatId = 14;

                worksheet.Columns().AdjustToContents();

                workbook.SaveAs(filePath);
            }

            notiman.Show("Success", "Template generated and saved successfully.", NotificationType.Success);
            _ucProducts.DGLoad(string.Empty, 1, Settings.Default.RowCount);
        }
        else
        {
            notiman.Show("Cancelled", "Template generation cancelled.", NotificationType.Information);
        }
    }

    private void BtnTemplate_Click(object sender, RoutedEventArgs e)
    {
        GenerateExcelTemplate();
    }

    private void Card_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down, so this check guards the call that lets
        // the window be dragged by this element.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        // A backup is attempted only when Settings.Default.gop equals 11. Apart from an empty
        // backup folder, which returns early, the import below still runs, including after a
        // failed backup or the permission error.
        if (Settings.Default.gop == 11)
        {
            var backupPath = Settings.Default.backupPath;
            if (string.IsNullOrEmpty(backupPath))
            {
                notiman.Show("Error", "အပြင်အဆင်များစာမျက်နှာတွင် Backup Folder ရွေးချယ်ပေးပါ", NotificationType.Error);
                return;
            }

            try
            {
                SQLHelper.BackupDatabase();
            }
            catch (Exception ex)
            {
                notiman.Show("Error", $"Failed to backup database: {ex.Message}", NotificationType.Error);
            }
        }
        else
        {
            notiman.Show("Error", "You don't have permission to backup the database!", NotificationType.Error);
        }
        ImportExcelToDatabase();
    }

    public void ImportExcelToDatabase()
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Excel Files|*.xlsx;*.xls",
            Title = "Select Excel File"
        };
        try
        {
            if (openFileDialog.ShowDialog() == true)
            {
                // The wait cursor is cleared in finally, so it is reset even when opening or
                // reading the workbook throws.
                Mouse.OverrideCursor = Cursors.Wait;
                using (var workbook = new XLWorkbook(openFileDialog.FileName))
                {
                    var worksheet = workbook.Worksheet(1);
                    // Skip(1) drops the first used row, which is taken to be the header.
                    var rows = worksheet.RangeUsed().RowsUsed().Skip(1);
                    // Rows with the same supplier text in column 12 share one group, and so one
                    // purchase order and one payment.
                    var groupedRows = rows.GroupBy(row => row.Cell(12).GetValue<string>()).ToList();

                    // The bar's Maximum counts every data row, but only rows that finish without
                    // an exception advance it, so it can stop short of Maximum.
                    int totalRows = rows.Count();
                    int currentProgress = 0;

                    ImportProgressBar.Minimum = 0;
                    ImportProgressBar.Maximum = totalRows;
                    ImportProgressBar.Value = 0;

                    foreach (var supplierGroup in groupedRows)
                    {
                        string supplierName = supplierGroup.Key;

                        int supplierId = SQLHelper.GetSupplierId(supplierName);
                        int purchaseOrderId = SQLHelper.CreatePurchaseOrder(supplierId);

                        // Expected total is quantity (column 5) times buying price (column 6) per
                        // row, and a row adds 0 if either cell does not parse as a decimal. For
                        // example, rows 100×1000 and 50×20 give 101000.
                        decimal totalAmount = supplierGroup.Sum(row =>
                        {
                            return row.Cell(5).TryGetValue(out decimal quantity) && row.Cell(6).TryGetValue(out decimal price)
                                ? quantity * price : 0;
                        });

                        // The payment is recorded before any item is inserted. If a row later
                        // fails before its item is written, the payment is set after the loop to
                        // the items actually recorded.
                        SQLHelper.AddSupplierPayment(supplierId, purchaseOrderId, totalAmount);
                        decimal recordedAmount = 0;

                        foreach (var row in supplierGroup)
                        {
                            try
                            {
                                string name = row.Cell(1).GetValue<string>();
                                string barcode = row.Cell(2).GetValue<string>();
                                string category = row.Cell(3).GetValue<string>();
                                string unit = row.Cell(4).GetValue<string>();
                                // Numeric cells that do not parse default to 0, so such a row is
                                // still imported, with a 0 value.
                                decimal buyingPrice = row.Cell(6).TryGetValue(out decimal bp) ? bp : 0;
                                decimal quantityToAdd = row.Cell(5).TryGetValue(out decimal qta) ? qta : 0;
                                decimal sellingPrice1 = row.Cell(7).TryGetValue(out decimal sp1) ? sp1 : 0;
                                decimal sellingPrice2 = row.Cell(8).TryGetValue(out decimal sp2) ? sp2 : 0;
                                decimal sellingPrice3 = row.Cell(9).TryGetValue(out decimal sp3) ? sp3 : 0;
                                // An expiry date or beforeTime value that does not parse becomes
                                // null and is passed on as null. Expiry dates are passed as
                                // yyyy-MM-dd text.
                                DateTime? expiryDate = row.Cell(10).TryGetValue(out DateTime ed) ? ed : (DateTime?)null;
                                int? beforeTime = row.Cell(11).TryGetValue(out int bt) ? bt : (int?)null;

                                int categoryId = SQLHelper.GetCategoryId(category);
                                int unitId = SQLHelper.GetUnitId(unit);
                                int productId = SQLHelper.GetProductId(name, barcode, categoryId, unitId, sellingPrice1, sellingPrice2, sellingPrice3);

                                SQLHelper.AddPurchaseOrderItem(purchaseOrderId, productId, buyingPrice, unitId, quantityToAdd, expiryDate?.ToString("yyyy-MM-dd"));
                                // This is added right after the item insert succeeds, so the
                                // amount still counts that item if UpdateInventory throws
                                // afterward.
                                recordedAmount += quantityToAdd * buyingPrice;
                                SQLHelper.UpdateInventory(productId, expiryDate?.ToString("yyyy-MM-dd"), beforeTime);

                                currentProgress++;
                                // This method runs from a click handler, so Invoke executes
                                // synchronously on the same UI thread.
                                Dispatcher.Invoke(() => ImportProgressBar.Value = currentProgress);
                            }
                            catch (Exception rowEx)
                            {
                                // A failing row is reported with its worksheet row number and
                                // skipped, and the loop goes on with the supplier's next row.
                                Dispatcher.Invoke(() =>
                                {
                                    notiman.Show("Error", $"Error processing row {row.RowNumber()}: {rowEx.Message}", NotificationType.Error);
                                });
                            }
                        }

                        // Continuing the example, if the 50×20 row fails before its item is
                        // written, recordedAmount is 100000 against 101000, so this purchase
                        // order's payment is overwritten with 100000.
                        if (recordedAmount != totalAmount)
                        {
                            SQLHelper.InsertAndUpdateQuery("UPDATE supplierpayments SET payment_amount = @amount WHERE purchase_order_id = @poid",
                                new[] { "@amount", "@poid" }, new object[] { recordedAmount, purchaseOrderId });
                        }
                    }
                }

                // This is reached only if no exception escapes the row loops. Such an exception,
                // for example from GetSupplierId, jumps to the outer catch and leaves the groups
                // already processed in the database.
                notiman.Show("Success", "Data successfully imported", NotificationType.Success);
                _ucProducts.DGLoad(string.Empty, 1, Settings.Default.RowCount);
            }
        }
        catch (Exception ex)
        {
            notiman.Show("Error", ex.Message, NotificationType.Error);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
    {
        Close();
    }
}
