/*
 * Integration tests that run SQLHelper and the Db helpers against a live MySQL database. They
 * check that stock rises and falls as purchase, sale and free-item rows are written, that sale and
 * purchase codes get filled in, that cancelled sales stay out of totals and reports, and that a
 * category still in use cannot be deleted. Most tests create uniquely named rows and check only
 * those; the totals test instead clears every sale before a fixed early date to have that range to
 * itself. Stock and amounts come back as text, so they are compared as two-decimal strings.
 */
using System.Data;
using MySql.Data.MySqlClient;
using Xunit;
using ZaltaLio.Classes;
using ZaltaLio.Properties;

namespace ZaltaLio.Tests
{
    public class SqlHelperTests
    {
        [Fact]
        public void SaleInTransactionCommitsStockAndCodeOrRollsBack()
        {
            // The product starts with 10 in stock, so selling 3 in a committed transaction should
            // leave 7.
            var (productId, unitId) = Db.Product(10m);
            using (MySqlConnection con = new MySqlConnection(SQLHelper.conString))
            {
                con.Open();
                using (MySqlTransaction tran = con.BeginTransaction())
                {
                    int saleId = Db.Sale(300m, "Cash", "Paid", DateTime.Now, tran);
                    Db.SaleItem(saleId, productId, 3m, unitId, tran);
                    // Inside the open transaction the item can be read only through tran, and a
                    // decimal quantity comes back as '3.00'.
                    Assert.Equal("3.00", SQLHelper.getData($"SELECT quantity FROM saleitems WHERE sale_id = {saleId}", tran));
                    tran.Commit();
                    // Read after Commit, outside the transaction: the sale must now have an
                    // eight-digit code that the insert never supplied.
                    Assert.Matches("^[0-9]{8}$", SQLHelper.getData($"SELECT sale_code FROM sales WHERE sale_id = {saleId}"));
                }
                Assert.Equal("7.00", Db.Stock(productId, unitId));

                int rolledBack;
                // A second transaction on the same connection sells 2, then rolls back. Neither
                // row may remain and stock stays at 7, so only committed rows move stock.
                using (MySqlTransaction tran = con.BeginTransaction())
                {
                    rolledBack = Db.Sale(300m, "Cash", "Paid", DateTime.Now, tran);
                    Db.SaleItem(rolledBack, productId, 2m, unitId, tran);
                    tran.Rollback();
                }
                Assert.Null(SQLHelper.getData($"SELECT sale_id FROM sales WHERE sale_id = {rolledBack}"));
                Assert.Null(SQLHelper.getData($"SELECT sale_id FROM saleitems WHERE sale_id = {rolledBack}"));
                Assert.Equal("7.00", Db.Stock(productId, unitId));
            }
        }

        [Fact]
        public void PurchaseOrderRaisesStockAndReturnLowersIt()
        {
            int supplierId = SQLHelper.GetSupplierId(Db.Unique("s"));
            int unitId = SQLHelper.GetUnitId(Db.Unique("u"));
            int productId = SQLHelper.GetProductId(Db.Unique("p"), Db.Unique("b"), SQLHelper.GetCategoryId(Db.Unique("c")), unitId, 100m, 95m, 90m);
            int orderId = SQLHelper.CreatePurchaseOrder(supplierId);
            SQLHelper.AddPurchaseOrderItem(orderId, productId, 500m, unitId, 12m, null);
            SQLHelper.AddSupplierPayment(supplierId, orderId, 6000m);
            int box = SQLHelper.GetUnitId(Db.Unique("u"));
            SQLHelper.AddPurchaseOrderItem(orderId, productId, 5000m, box, 2m, null);

            // Stock in unitId is 12 and in the second unit 2, so each unit keeps its own count and
            // a second unit is not converted into the first.
            Assert.Equal("12.00", Db.Stock(productId, unitId));
            Assert.Equal("2.00", Db.Stock(productId, box));
            Assert.Matches("^[0-9]{8}$", SQLHelper.getData($"SELECT purchase_code FROM purchaseorders WHERE purchase_order_id = {orderId}"));
            Assert.Equal("6000.00", SQLHelper.getData($"SELECT payment_amount FROM supplierpayments WHERE purchase_order_id = {orderId}"));

            // Cutting the item's quantity by 5, as a return does, drops stock from 12 to 7 and
            // leaves the second unit at 2.
            SQLHelper.ExeQuery($"UPDATE purchaseorderitems SET quantity = quantity - 5 WHERE purchase_order_id = {orderId} AND unit_id = {unitId}");
            Assert.Equal("7.00", Db.Stock(productId, unitId));
            Assert.Equal("2.00", Db.Stock(productId, box));
        }

