/*
 * Changes one customer's credit balance, either paying from it or adding to it. On load the window
 * shows the name and the stored customer_credit. In pay mode the amount box converts Myanmar
 * digits as they are typed and is capped at the shown balance. Saving opens one MySQL transaction.
 * A payment locks the customer row, takes the smaller of the amount and the credit, settles
 * pending sales oldest first, and records only what is left over as a payment with no sale. A
 * deposit adds the amount and records it. After the commit, the calling UCCustomer grid is
 * reloaded at its current search text and page, and the window closes.
 */
using MySql.Data.MySqlClient;
using Notification.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmCustomerCredit.xaml
    /// </summary>
    public partial class FrmCustomerCredit : Window
    {
        readonly NotificationManager notiman = new(null);
        UCCustomer _ucCustomer;
        /// <summary>
        /// Both values come from the caller. The id picks the row in every query; the name is only
        /// displayed.
        /// </summary>
        int _cusID; string _cusName;
        public FrmCustomerCredit(UCCustomer ucCustomer, int cusID, string cusName)
        {
            InitializeComponent();
            _ucCustomer = ucCustomer;
            _cusID = cusID;
            _cusName = cusName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtName.Text = _cusName;
            string query = $"SELECT customer_credit FROM customers WHERE customer_id ={_cusID} ";
            // The stored balance is shown as text. TxtAddAmt_TextChanged later parses this text
            // back as the cap for a payment.
            TxtRemain.Text = SQLHelper.getData(query);

               
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            PayCredit();
        }


        /// <summary>
        /// Does nothing on blank text or an amount ≤ 0. Myanmar digits are read as digits; any other
        /// non-numeric amount is refused with an error before the transaction starts. The balance
        /// change and its payment row are committed or rolled back together.
        /// </summary>
        private void PayCredit()
        {
            if (string.IsNullOrWhiteSpace(TxtAddAmt.Text)) return;
            if (!decimal.TryParse(UIHelper.ConvertUnicodeToEnglish(TxtAddAmt.Text), out decimal amount))
            {
                notiman.Show("Error", "မှားယွင်းနေပါသည်", NotificationType.Error);
                return;
            }
            if (amount <= 0) return;

            string comment = TxtComment.Text?.Trim() ?? string.Empty;
            // Only the calendar date is stored with each payment row; the time of day is dropped.
            DateTime date = DateTime.Now.Date;

            // The transaction is passed to every SQLHelper call below, so all of their statements
            // commit or roll back as one unit.
            using (MySqlConnection conn = new(SQLHelper.conString))
            {
                conn.Open();
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        // Only a checked RBPay means pay. Unchecked or null counts as a deposit.
                        if (RBPay.IsChecked == true) // Customer pays
                        {
                            // 1) Read current credit with lock
                            var dt = SQLHelper.ExecuteDataTable(
                                @"SELECT customer_credit 
                  FROM customers 
                  WHERE customer_id = @cusid 
                  FOR UPDATE",
                                new string[] { "@cusid" },
                                new object[] { _cusID },
                                tran
                            );
                            // Throwing here sends control to the catch block, which rolls back.
                            if (dt.Rows.Count == 0) throw new Exception("Customer not found.");

                            decimal avail = Convert.ToDecimal(dt.Rows[0]["customer_credit"]);
                            // For example, an amount of 500 against a credit of 300 deducts 300,
                            // and 200 against 300 deducts 200. With a credit of 0 nothing is
                            // written, yet the empty transaction commits and Success is shown.
                            decimal deduct = Math.Min(amount, avail);

                            // 2) Deduct from credit, if there's any
                            if (deduct > 0)
                            {
                                SQLHelper.InsertAndUpdateQuery(
                                    @"UPDATE customers 
                  SET customer_credit = customer_credit - @amt 
                  WHERE customer_id = @cusid",
                                    new string[] { "@amt", "@cusid" },
                                    new object[] { deduct, _cusID },
                                    tran
                                );

                                // 3) Settle the pending sales, oldest first, and record only what
                                // they leave over as a payment linked to no sale
                                decimal leftover = ApplyPaymentToPendingSales(_cusID, deduct, comment, date, tran);
                                // For example, a deduction of 300 against pending balances of 100
                                // and 150 writes sale-linked rows of 100 and 150, then an unlinked
                                // row of 50.
                                if (leftover > 0)
                                SQLHelper.InsertAndUpdateQuery(
                                    @"INSERT INTO customerpayments 
                  (customer_id, payment_amount, payment_date, payment_comment) 
                  VALUES (@cusid, @amount, @date, @comment)",
                                    new string[] { "@cusid", "@amount", "@date", "@comment" },
                                    new object[] { _cusID, leftover, date, (string.IsNullOrEmpty(comment) ? "(Pay - Credit Deducted)" : comment + " (Pay - Credit Deducted)") },
                                    tran
                                );
                            }

                        }
                        else
                        {
                            // Customer is depositing credit → purely add to credit
                            SQLHelper.InsertAndUpdateQuery(
                                @"UPDATE customers 
                  SET customer_credit = customer_credit + @amt 
                  WHERE customer_id = @cusid",
                                new string[] { "@amt", "@cusid" },
                                new object[] { amount, _cusID },
                                tran
                            );

                            // A deposit touches no sales. The whole amount goes to the balance and
                            // to a single unlinked payment row.
                            SQLHelper.InsertAndUpdateQuery(
                                @"INSERT INTO customerpayments 
                  (customer_id, payment_amount, payment_date, payment_comment) 
                  VALUES (@cusid, @amount, @date, @comment)",
                                new string[] { "@cusid", "@amount", "@date", "@comment" },
                                new object[] { _cusID, amount, date, (string.IsNullOrEmpty(comment) ? "(Add)" : comment + " (Add)") },
                                tran
                            );
                        }

                        // The commit comes before the refresh, so the customer grid reads the new
                        // balance. The refresh asks for 20 rows per page.
                        tran.Commit();
                        notiman.Show("Success", "Success", NotificationType.Success);
                        _ucCustomer.DGLoad(_ucCustomer.TxtSearch.Text, _ucCustomer.currentPage, 20);
                        Close();
                    }
                    catch (Exception ex)
                    {
                        // The rollback also undoes every row written by
                        // ApplyPaymentToPendingSales. The window stays open with the amount still
                        // entered.
                        tran.Rollback();
                        MessageBox.Show("Error: " + ex.Message);
                    }
                }
            }
        }



        /// <summary>
        /// Tries to apply the given payment amount to any pending sales,
        /// partially or fully paying them in ascending order of sale_date.
        /// Returns the leftover amount after applying to sales.
        /// </summary>
        private decimal ApplyPaymentToPendingSales(int customerId, decimal paymentAmount, string comment, DateTime date, MySqlTransaction tran)
        {
            // 1) Get all 'Pending' sales, ordered by date ascending
            string sqlSales = @"
        SELECT s.sale_id, s.total_amount,
               IFNULL(SUM(p.payment_amount), 0) AS paid_amount
        FROM sales s
        LEFT JOIN customerpayments p ON s.sale_id = p.sale_id
        WHERE s.customer_id = @cusid AND s.status = 'Pending'
        GROUP BY s.sale_id, s.total_amount
        ORDER BY s.sale_date ASC";

            // Runs inside the caller's transaction, so it sees the balance update already made.
            // paid_amount totals every earlier payment linked to the sale, and is 0 when there are
            // none.
            var dtSales = SQLHelper.ExecuteDataTable(sqlSales, new[] { "@cusid" }, new object[] { customerId }, tran);

            foreach (System.Data.DataRow row in dtSales.Rows)
            {
                int saleId = Convert.ToInt32(row["sale_id"]);
                decimal total = Convert.ToDecimal(row["total_amount"]);
                decimal paid = Convert.ToDecimal(row["paid_amount"]);
                decimal balance = total - paid;   // how much is left for this sale

                // The check comes before each sale, so the loop stops at the first sale reached
                // after the amount is used up.
                if (paymentAmount <= 0)
                    break; // We used up all available payment

                // 2) Determine how much to apply to this sale
                decimal apply = Math.Min(balance, paymentAmount);

                // 3) Create a payment record for the partial or full amount
                string psql = @"INSERT INTO customerpayments (customer_id, sale_id, payment_amount, payment_date, payment_comment) 
                             VALUES (@cusid, @saleid, @amount, @date, @comment)";
                // An empty comment gives a text that starts with a space, such as " (Auto to Sale
                // 12)".
                SQLHelper.InsertAndUpdateQuery(psql,
                    new[] { "@cusid", "@saleid", "@amount", "@date", "@comment" },
                    new object[] { customerId, saleId, apply, date, comment + $" (Auto to Sale {saleId})" },
                    tran
                );

                // 4) Reduce our leftover paymentAmount
                paymentAmount -= apply;

                // 5) If the sale is now fully paid, update its status
                if (paid + apply >= total)
                {
                    // Reached only when earlier payments plus this one cover the total. For
                    // example, total 400, already paid 150 and applied 100 gives 250, and the sale
                    // stays Pending.
                    string updateSale = "UPDATE sales SET status = 'Paid' WHERE sale_id = @saleid";
                    SQLHelper.InsertAndUpdateQuery(updateSale,
                        new string[] { "@saleid" },
                        new object[] { saleId },
                        tran
                    );
                }
            }

            // Is 0 when the pending balances absorbed the whole amount.
            return paymentAmount; // leftover not applied to any sale
        }




        private void TxtRemain_PreviewTextInput (object sender, TextCompositionEventArgs e)
        {

        }

        private void TxtAddAmt_PreviewTextInput (object sender, TextCompositionEventArgs e)
        {
            // char.IsDigit accepts decimal digits of any script, so Myanmar digits pass while a
            // decimal point or a minus sign is blocked.
            if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
            {
                e.Handled = true; // Ignore non-digit characters
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Does nothing in deposit mode. There the conversion happens only in PayCredit.
        /// </summary>
        private void TxtAddAmt_TextChanged (object sender, TextChangedEventArgs e)
        {
            if (RBPay.IsChecked == true)
            {
                // Setting Text raises TextChanged again, so the handler is detached around the
                // conversion.
                TxtAddAmt.TextChanged -= TxtAddAmt_TextChanged; // Prevent infinite loop
                int caretPosition = TxtAddAmt.SelectionStart;
                TxtAddAmt.Text = UIHelper.ConvertUnicodeToEnglish (TxtAddAmt.Text);
                TxtAddAmt.SelectionStart = caretPosition;
                TxtAddAmt.TextChanged += TxtAddAmt_TextChanged; // Re-attach the event handler

                // decimal.Parse needs TxtRemain to hold a number, or it throws.
                decimal Remain = decimal.Parse(TxtRemain.Text);
                // An emptied box fails TryParse and shows the error notification.
                if (decimal.TryParse(TxtAddAmt.Text, out decimal val))
                {
                    if (val > Remain)
                    {
                        notiman.Show("Warning!", "ပေးချေရမည့်ငွေထက်ကျော်လွန်နေပါသည်။", NotificationType.Warning);
                        // Setting Text here runs this handler again, which then finds the value
                        // equal to the cap and stops. For example, with a balance of 300, typing
                        // 3500 becomes "300.00".
                        TxtAddAmt.Text = Remain.ToString("F2"); // Reset to the maximum allowed value
                        TxtAddAmt.CaretIndex = TxtAddAmt.Text.Length; // Move the caret to the end
                    }
                }
                else
                {
                    notiman.Show("Error", "မှားယွင်းနေပါသည်", NotificationType.Error);
                }
            }
        }

        /// <summary>
        /// DragMove is only valid while the left button is down, so the window is moved only on a
        /// left-button press on the card.
        /// </summary>
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }
    }
}
