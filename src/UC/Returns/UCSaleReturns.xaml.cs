/*
 * Records sale returns against a voucher code and lists past returns in a paged grid whose page
 * label, Prev/Next buttons, page count and search box belong to the parent UCReturn. On load it
 * fills the reason combo and shows page 1. In partial mode, typing an 8-character voucher code
 * fills the product combo, and picking a product fills the available quantity and unit. Saving
 * runs every change in one MySQL transaction. The full-voucher path restocks and logs every sold
 * and FOC row, zeroes them and cancels the sale. The partial path restocks one product, deducts
 * from sold rows and then from FOC rows, and recomputes the sale total and status. On pending
 * sales, both paths lower the customer's credit. After a commit the form is cleared and the grid
 * reloads from page 1.
 */
using Notification.Wpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using MySql.Data.MySqlClient;


namespace ZaltaLio.UC.Returns
{
    /// <summary>
    /// Interaction logic for UCSaleReturns.xaml
    /// </summary>
    public partial class UCSaleReturns : UserControl
    {
        /// <summary>
        /// Parent control that this control writes paging state into (totalPages, PageLabel,
        /// PrevButton, NextButton) and reads the search text from after a save.
        /// </summary>
        private UCReturn _ucReturn;
        /// <summary>
        /// The parent must be supplied, because UpdatePaginationInfo and the save handler
        /// dereference it.
        /// </summary>
        public UCSaleReturns(UCReturn ucReturn)
        {
            InitializeComponent();
            _ucReturn = ucReturn;
        }

        /// <summary>
        /// One notification manager shared by every handler for success and error toasts.
        /// </summary>
        NotificationManager notiman = new NotificationManager();

        #region Loaded 
        /// <summary>
        /// Defaults the return date to today, fills the reason combo, then loads page 1 with the
        /// configured row count. The load task is not awaited, so this handler returns while the
        /// query is still running.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DPSaleReturn.SelectedDate = DateTime.Now;
            ComboLoad();
            DGSaleReturnLoad(1, Properties.Settings.Default.RowCount, string.Empty);

        }
        /// <summary>
        /// Pages the return list. The name filter is escaped and wrapped in LIKE '%...%', so it
        /// matches any product name containing the text. After binding, it calls
        /// UpdatePaginationInfo with the same name, so the page count uses the same filter.
        /// </summary>
        public async Task DGSaleReturnLoad(int currentPage, int pageSize, string name)
        {
            // Clear the grid while loading
            DGSaleReturn.ItemsSource = null;

            // Pages start at 1. For example, page 3 with size 20 gives offset 40, which shows rows
            // 41 to 60.
            int offset = (currentPage - 1) * pageSize;

            // Empty or whitespace text adds no WHERE clause, so every return is listed.
            string nameFilter = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                nameFilter = $"WHERE products.name LIKE '%{MySqlHelper.EscapeString(name)}%'";
            }

            // return_id is in the GROUP BY, so each salereturns row stays its own group and
            // MAX(return_date) is just that row's date, shown as day/month/year. Ordering by
            // return_id descending puts the most recently inserted returns first.
            string qry = $@"
        SELECT 
            sales.sale_code, 
            products.name, 
            salereturns.quantity, 
            units.unit_name AS unit,
            salereturns.reason_of_return, 
            DATE_FORMAT(MAX(salereturns.return_date), '%d/%m/%Y') AS return_date
        FROM salereturns
        INNER JOIN sales ON salereturns.sale_id = sales.sale_id 
        INNER JOIN products ON salereturns.product_id = products.product_id
        INNER JOIN units ON salereturns.unit_id = units.unit_id
        {nameFilter}
        GROUP BY 
            sales.sale_code, 
            products.name, 
            salereturns.quantity, 
            units.unit_name,
            salereturns.reason_of_return, 
            salereturns.return_date,
            salereturns.return_id
        ORDER BY salereturns.return_id DESC
        LIMIT {pageSize} OFFSET {offset};
    ";

