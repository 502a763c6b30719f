/*
 * Runs the program's database calls against a MySQL server whose address and credentials come from
 * Settings. Public methods go through Scalar, NonQuery and Fill, which build a parameterized
 * command with Command and run it through Run: on the connection of a passed transaction, or on a
 * fresh connection opened and disposed for that one call. Methods with a try/catch report errors
 * through ShowError and return an empty or zero result; the others let exceptions reach the
 * caller. GetSupplierId, GetCategoryId, GetUnitId and GetProductId chain lookups and inserts that
 * HandleData uses to record a purchased product, and the async wrappers run the same calls on the
 * thread pool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;
using ZaltaLio.Properties;

namespace ZaltaLio
{
    /// <summary>
    /// Every page's way to the database. Each call opens its own pooled connection, unless it is
    /// given a transaction: then it runs on that transaction's connection and lets errors through,
    /// so the caller can roll back.
    /// </summary>
    public partial class SQLHelper
    {
        // Read on each use, so a change saved in the network settings applies without a restart.
        public static string conString
        {
            get
            {
                // The builder quotes values such as a password containing ';', and utf8mb4 carries
                // four-byte characters; the int Port setting is cast to the builder's uint.
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
                {
                    Server = Settings.Default.ServerAddress,
                    Port = (uint)Settings.Default.Port,
                    UserID = Settings.Default.dbUsrName,
                    Password = Settings.Default.dbPasswd,
                    Database = Settings.Default.DBName,
                    CharacterSet = "utf8mb4"
                };
                // Equal settings give an equal string, so the MySQL pool can hand back an already
                // open connection instead of making a new one.
                return builder.ConnectionString;
            }
        }

        // Shows a message on the UI thread; its body is in SQLHelper.Wpf.cs.
        static partial void ShowError(string message);

        /// <summary>
        /// With a transaction, work runs on that transaction's connection and nothing is disposed
        /// here, because the transaction's owner closes it; without one, the connection lives only
        /// for this call. Exceptions from Open or work propagate either way.
        /// </summary>
        private static T Run<T>(MySqlTransaction tran, Func<MySqlConnection, T> work)
        {
            if (tran != null) return work(tran.Connection);
            using (MySqlConnection con = new MySqlConnection(conString))
            {
                con.Open();
                return work(con);
            }
        }

        private static MySqlCommand Command(string query, MySqlConnection con, MySqlTransaction tran, string[] paramNames = null, object[] values = null)
        {
            MySqlCommand cmd = new MySqlCommand(query, con, tran);
            for (int i = 0; paramNames != null && i < paramNames.Length; i++)
            {
                cmd.Parameters.AddWithValue(paramNames[i], values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// ExecuteScalar gives null when the query returns no row and DBNull.Value when the first
        /// cell is SQL NULL; callers tell these apart.
        /// </summary>
        private static object Scalar(string query, MySqlTransaction tran, string[] paramNames = null, object[] values = null)
        {
            return Run(tran, con =>
            {
                using (MySqlCommand cmd = Command(query, con, tran, paramNames, values)) return cmd.ExecuteScalar();
            });
        }

        /// <summary>
        /// Returns the affected row count reported by the server.
        /// </summary>
        private static int NonQuery(string query, MySqlTransaction tran, string[] paramNames = null, object[] values = null)
        {
            return Run(tran, con =>
            {
                using (MySqlCommand cmd = Command(query, con, tran, paramNames, values)) return cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// The connection is already open here, so the adapter leaves it open and Run decides when
        /// to close it.
        /// </summary>
        private static DataTable Fill(string query, MySqlTransaction tran, string[] paramNames = null, object[] values = null)
        {
            return Run(tran, con =>
            {
                using (MySqlCommand cmd = Command(query, con, tran, paramNames, values))
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            });
        }

        /// <summary>First column of the first row: null when there is no row, "" for SQL NULL.</summary>
        public static string getData(string query, MySqlTransaction tran = null)
        {
            // No catch: a failing query throws to the caller.
            return Scalar(query, tran)?.ToString();
        }

        /// <summary>
        /// Runs on a thread pool thread; an exception surfaces when the task is awaited.
        /// </summary>
        public static Task<string> GetDataAsync(string query)
        {
            return Task.Run(() => getData(query));
        }

        public static decimal ExecuteScalarDecimal(string sql, string[] paramNames, object[] values, MySqlTransaction tran = null)
        {
            object result = Scalar(sql, tran, paramNames, values);
            // SUM over no rows yields SQL NULL, so a total with nothing to add reads 0 rather than
            // throwing.
            return result == null || result == DBNull.Value ? 0m : Convert.ToDecimal(result);
        }

        /// <summary>Rows affected. Without a transaction an error is shown and 0 returned.</summary>
        public static int InsertAndUpdateQuery(string query, string[] paramNames, object[] values, MySqlTransaction tran = null)
        {
            // With a transaction there is no catch, so the caller sees the exception.
            if (tran != null) return NonQuery(query, tran, paramNames, values);
            try
            {
                return NonQuery(query, null, paramNames, values);
            }
            catch (Exception ex)
            {
                // ShowError posts to the dispatcher, so this also works from the pool thread of
                // InsertAndUpdateQueryAsync.
                ShowError(ex.Message);
                // The same 0 is returned when the statement matched no rows.
                return 0;
            }
        }

        /// <summary>
        /// No transaction can be passed, so errors are shown and the result is 0.
        /// </summary>
        public static Task<int> InsertAndUpdateQueryAsync(string query, string[] paramNames, object[] values)
        {
            return Task.Run(() => InsertAndUpdateQuery(query, paramNames, values));
        }

        /// <summary>
        /// No catch and no parameters; exceptions reach the caller.
        /// </summary>
        public static int ExeQuery(string query, MySqlTransaction tran = null)
        {
            return NonQuery(query, tran);
        }

        public static DataTable GetMultipleRow(string query, MySqlTransaction tran = null)
        {
            return Fill(query, tran);
        }

        /// <summary>
        /// One parameter only, always run without a transaction.
        /// </summary>
        public static DataTable GetMultipleData(string query, string paramName, object value)
        {
            return Fill(query, null, new[] { paramName }, new[] { value });
        }

        public static DataTable ExecuteDataTable(string sql, string[] paramNames, object[] values, MySqlTransaction tran = null)
        {
            return Fill(sql, tran, paramNames, values);
        }

        /// <summary>The query's rows behind a 1-based "No" column at index 0; on error an empty table.</summary>
        public static DataTable DGFill(string query)
        {
            // Stays an empty table on error, so the "No" column below is still added and the grid
            // gets a valid, empty source.
            DataTable dt = new DataTable();
            try
            {
                dt = Fill(query, null);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            // SetOrdinal(0) moves the added column to the front; with 3 rows the loop writes 1, 2,
            // 3.
            dt.Columns.Add("No", typeof(int)).SetOrdinal(0);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                dt.Rows[i]["No"] = i + 1;
            }
            // Marks the numbering as the rows' original values, so the table does not report these
            // writes as pending changes.
            dt.AcceptChanges();
            return dt;
        }

        public static Task<DataTable> DGFillAsync(string query)
        {
            return Task.Run(() => DGFill(query));
        }

        public static DataTable GetProductsDataTable()
        {
            // Rows of other types are left out.
            return GetMultipleRow("SELECT product_id, name FROM products WHERE type = 'product'");
        }

        public static int GetProductIdFromDataTable(DataTable table, string productName)
        {
            foreach (DataRow row in table.Rows)
            {
                // Exact, case-sensitive match; the first matching row wins. -1 means no row
                // matched, including an empty table.
                if (row["name"].ToString() == productName) return Convert.ToInt32(row["product_id"]);
            }
            return -1;
        }

        // Id of the row the insert makes.
        private static int Insert(string insert, string[] paramNames, object[] values)
        {
            // LastInsertedId belongs to this command's connection, so it is read before Run
            // disposes it.
            return Run<int>(null, con =>
            {
                using (MySqlCommand cmd = Command(insert, con, null, paramNames, values))
                {
                    cmd.ExecuteNonQuery();
                    return (int)cmd.LastInsertedId;
                }
            });
        }

        // Id of the row the select finds, else of the row the insert makes.
        private static int GetOrCreate(string select, string insert, string[] paramNames, object[] values)
        {
            // The select and the insert get the same parameters and run on separate connections
            // without a transaction. Convert.ToInt32 accepts the numeric type MySQL returns for
            // the id.
            object id = Scalar(select, null, paramNames, values);
            return id != null ? Convert.ToInt32(id) : Insert(insert, paramNames, values);
        }

        public static int GetSupplierId(string supplierName)
        {
            return GetOrCreate("SELECT supplier_id FROM suppliers WHERE supplier_name = @name LIMIT 1",
                "INSERT INTO suppliers (supplier_name) VALUES (@name)", new[] { "@name" }, new object[] { supplierName });
        }

        public static int GetCategoryId(string categoryName)
        {
            return GetOrCreate("SELECT category_id FROM categories WHERE category_name = @name LIMIT 1",
                "INSERT INTO categories (category_name) VALUES (@name)", new[] { "@name" }, new object[] { categoryName });
        }

        public static int GetUnitId(string unitName)
        {
            return GetOrCreate("SELECT unit_id FROM units WHERE unit_name = @name LIMIT 1",
                "INSERT INTO units (unit_name) VALUES (@name)", new[] { "@name" }, new object[] { unitName });
        }

        /// <summary>Finds the product by barcode (or by name without one) and writes its prices; else adds it.</summary>
        public static int GetProductId(string name, string barcode, int categoryId, int unitId, decimal price, decimal wPrice, decimal w2Price)
        {
            bool noCode = string.IsNullOrWhiteSpace(barcode);
            string[] para = { "@code", "@name", "@price", "@wprice", "@w2price", "@unit", "@cat" };
            object[] value = { noCode ? null : barcode, name, price, wPrice, w2Price, unitId, categoryId };
            // Without a barcode, the product is stored with a NULL code and looked up by name
            // among products; with one, only the code is matched.
            int id = GetOrCreate(noCode ? "SELECT product_id FROM products WHERE name = @name AND type = 'product' LIMIT 1"
                                        : "SELECT product_id FROM products WHERE product_code = @code LIMIT 1",
                "INSERT INTO products (product_code, name, price, w_price, w2_price, unit_id, category_id) VALUES (@code, @name, @price, @wprice, @w2price, @unit, @cat)",
                para, value);
            // Runs for found and newly inserted products alike, so an existing product takes the
            // given prices; for a new one it rewrites the same values.
            NonQuery("UPDATE products SET price = @price, w_price = @wprice, w2_price = @w2price WHERE product_id = @id", null,
                new[] { "@price", "@wprice", "@w2price", "@id" }, new object[] { price, wPrice, w2Price, id });
            return id;
        }

        /// <summary>A paid order of today; its purchase_code comes from the database.</summary>
        public static int CreatePurchaseOrder(int supplierId)
        {
            // DateTime.Today keeps only the date, at midnight.
            return Insert("INSERT INTO purchaseorders (supplier_id, order_date, status, remaining_balance) VALUES (@sid, @date, 'Paid', 0)",
                new[] { "@sid", "@date" }, new object[] { supplierId, DateTime.Today });
        }

        public static void AddSupplierPayment(int supplierId, int purchaseOrderId, decimal amount)
        {
            NonQuery("INSERT INTO supplierpayments (supplier_id, purchase_order_id, payment_amount, payment_date) VALUES (@sid, @poid, @amount, @date)", null,
                new[] { "@sid", "@poid", "@amount", "@date" }, new object[] { supplierId, purchaseOrderId, amount, DateTime.Today });
        }

        /// <summary>The stock rises through the database's trigger.</summary>
        public static void AddPurchaseOrderItem(int purchaseOrderId, int productId, decimal unitPrice, int unitId, decimal quantity, string expiryDate)
        {
            // expiryDate is sent as given; null becomes SQL NULL through Command.
            NonQuery("INSERT INTO purchaseorderitems (purchase_order_id, product_id, quantity, unit_id, unit_price, expiry_date) VALUES (@poid, @pid, @qty, @unit, @price, @edate)", null,
                new[] { "@poid", "@pid", "@qty", "@unit", "@price", "@edate" }, new object[] { purchaseOrderId, productId, quantity, unitId, unitPrice, expiryDate });
        }

        public static void UpdateInventory(int productId, string expiryDate, int? warningDays)
        {
            // A blank expiry leaves the inventory row as it is, including its warning days.
            if (string.IsNullOrEmpty(expiryDate)) return;
            // Updates every inventory row of the product; a null warningDays writes NULL.
            NonQuery("UPDATE inventory SET expiry_date = @edate, warning_days = @days WHERE product_id = @pid", null,
                new[] { "@edate", "@days", "@pid" }, new object[] { expiryDate, warningDays, productId });
        }

        /// <summary>The quick sale's new product: bought from its supplier, paid, and in stock.</summary>
        public static void HandleData(string name, string barcode, string categoryName, string unitName, decimal quantity, decimal buyingPrice,
            decimal price, decimal wPrice, decimal w2Price, string expiryDate, int? warningDays, string supplierName)
        {
            // Each step runs on its own connection and no transaction spans them; an exception
            // stops the sequence at the step that raised it. The product lookup needs the unit and
            // category ids first, and the order item needs the product and order ids.
            int supplierId = GetSupplierId(supplierName);
            int unitId = GetUnitId(unitName);
            int productId = GetProductId(name, barcode, GetCategoryId(categoryName), unitId, price, wPrice, w2Price);
            int purchaseOrderId = CreatePurchaseOrder(supplierId);
            AddPurchaseOrderItem(purchaseOrderId, productId, buyingPrice, unitId, quantity, expiryDate);
            UpdateInventory(productId, expiryDate, warningDays);
            // The payment is the whole purchase cost: 12 units bought at 1500 give 18000.
            AddSupplierPayment(supplierId, purchaseOrderId, quantity * buyingPrice);
        }

        public static Task<List<ChartDataModel>> LoadChartDataAsync(string query)
        {
            return Task.Run(() =>
            {
                List<ChartDataModel> list = new List<ChartDataModel>();
                try
                {
                    // The query must return a name in the first column and a number in the second.
                    foreach (DataRow row in GetMultipleRow(query).Rows)
                    {
                        list.Add(new ChartDataModel { Name = row[0].ToString(), Quantity = Convert.ToInt32(row[1]) });
                    }
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                    // Cleared so that a failure partway returns no partial list.
                    list.Clear();
                }
                return list;
            });
        }

        /// <summary>This year's sales per month, cancelled sales left out.</summary>
        public static Task<List<MonthlySale>> GetMonthlySalesReportAsync()
        {
            return Task.Run(() =>
            {
                List<MonthlySale> list = new List<MonthlySale>();
                try
                {
                    // Months without sales give no row, so the list can have fewer than 12
                    // entries; Month runs 1 to 12.
                    string query = "SELECT MONTH(sale_date), SUM(total_amount) FROM sales WHERE YEAR(sale_date) = YEAR(CURDATE()) AND status <> 'Cancelled' GROUP BY MONTH(sale_date)";
                    foreach (DataRow row in GetMultipleRow(query).Rows)
                    {
                        list.Add(new MonthlySale { Month = Convert.ToInt32(row[0]), TotalSales = Convert.ToDecimal(row[1]) });
                    }
                }
                catch (Exception ex)
                {
                    ShowError(ex.Message);
                    list.Clear();
                }
                return list;
            });
        }

        /// <summary>Sales totals per payment type, in the sale page's order, between two dates (null = open).</summary>
        public static (double, double, double, double, double, double, double, double, double) GetTotalAmounts(DateTime? from, DateTime? to)
        {
            // The tuple fields follow this order; a "Wave" row lands in t[3], the fourth field.
            string[] types = { "Cash", "KPay", "KBZ-MBanking", "Wave", "AYA Pay", "AYA Banking", "CB Pay", "Yoma Pay", "Citizen Pay" };
            double[] t = new double[types.Length];
            string query = @"SELECT payment_type, SUM(total_amount) FROM sales
                WHERE status <> 'Cancelled' AND (@from IS NULL OR DATE(sale_date) >= @from) AND (@to IS NULL OR DATE(sale_date) <= @to)
                GROUP BY payment_type";
            // .Date drops the time so whole days compare against DATE(sale_date); a null bound
            // stays null and leaves that side open.
            foreach (DataRow row in ExecuteDataTable(query, new[] { "@from", "@to" }, new object[] { from?.Date, to?.Date }).Rows)
            {
                int i = Array.IndexOf(types, row[0].ToString());
                // Payment types not in the list are left out of every total; types with no sales
                // stay 0.
                if (i >= 0) t[i] = Convert.ToDouble(row[1]);
            }
            return (t[0], t[1], t[2], t[3], t[4], t[5], t[6], t[7], t[8]);
        }

        /// <summary>Writes a SQL dump of the database into backupPath; nothing when that is blank.</summary>
        public static void BackupDatabase()
        {
            string folder = Settings.Default.backupPath;
            if (string.IsNullOrWhiteSpace(folder)) return;
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            // The file name follows the pattern DBName_yyyyMMdd_HHmmss.sql, taken from the local
            // clock, so a backup made in a later second does not overwrite an earlier one.
            string file = Path.Combine(folder, $"{Settings.Default.DBName}_{DateTime.Now:yyyyMMdd_HHmmss}.sql");
            // These types come from the MySqlConnector library, not MySql.Data, so they are fully
            // qualified; the same connection string serves both.
            using (MySqlConnector.MySqlConnection con = new MySqlConnector.MySqlConnection(conString))
            using (MySqlConnector.MySqlCommand cmd = con.CreateCommand())
            using (MySqlConnector.MySqlBackup backup = new MySqlConnector.MySqlBackup(cmd))
            {
                // The export needs an open connection; exceptions here are not caught and reach
                // the caller.
                con.Open();
                backup.ExportToFile(file);
            }
        }
    }
}