        [Fact]
        public void FreeItemsLeaveStockAndServicesMoveNone()
        {
            var (productId, unitId) = Db.Product(10m);
            int saleId = Db.Sale(0m, "Cash", "Paid", DateTime.Now);
            // A focsales row of 2 on a zero-total sale lowers stock from 10 to 8, with no
            // saleitems row at all.
            Assert.Equal(1, SQLHelper.InsertAndUpdateQuery("INSERT INTO focsales (sale_id, product_id, quantity, unit_id, purchase_price) VALUES (@saleid, @productid, @qty, @unit, @pprice)",
                new[] { "@saleid", "@productid", "@qty", "@unit", "@pprice" }, new object[] { saleId, productId, 2m, unitId, 80m }));
            Assert.Equal("8.00", Db.Stock(productId, unitId));

            // Once the product is a service, a sale item of 3 leaves stock at 8.
            SQLHelper.ExeQuery($"UPDATE products SET type = 'service' WHERE product_id = {productId}");
            Db.SaleItem(saleId, productId, 3m, unitId);
            Assert.Equal("8.00", Db.Stock(productId, unitId));
        }

        [Fact]
        public void HandleDataCreatesFromNamesAndReusesThem()
        {
            string name = Db.Unique("p"), category = Db.Unique("c"), unit = Db.Unique("u"), supplier = Db.Unique("s");
            // The same names go in twice, with sale price 100 and then 101. Category, unit and
            // supplier must each exist once, and the product keeps one row with the later price.
            // Each call opens its own order paid 4 × 80 = 320, and stock adds up to 4 + 4 = 8.
            for (int i = 0; i < 2; i++)
            {
                SQLHelper.HandleData(name, "", category, unit, (short)4, 80m, 100m + i, 95m, 90m, null, null, supplier);
            }
            Assert.Equal("1", SQLHelper.getData($"SELECT COUNT(*) FROM categories WHERE category_name = '{category}'"));
            Assert.Equal("1", SQLHelper.getData($"SELECT COUNT(*) FROM units WHERE unit_name = '{unit}'"));
            Assert.Equal("1", SQLHelper.getData($"SELECT COUNT(*) FROM suppliers WHERE supplier_name = '{supplier}'"));
            DataTable product = SQLHelper.GetMultipleRow($"SELECT product_id, price FROM products WHERE name = '{name}'");
            Assert.Single(product.Rows);
            Assert.Equal(101m, product.Rows[0].Field<decimal>("price"));
            int productId = product.Rows[0].Field<int>("product_id");
            Assert.Equal("2", SQLHelper.getData($@"SELECT COUNT(*) FROM purchaseorders po JOIN supplierpayments sp ON sp.purchase_order_id = po.purchase_order_id
                WHERE po.supplier_id = {SQLHelper.GetSupplierId(supplier)} AND sp.payment_amount = 320"));
            Assert.Equal("8.00", Db.Stock(productId, SQLHelper.GetUnitId(unit)));
        }

        [Fact]
        public void DGFillNumbersRowsGetDataNullsAndDeleteInUseThrows()
        {
            int first = SQLHelper.GetCategoryId(Db.Unique("c")), second = SQLHelper.GetCategoryId(Db.Unique("c"));
            DataTable dt = SQLHelper.DGFill($"SELECT category_id, category_name FROM categories WHERE category_id IN ({first}, {second}) ORDER BY category_id");
            // DGFill puts a 1-based 'No' column first, which moves the query's first column to
            // index 1.
            Assert.Equal("No", dt.Columns[0].ColumnName);
            Assert.Equal(new object[] { 1, 2 }, dt.AsEnumerable().Select(r => r["No"]));
            Assert.Equal(second, Convert.ToInt32(dt.Rows[1].ItemArray[1]));
            // GetMultipleData keeps the query's own columns: the sale page adds "No" itself.
            Assert.Equal("category_id", SQLHelper.GetMultipleData("SELECT category_id FROM categories WHERE category_id = @id", "@id", first).Columns[0].ColumnName);

            // getData gives null when no row comes back, but an empty string for a SQL NULL value.
            Assert.Null(SQLHelper.getData("SELECT category_id FROM categories WHERE category_id = -1"));
            Assert.Equal("", SQLHelper.getData("SELECT NULL"));

            SQLHelper.GetProductId(Db.Unique("p"), Db.Unique("b"), first, SQLHelper.GetUnitId(Db.Unique("u")), 1m, 1m, 1m);
            // The product just created refers to the first category, so deleting that category
            // must throw.
            Assert.ThrowsAny<MySqlException>(() => SQLHelper.ExeQuery($"DELETE FROM categories WHERE category_id = {first}"));
        }

        [Fact]
        public void TotalsSplitByPaymentTypeWithinDatesWithoutCancelled()
        {
            DateTime day = new DateTime(2001, 3, 10);
            // Clears every sale before the cut-off, so only the four rows below fall in the tested
            // range.
            SQLHelper.ExeQuery("DELETE FROM sales WHERE sale_date < '2002-01-01'");
            Db.Sale(100m, "Cash", "Paid", day.AddHours(9));
            Db.Sale(30m, "Cash", "Cancelled", day.AddHours(10));
            Db.Sale(50m, "KPay", "Pending", day.AddDays(1).AddHours(23));
            Db.Sale(70m, "Wave", "Paid", day.AddDays(2));

            // The range covers the first day and the next, end day included. The cancelled 30 is
            // left out, the pending 50 at 23:00 on the end day counts, and the 70 two days later
            // is outside. Cash 100 lands in the first slot, KPay 50 in the second and Wave in the
            // fourth.
            var totals = SQLHelper.GetTotalAmounts(day, day.AddDays(1));
            Assert.Equal((100d, 50d, 0d, 0d, 0d, 0d, 0d, 0d, 0d), totals);
            // With a null end date, the Wave sale on the start day is counted in the fourth slot.
            Assert.Equal(70d, SQLHelper.GetTotalAmounts(day.AddDays(2), null).Item4);
        }

        [Fact]
        public async Task MonthlyReportAndChartLeaveCancelledSalesOut()
        {
            // Sums only the current month from the report. The test compares before and after
            // rather than absolute values, because other tests add sales too.
            decimal Month(List<MonthlySale> list) => list.Where(m => m.Month == DateTime.Now.Month).Sum(m => m.TotalSales);
            decimal before = Month(await SQLHelper.GetMonthlySalesReportAsync());
            var (productId, unitId) = Db.Product(10m);
            Db.SaleItem(Db.Sale(1000m, "Cash", "Cancelled", DateTime.Now), productId, 5m, unitId);
            Db.SaleItem(Db.Sale(7m, "Cash", "Paid", DateTime.Now), productId, 2m, unitId);
            // The cancelled 1000 must not count; only the paid 7 is added.
            Assert.Equal(before + 7m, Month(await SQLHelper.GetMonthlySalesReportAsync()));

            // UIHelper.PreloadChartDataAsync's query, kept to this product.
            List<ChartDataModel> chart = await SQLHelper.LoadChartDataAsync($@"
                    SELECT p.name AS product_name, SUM(si.quantity) AS total_quantity_sold
                    FROM saleitems si
                    JOIN products p ON si.product_id = p.product_id
                    JOIN sales s ON si.sale_id = s.sale_id
                    WHERE s.status != 'cancelled' AND p.product_id = {productId}
                    GROUP BY si.product_id
                    ORDER BY total_quantity_sold DESC
                    LIMIT 10;");
            // Only the paid sale's 2 units appear; the cancelled sale's 5 are excluded by the
            // status condition.
            Assert.Equal(2, Assert.Single(chart).Quantity);
        }

        [Fact]
        public void BackupDumpLoadsBackWithTheSameRows()
        {
            Db.Product(3m);
            // A category with a non-Latin name checks that such text survives the dump and reload.
            SQLHelper.GetCategoryId(Db.Unique("အမျိုးအစား"));
            string folder = Path.Combine(Path.GetTempPath(), Db.Unique("backup"));
            // The first call, with an empty backupPath, must return without error. Only the second
            // writes into the new folder, which must then hold exactly one .sql file.
            Settings.Default.backupPath = "";
            SQLHelper.BackupDatabase();
            Settings.Default.backupPath = folder;
            SQLHelper.BackupDatabase();
            string file = Assert.Single(Directory.GetFiles(folder, "*.sql"));

            string db = Settings.Default.DBName, copy = db + "_restore";
            SQLHelper.ExeQuery($"DROP DATABASE IF EXISTS {copy}");
            SQLHelper.ExeQuery($"CREATE DATABASE {copy}");
            // The dump goes into an emptied copy database, through a connection whose Database is
            // switched to the copy.
            MySqlConnectionStringBuilder target = new MySqlConnectionStringBuilder(SQLHelper.conString) { Database = copy };
            using (var con = new MySqlConnector.MySqlConnection(target.ConnectionString))
            using (var cmd = con.CreateCommand())
            using (var backup = new MySqlConnector.MySqlBackup(cmd))
            {
                con.Open();
                backup.ImportFromFile(file);
            }

            // Names of tables, views, triggers and routines joined in sorted order, so both
            // databases must hold the same objects.
            string Objects(string schema) => SQLHelper.getData($@"SELECT GROUP_CONCAT(n ORDER BY n) FROM (
                SELECT table_name n FROM information_schema.tables WHERE table_schema = '{schema}'
                UNION ALL SELECT trigger_name FROM information_schema.triggers WHERE trigger_schema = '{schema}'
                UNION ALL SELECT routine_name FROM information_schema.routines WHERE routine_schema = '{schema}') o");
            Assert.Equal(Objects(db), Objects(copy));
            Assert.Contains("productsnearexpiry", Objects(copy));
            // Every base table is compared row by row, sorted by its first column, with each row
            // joined as 'a|b|c'.
            foreach (DataRow table in SQLHelper.GetMultipleRow($"SELECT table_name FROM information_schema.tables WHERE table_schema = '{db}' AND table_type = 'BASE TABLE'").Rows)
            {
                string Rows(string schema) => string.Join("\n", SQLHelper.GetMultipleRow($"SELECT * FROM {schema}.{table[0]} ORDER BY 1").AsEnumerable()
                    .Select(r => string.Join("|", r.ItemArray)));
                Assert.Equal(Rows(db), Rows(copy));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NearExpiryViewListsStockWithinWarningDays()
        {
            var (soon, _) = Db.Product(5m, DateTime.Today.AddDays(5).ToString("yyyy-MM-dd"), 7);
            var (later, _) = Db.Product(5m, DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), 7);
            Assert.Equal("1", SQLHelper.getData($"SELECT COUNT(*) FROM ProductsNearExpiry WHERE product_id = {soon}"));
            Assert.Equal("0", SQLHelper.getData($"SELECT COUNT(*) FROM productsnearexpiry WHERE product_id = {later}"));
        }

        [Fact]
        public void HeldCartComesBack()
        {
            // Drafts are keyed by a tab name. After ClearDraft, LoadDraft gives null rather than
            // an empty table.
            DataTable cart = new DataTable();
            cart.Columns.Add("id", typeof(int));
            cart.Rows.Add(42);
            DraftCartManager.SaveDraft("tab-1", cart);
            Assert.True(DraftCartManager.HasDraft("tab-1"));
            Assert.Equal(42, DraftCartManager.LoadDraft("tab-1").Rows[0]["id"]);
            DraftCartManager.ClearDraft("tab-1");
            Assert.Null(DraftCartManager.LoadDraft("tab-1"));
        }
    }
}
