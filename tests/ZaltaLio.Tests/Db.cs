/*
 * Shared setup and helpers for the database tests. A module initializer points the application's
 * Settings at the test server, taking each connection value from an environment variable or a
 * fixed fallback. The helpers insert rows through SQLHelper the way the application pages do and
 * return ids, so a test can build a product, a sale and its items, then read stock back with
 * Stock. Tests in the assembly run one at a time, as they all share one database.
 */
using System.Runtime.CompilerServices;
using Xunit;
using ZaltaLio;
using ZaltaLio.Properties;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZaltaLio.Tests
{
    // Points Settings at the server tests/run.sh starts, and small helpers the tests share.
    internal static class Db
    {
        /// <summary>
        /// Runs once when the test assembly is loaded, ahead of any test code; the values are
        /// assigned but not saved here.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Settings s = Settings.Default;
            s.ServerAddress = Env("ZALTALIO_DB_HOST", "127.0.0.1");
            // int.Parse throws on a non-numeric ZALTALIO_DB_PORT, which makes the initializer
            // itself fail.
            s.Port = int.Parse(Env("ZALTALIO_DB_PORT", "3307"));
            s.dbUsrName = Env("ZALTALIO_DB_USER", "zaltalio");
            s.dbPasswd = Env("ZALTALIO_DB_PASSWORD", "test;pass");
            s.DBName = Env("ZALTALIO_DB_NAME", "zaltalio");
        }

        /// <summary>
        /// Only an unset variable falls back, because ?? reacts to null alone; a variable set to an
        /// empty string is used as empty.
        /// </summary>
        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>
        /// The prefix plus the first 8 hex digits of a new GUID, e.g. 'p3f9a0c1b', so names do not
        /// collide with rows left by earlier runs.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Quantity comes back as text, so tests compare it with two-decimal strings such as
        /// '7.00'.
        /// </summary>
        public static string Stock(int productId, int unitId) =>
            SQLHelper.getData($"SELECT quantity FROM inventory WHERE product_id = {productId} AND unit_id = {unitId}");

        // A sale header as the sale page writes it; returns its id.
        public static int Sale(decimal total, string paymentType, string status, DateTime date, MySql.Data.MySqlClient.MySqlTransaction tran = null)
        {
            string query = @"INSERT INTO sales (user_id, customer_id, total_amount, sale_date, payment_type, status)
                    VALUES (@userid, @cusid, @total, @date, @type, @status)";
            string[] para = { "@userid", "@cusid", "@total", "@date", "@type", "@status" };
            object[] value = { ZaltaLio.Classes.Variables.userID, (int?)null, total, date, paymentType, status };
            Assert.Equal(1, SQLHelper.InsertAndUpdateQuery(query, para, value, tran));
            // Reads back the newest sale_id; passing tran lets the query see a row inserted, but
            // not yet committed, in that transaction.
            return Convert.ToInt32(SQLHelper.getData("SELECT sale_id FROM sales ORDER BY sale_id DESC LIMIT 1", tran));
        }

        public static void SaleItem(int saleId, int productId, decimal qty, int unitId, MySql.Data.MySqlClient.MySqlTransaction tran = null)
        {
            string query = @"INSERT INTO saleitems (sale_id, product_id, quantity, unit_id, purchase_price, price)
                    VALUES (@saleid, @productid, @qty, @unit, @pprice, @price)";
            string[] para = { "@saleid", "@productid", "@qty", "@unit", "@pprice", "@price" };
            // Every item has a purchase price of 80 and a sale price of 100, whatever the sale
            // total says.
            object[] value = { saleId, productId, qty, unitId, 80m, 100m };
            Assert.Equal(1, SQLHelper.InsertAndUpdateQuery(query, para, value, tran));
        }

        // A product bought in quantity qty of a new unit, as the quick sale makes it.
        public static (int productId, int unitId) Product(decimal qty, string expiry = null, int? warningDays = null)
        {
            string name = Unique("p"), unit = Unique("u");
            // The same string is passed as both name and code, and the lookup below finds the
            // product by product_code. The stock of the new unit starts at qty.
            SQLHelper.HandleData(name, name, Unique("c"), unit, qty, 80m, 100m, 95m, 90m, expiry, warningDays, Unique("s"));
            return (Convert.ToInt32(SQLHelper.getData($"SELECT product_id FROM products WHERE product_code = '{name}'")), SQLHelper.GetUnitId(unit));
        }
    }
}