            // Run the query in the background
            DataTable dt = await SQLHelper.DGFillAsync(qry);

            // Bind the result
            DGSaleReturn.ItemsSource = dt.DefaultView;

            // Update pagination UI
            UpdatePaginationInfo(currentPage, pageSize, name);
        }

        /// <summary>
        /// Counts the matching returns, derives the total page count and updates the parent's label
        /// and buttons. It runs synchronously on the UI thread.
        /// </summary>
        private void UpdatePaginationInfo(int currentPage, int pageSize, string name)
        {
            string nameFilter = "";
            if (!string.IsNullOrWhiteSpace(name))
            {
                nameFilter = $"WHERE products.name LIKE '%{MySqlHelper.EscapeString(name)}%'";
            }

            string qry = $@"
        SELECT COUNT(*)
        FROM salereturns
        INNER JOIN products ON salereturns.product_id = products.product_id
        {nameFilter};
    ";


            // With no matching rows, totalCount is 0, which gives 0 pages, the label "Page 1 of 0"
            // and both buttons disabled.
            int totalCount = Convert.ToInt32(SQLHelper.getData(qry));
            // The cast to double avoids integer division. For 45 rows at 20 per page, 45/20 in
            // integers is 2, while Ceiling(2.25) is 3, so the last partial page is counted.
            _ucReturn.totalPages = (int)Math.Ceiling((double)totalCount / pageSize);

            _ucReturn.PageLabel.Content = $"Page {currentPage} of {_ucReturn.totalPages}";
            _ucReturn.PrevButton.IsEnabled = currentPage > 1;
            // With 3 pages, page 3 disables Next and page 1 disables Prev.
            _ucReturn.NextButton.IsEnabled = currentPage < _ucReturn.totalPages;
        }
        #endregion
        /// <summary>
        /// Two fixed reasons. Display is shown, and Value is what the save handler stores in
        /// reason_of_return through SelectedValue. The first item's Display text is what
        /// ChkbFullVoucher_Checked writes into the combo.
        /// </summary>
        private void ComboLoad()
        {
            List<ComboBoxItemModel> reason = new List<ComboBoxItemModel>
            {
                new ComboBoxItemModel { Display = "အရောင်းပယ်ဖျက်", Value = "Cancelled" },
                new ComboBoxItemModel { Display = "အခြား", Value = "Other" }
            };
            ComboSaleReason.ItemsSource = reason;
        }
        /// <summary>
        /// The lookup runs only in partial mode and only when the code is exactly 8 characters, so
        /// other lengths leave the product list unchanged. The products are the distinct product_id
        /// values from saleitems of any sale with that code, bound with name as display and
        /// product_id as value.
        /// </summary>
        private void TxtVrCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ChkbFullVoucher.IsChecked == false && TxtVrCode.Text.Length == 8)
            {
                string qry = $"SELECT DISTINCT saleitems.product_id, products.name FROM saleitems INNER JOIN products ON saleitems.product_id = products.product_id WHERE sale_id IN (SELECT sale_id FROM sales WHERE sale_code = '{MySqlHelper.EscapeString(TxtVrCode.Text)}')";
                SQLHelper.ComboFills(qry, ComboSaleProduct, "name", "product_id");
            }
        }
        /// <summary>
        /// Full-voucher mode returns every row, so the product and quantity inputs are disabled.
        /// The reason text is set to the Display text of the item whose Value is "Cancelled".
        /// </summary>
        private void ChkbFullVoucher_Checked(object sender, RoutedEventArgs e)
        {
            ComboSaleProduct.IsEnabled = false;
            TxtSaleReturnQty.IsEnabled = false;
            ComboSaleReason.Text = "အရောင်းပယ်ဖျက်";
        }

        /// <summary>
        /// Partial mode needs a product and quantity again. The reason text is cleared, so the user
        /// must pick one.
        /// </summary>
        private void ChkbFullVoucher_Unchecked(object sender, RoutedEventArgs e)
        {
            ComboSaleProduct.IsEnabled = true;
            TxtSaleReturnQty.IsEnabled = true;
            ComboSaleReason.Text = string.Empty;
        }
        /// <summary>
        /// Opens its own connection and transaction and passes the transaction to every query, so
        /// the restocks, row updates, logs and credit changes commit together or not at all. An
        /// exception rolls back and shows a message box. Validation failures roll back and return
        /// early without a commit.
        /// </summary>
        private void BtnSaveSaleReturn_Click(object sender, RoutedEventArgs e)
        {
            using (MySqlConnection connection = new MySqlConnection(SQLHelper.conString))
            {
                connection.Open();

                using (MySqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Common fetch: sale_id + status + totals + customer
                        DataTable meta = SQLHelper.ExecuteDataTable(@"
                    SELECT s.sale_id, s.status, s.total_amount, s.customer_id
                    FROM sales s
                    WHERE s.sale_code = @code
                    LIMIT 1;",
                            new[] { "@code" }, new object[] { TxtVrCode.Text }, transaction);

                        // An unknown voucher code throws, so the catch rolls back and shows the
                        // message.
                        if (meta.Rows.Count == 0) throw new Exception("Sale not found.");
                        int saleId = Convert.ToInt32(meta.Rows[0]["sale_id"]);
                        string status = Convert.ToString(meta.Rows[0]["status"]);
                        decimal saleTotal = Convert.ToDecimal(meta.Rows[0]["total_amount"]);
                        // A null customer becomes 0, and every credit step below requires
                        // customerId > 0, so such sales never touch customer credit.
                        int customerId = meta.Rows[0]["customer_id"] == DBNull.Value ? 0 : Convert.ToInt32(meta.Rows[0]["customer_id"]);

                        // Only sales whose status is "Pending" (compared case-insensitively) get
                        // credit adjustments.
                        bool pendingMode = string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase);

                        // FULL VOUCHER
                        if (ChkbFullVoucher.IsChecked == true)
                        {
                            // ------ sold items ------
                            DataTable soldRows = SQLHelper.ExecuteDataTable(
                                "SELECT product_id, quantity, unit_id FROM saleitems WHERE sale_id = @sid;",
                                new[] { "@sid" }, new object[] { saleId }, transaction);

                            // Each sold row with a positive quantity is restocked in its own unit
                            // and logged as one salereturns row with that quantity and the chosen
                            // reason and date.
                            foreach (DataRow r in soldRows.Rows)
                            {
                                int productId = Convert.ToInt32(r["product_id"]);
                                int unitId = Convert.ToInt32(r["unit_id"]);
                                decimal qty = Convert.ToDecimal(r["quantity"]);
                                // Rows already brought to 0 by earlier partial returns are
                                // skipped, so nothing is restocked or logged for them.
                                if (qty <= 0) continue;

                                // restock
                                SQLHelper.InsertAndUpdateQuery(@"UPDATE inventory SET quantity = quantity + @q WHERE product_id = @pid AND unit_id = @uid;",
                                    new[] { "@q", "@pid", "@uid" }, new object[] { qty, productId, unitId }, transaction);

                                // salereturns detail
                                SQLHelper.InsertAndUpdateQuery(@"
                            INSERT INTO salereturns (sale_id, product_id, quantity, unit_id, reason_of_return, return_date) 
                            VALUES (@sid, @pid, @q, @uid, @reason, @rdate);",
                                    new[] { "@sid", "@pid", "@q", "@uid", "@reason", "@rdate" },
                                    new object[] { saleId, productId, qty, unitId, ComboSaleReason.SelectedValue?.ToString() ?? "", (DPSaleReturn.SelectedDate ?? DPSaleReturn.DisplayDate).ToString("yyyy-MM-dd") },
                                    transaction);
                            }

                            // ------ FOC items ------
                            DataTable focRows = SQLHelper.ExecuteDataTable(
                                "SELECT product_id, quantity, unit_id FROM focsales WHERE sale_id = @sid;",
                                new[] { "@sid" }, new object[] { saleId }, transaction);

                            // FOC rows are restocked and logged like sold rows, but they have no
                            // price, so they add no money value.
                            foreach (DataRow r in focRows.Rows)
                            {
                                int productId = Convert.ToInt32(r["product_id"]);
                                int unitId = Convert.ToInt32(r["unit_id"]);
                                decimal qty = Convert.ToDecimal(r["quantity"]);
                                if (qty <= 0) continue;

                                // restock
                                SQLHelper.InsertAndUpdateQuery(@"UPDATE inventory SET quantity = quantity + @q WHERE product_id = @pid AND unit_id = @uid;",
                                    new[] { "@q", "@pid", "@uid" }, new object[] { qty, productId, unitId }, transaction);

                                // salereturns detail
                                SQLHelper.InsertAndUpdateQuery(@"
                            INSERT INTO salereturns (sale_id, product_id, quantity, unit_id, reason_of_return, return_date) 
                            VALUES (@sid, @pid, @q, @uid, @reason, @rdate);",
                                    new[] { "@sid", "@pid", "@q", "@uid", "@reason", "@rdate" },
                                    new object[] { saleId, productId, qty, unitId, ComboSaleReason.SelectedValue?.ToString() ?? "", (DPSaleReturn.SelectedDate ?? DPSaleReturn.DisplayDate).ToString("yyyy-MM-dd") },
                                    transaction);
                            }

                            // zero out quantities, cancel, and adjust credit for pending
                            SQLHelper.InsertAndUpdateQuery(
                                "UPDATE sales SET status = 'Cancelled', total_amount = 0 WHERE sale_id = @sid;",
                                new[] { "@sid" }, new object[] { saleId }, transaction);

                            // The zeroing comes after the loops because the loops read the
                            // quantities to restock. Zeroing first would restock nothing. "price =
                            // price" leaves the price unchanged.
                            SQLHelper.InsertAndUpdateQuery(
                                "UPDATE saleitems SET quantity = 0, price = price WHERE sale_id = @sid;",
                                new[] { "@sid" }, new object[] { saleId }, transaction);

                            // FOC rows are zeroed for the same reason and in the same order.
                            SQLHelper.InsertAndUpdateQuery(
                                "UPDATE focsales SET quantity = 0 WHERE sale_id = @sid;",
                                new[] { "@sid" }, new object[] { saleId }, transaction);

                            // ---- Pending handling for customerpayments + credit ----
                            if (pendingMode && customerId > 0)
                            {
                                // existing payments
                                string payQ = $"SELECT COALESCE(SUM(payment_amount),0) FROM customerpayments WHERE sale_id = {saleId};";
                                // Sums every payment recorded for this sale. saleId is an integer
                                // read from the database.
                                object payObj = SQLHelper.getData(payQ, transaction);
                                decimal paidSoFar = payObj == null || payObj == DBNull.Value ? 0m : Convert.ToDecimal(payObj);

                                // remaining owed on this pending sale
                                decimal remainingOwed = Math.Max(saleTotal - paidSoFar, 0m);

                                // saleTotal was read before total_amount was set to 0 above, so
                                // this uses the original total. For example, total 100 and paid 30
                                // leave 70 owed. Credit of 50 is then used in full, down to 0,
                                // while credit of 90 loses 70 and keeps 20. If paid is at least
                                // the total, nothing changes.
                                if (remainingOwed > 0)
                                {
                                    // available credit
                                    DataTable creditTbl = SQLHelper.ExecuteDataTable(
                                        "SELECT customer_credit FROM customers WHERE customer_id = @cid FOR UPDATE;",
                                        new[] { "@cid" }, new object[] { customerId }, transaction);
                                    // FOR UPDATE locks the customer row until the transaction
                                    // ends, so the credit read here and the decrement below work
                                    // on the same value.
                                    if (creditTbl.Rows.Count == 0) throw new Exception("Customer not found.");
                                    decimal availableCredit = Convert.ToDecimal(creditTbl.Rows[0]["customer_credit"]);

                                    // credit to use = min(creditAvailable, remainingOwed)
                                    decimal creditToUse = Math.Min(availableCredit, remainingOwed);

                                    if (creditToUse > 0)
                                    {

                                        SQLHelper.InsertAndUpdateQuery(
                                            "UPDATE customers SET customer_credit = customer_credit - @amt WHERE customer_id = @cid;",
                                            new[] { "@amt", "@cid" }, new object[] { creditToUse, customerId }, transaction);
                                    }
                                }
                            }

                            notiman.Show("Success", "Sale and FOC return processed.", NotificationType.Success);
                        }
                        else
                        {
                            // PARTIAL RETURN PATH
                            decimal availQty, returnQty;
                            // Both fields must parse as decimals. Otherwise the else branch shows
                            // the same over-quantity message and rolls back. TxtAvailQty is filled
                            // by ComboSaleProduct_SelectionChanged.
                            if (decimal.TryParse(TxtAvailQty.Text, out availQty) && decimal.TryParse(TxtSaleReturnQty.Text, out returnQty))
                            {
                                // This compares against the displayed total of sold and FOC
                                // rows. The loops below enforce the same combined limit.
                                if (availQty < returnQty)
                                {
                                    notiman.Show("Error", "ပမာဏကျော်လွန်နေပါသည်", NotificationType.Error);
                                    transaction.Rollback();
                                    return;
                                }

                                // SelectedValue is read again in each later query rather than
                                // reusing this variable.
                                int productId = Convert.ToInt32(ComboSaleProduct.SelectedValue);
                                // Counts down as sold rows and then FOC rows take in the returned
                                // quantity. What is left decides whether the return fits.
                                decimal remainingToReturn = returnQty;

                                // 1) restock inventory
                                SQLHelper.InsertAndUpdateQuery(@"
                            UPDATE inventory 
                            SET quantity = quantity + @q 
                            WHERE product_id = @pid 
                              AND unit_id = (SELECT unit_id FROM units WHERE unit_name = @uname);",
                                    new[] { "@q", "@pid", "@uname" },
                                    new object[] { remainingToReturn, Convert.ToInt32(ComboSaleProduct.SelectedValue), TxtUnit.Text }, transaction);

                                // 2) pull sold rows by price to compute monetary return value
                                DataTable saleRows = SQLHelper.ExecuteDataTable(@"
                            SELECT sale_item_id, quantity, unit_id, price
                            FROM saleitems 
                            WHERE sale_id = @sid AND product_id = @pid
                            ORDER BY sale_item_id;",
                                    new[] { "@sid", "@pid" }, new object[] { saleId, Convert.ToInt32(ComboSaleProduct.SelectedValue) }, transaction);

                                // Only sold rows add to this, as deducted quantity times row
                                // price. FOC deductions add no money.
                                decimal monetaryReturned = 0m;

                                // Greedy, in sale_item_id order. For example, with rows of 3 at 10
                                // and 5 at 12, returning 6 takes 3 from the first (30) and 3 from
                                // the second (36). That gives 66 returned, leaves 0 to return, and
                                // the second row keeps 2.
                                foreach (DataRow r in saleRows.Rows)
                                {
                                    if (remainingToReturn <= 0) break;

                                    int saleItemId = Convert.ToInt32(r["sale_item_id"]);
                                    int unitId = Convert.ToInt32(r["unit_id"]);
                                    decimal qtySold = Convert.ToDecimal(r["quantity"]);
                                    decimal price = Convert.ToDecimal(r["price"]);

                                    decimal deduct = Math.Min(qtySold, remainingToReturn);
                                    if (deduct > 0)
                                    {
                                        // The WHERE uses the row's own id and unit_id, so it
                                        // updates exactly the row just read.
                                        SQLHelper.InsertAndUpdateQuery(
                                            "UPDATE saleitems SET quantity = quantity - @d WHERE sale_item_id = @siid AND unit_id = @uid;",
                                            new[] { "@d", "@siid", "@uid" },
                                            new object[] { deduct, saleItemId, unitId }, transaction);

                                        monetaryReturned += deduct * price;
                                        remainingToReturn -= deduct;
                                    }
                                }

                                // 3) if still left, try FOC rows
                                if (remainingToReturn > 0)
                                {
                                    // For example, with 4 sold and 2 FOC, returning 5 takes 4 from
                                    // sold rows and then 1 from FOC.
                                    DataTable focRows2 = SQLHelper.ExecuteDataTable(@"
                                SELECT focsale_id, quantity, unit_id 
                                FROM focsales 
                                WHERE sale_id = @sid AND product_id = @pid
                                ORDER BY focsale_id;",
                                        new[] { "@sid", "@pid" }, new object[] { saleId, Convert.ToInt32(ComboSaleProduct.SelectedValue) }, transaction);

                                    foreach (DataRow r in focRows2.Rows)
                                    {
                                        if (remainingToReturn <= 0) break;

                                        int focId = Convert.ToInt32(r["focsale_id"]);
                                        int unitId = Convert.ToInt32(r["unit_id"]);
                                        decimal qtyFoc = Convert.ToDecimal(r["quantity"]);

                                        decimal deduct = Math.Min(qtyFoc, remainingToReturn);
                                        if (deduct > 0)
                                        {
                                            SQLHelper.InsertAndUpdateQuery(
                                                "UPDATE focsales SET quantity = quantity - @d WHERE focsale_id = @fid AND unit_id = @uid;",
                                                new[] { "@d", "@fid", "@uid" },
                                                new object[] { deduct, focId, unitId }, transaction);

                                            remainingToReturn -= deduct;
                                        }
                                    }
                                }

                                // A quantity larger than all sold and FOC rows rolls back, which
                                // also undoes the restock and row deductions made above.
                                if (remainingToReturn > 0)
                                {
                                    notiman.Show("Error", "Return quantity exceeds total sold/FOC quantity!", NotificationType.Error);
                                    transaction.Rollback();
                                    return;
                                }

                                // 4) recompute sale total + status (no customerpayments touch)
                                SQLHelper.InsertAndUpdateQuery(@"
                            UPDATE sales s
                            LEFT JOIN (
                                SELECT 
                                    si.sale_id,
                                    COALESCE(SUM(si.price * si.quantity), 0) AS current_total,
                                    COALESCE(MAX(df.discount_value), 0) AS discount
                                FROM saleitems si
                                LEFT JOIN discountfees df ON si.sale_id = df.sale_id
                                GROUP BY si.sale_id
                            ) t ON s.sale_id = t.sale_id
                            SET 
                                s.total_amount = GREATEST(t.current_total - t.discount, 0),
                                s.status = CASE 
                                    WHEN GREATEST(t.current_total - t.discount, 0) = 0 THEN 'Cancelled'
                                    ELSE s.status
                                END
                            WHERE s.sale_id = @sid;",
                                    new[] { "@sid" }, new object[] { saleId }, transaction);

                                // Reads the total just written by the recompute query inside this
                                // transaction and sets Paid when the payments cover it. For
                                // example, if the new total is 80 and 80 has been paid, the status
                                // becomes Paid.
                                UpdateSaleStatusAfterReturn(saleId, transaction);

                                // 5) log product-level return (single canonical row)
                                SQLHelper.InsertAndUpdateQuery(@"
                            INSERT INTO salereturns (sale_id, product_id, quantity, unit_id, reason_of_return, return_date) 
                            VALUES (@sid, @pid, @q, (SELECT unit_id FROM units WHERE unit_name = @uname), @reason, @rdate);",
                                    new[] { "@sid", "@pid", "@q", "@uname", "@reason", "@rdate" },
                                    new object[] { saleId, Convert.ToInt32(ComboSaleProduct.SelectedValue), returnQty, TxtUnit.Text, ComboSaleReason.SelectedValue?.ToString() ?? "", (DPSaleReturn.SelectedDate ?? DPSaleReturn.DisplayDate).ToString("yyyy-MM-dd") },
                                    transaction);

                                // 6) ***Pending: adjust customer credit (NO customerpayments row)***
                                if (pendingMode && customerId > 0 && monetaryReturned > 0)
                                {
                                    // ensure we don't decrement below zero
                                    DataTable creditTbl = SQLHelper.ExecuteDataTable(
                                        "SELECT customer_credit FROM customers WHERE customer_id = @cid FOR UPDATE;",
                                        new[] { "@cid" }, new object[] { customerId }, transaction);
                                    // Same lock as the full path. A missing customer throws and
                                    // rolls everything back.
                                    if (creditTbl.Rows.Count == 0) throw new Exception("Customer not found.");
                                    decimal availableCredit = Convert.ToDecimal(creditTbl.Rows[0]["customer_credit"]);

                                    // Credit drops by the money value of the returned sold units,
                                    // capped at the current credit. For example, 66 returned with
                                    // credit 40 subtracts 40 and leaves 0.
                                    decimal creditToUse = Math.Min(availableCredit, monetaryReturned);
                                    if (creditToUse > 0)
                                    {
                                        SQLHelper.InsertAndUpdateQuery(
                                            "UPDATE customers SET customer_credit = customer_credit - @amt WHERE customer_id = @cid;",
                                            new[] { "@amt", "@cid" }, new object[] { creditToUse, customerId }, transaction);
                                    }
                                }

                                notiman.Show("Success", "Partial product return processed.", NotificationType.Success);
                            }
                            else
                            {
                                // Reached when either quantity text fails to parse.
                                notiman.Show("Error", "ပမာဏကျော်လွန်နေပါသည်", NotificationType.Error);
                                transaction.Rollback();
                                return;
                            }
                        }

                        // Reached only when no branch returned early. Everything before this is
                        // uncommitted.
                        transaction.Commit();

                        // clear/reset UI
                        TxtVrCode.Text = string.Empty;
                        TxtSaleReturnQty.Text = string.Empty;
                        ComboSaleProduct.Text = string.Empty;
                        ComboSaleReason.Text = string.Empty;
                        TxtUnit.Text = string.Empty;
                        TxtAvailQty.Text = string.Empty;
                        // The date is cleared. A later save falls back to DisplayDate when no date
                        // is picked.
                        DPSaleReturn.SelectedDate = null;
                        // Reloads page 1 with the parent's current search text. The task is not
                        // awaited.
                        DGSaleReturnLoad(1, Properties.Settings.Default.RowCount, _ucReturn.TxtSearch.Text);
                    }
                    catch (Exception ex)
                    {
                        // Any exception inside the try, including the lookups' "not found" throws,
                        // lands here and undoes the whole transaction.
                        transaction.Rollback();
                        MessageBox.Show("Error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the sale's total with the sum of its payments and sets Paid when the payments
        /// reach or exceed it. It never sets any other status. Both reads use the caller's
        /// transaction, so they see its uncommitted changes.
        /// </summary>
        private static void UpdateSaleStatusAfterReturn(int saleId, MySqlTransaction tran)
        {

            string getTotalQuery = "SELECT total_amount FROM sales WHERE sale_id = @saleid";
            decimal totalAmount = SQLHelper.ExecuteScalarDecimal(getTotalQuery,
                            new[] { "@saleid" }, new object[] { saleId }, tran);


            string getPaidAmountQuery = "SELECT IFNULL(SUM(payment_amount), 0) FROM customerpayments WHERE sale_id = @saleid";
            decimal paidAmount = SQLHelper.ExecuteScalarDecimal(getPaidAmountQuery,
                            new[] { "@saleid" }, new object[] { saleId }, tran);


            // For example, a total of 80 with 50 paid leaves the status as it was, while 80 paid
            // sets Paid.
            if (paidAmount >= totalAmount)
            {
                string updateStatusQuery = "UPDATE sales SET status = 'Paid' WHERE sale_id = @saleid";
                SQLHelper.InsertAndUpdateQuery(updateStatusQuery,
                                new[] { "@saleid" }, new object[] { saleId }, tran);

            }
        }

        /// <summary>
        /// Allows digits and at most one dot. char.IsDigit accepts any Unicode decimal digit, and
        /// TxtSaleReturnQty_TextChanged then passes the text through
        /// UIHelper.ConvertUnicodeToEnglish.
        /// </summary>
        private void TxtSaleReturnQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;

            if (!char.IsDigit(e.Text, 0) && e.Text != ".")
            {
                e.Handled = true;
            }
            else if (e.Text == "." && textBox.Text.Contains("."))
            {
                e.Handled = true;
            }


        }
        /// <summary>
        /// The handler unhooks itself before assigning Text, so the assignment does not re-enter
        /// it. It then restores the saved caret position and re-hooks.
        /// </summary>
        private void TxtSaleReturnQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtSaleReturnQty.TextChanged -= TxtSaleReturnQty_TextChanged;
            int cursorPosition = TxtSaleReturnQty.SelectionStart;
            TxtSaleReturnQty.Text = UIHelper.ConvertUnicodeToEnglish(TxtSaleReturnQty.Text);
            TxtSaleReturnQty.SelectionStart = cursorPosition;
            TxtSaleReturnQty.TextChanged += TxtSaleReturnQty_TextChanged;
        }
        /// <summary>
        /// Needs both a voucher code and a selected product, and fills the available quantity and
        /// unit used by the partial save path.
        /// </summary>
        private void ComboSaleProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TxtVrCode.Text != string.Empty && ComboSaleProduct.SelectedValue != null)
            {
                // Available quantity sums saleitems and focsales, since a partial return takes
                // from FOC rows once the sold rows are used up. It reflects quantities after any
                // earlier returns, because returns reduce those rows.
                string qry = $@"SELECT SUM(saleitems.quantity)
                    + (SELECT COALESCE(SUM(focsales.quantity), 0) FROM focsales INNER JOIN sales ON focsales.sale_id = sales.sale_id
                       WHERE sales.sale_code = '{MySqlHelper.EscapeString(TxtVrCode.Text)}' AND focsales.product_id = {ComboSaleProduct.SelectedValue})
                    FROM saleitems 
                    INNER JOIN sales ON saleitems.sale_id = sales.sale_id 
                    WHERE sales.sale_code = '{MySqlHelper.EscapeString(TxtVrCode.Text)}' 
                    AND saleitems.product_id = {ComboSaleProduct.SelectedValue};";
                // getData returns the value as text. The partial save parses it as the upper limit
                // for the return quantity.
                TxtAvailQty.Text = SQLHelper.getData(qry);

                // The unit is the first one found for this product in this voucher. The partial
                // path restocks and logs by this unit name.
                string qry1 = $"SELECT units.unit_name FROM saleitems INNER JOIN units ON saleitems.unit_id = units.unit_id INNER JOIN sales ON saleitems.sale_id = sales.sale_id WHERE sales.sale_code = '{MySqlHelper.EscapeString(TxtVrCode.Text)}' AND saleitems.product_id = {ComboSaleProduct.SelectedValue} LIMIT 1;";



                string unitName = SQLHelper.getData(qry1);
                // No unit found clears the box. The partial path restocks and logs by this unit
                // name.
                if (!string.IsNullOrEmpty(unitName))
                {
                    TxtUnit.Text = unitName;
                }
                else
                {
                    TxtUnit.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Any key in the voucher box clears the product selection, so a product from the previous
        /// code is not kept while a new code is typed.
        /// </summary>
        private void TxtVrCode_KeyDown(object sender, KeyEventArgs e)
        {
            ComboSaleProduct.Text = string.Empty;
            ComboSaleProduct.SelectedValue = 0;
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private void ComboUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }
    }
}
