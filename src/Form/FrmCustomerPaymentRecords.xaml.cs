/*
 * Shows one customer's payment history in a draggable window with a data grid. Window_Loaded sets
 * the header and runs the first load, and each change to either date picker and the show-all
 * button reloads the grid. Every load rebuilds a SQL query from the stored customer ID and the
 * current picker values. It fetches the rows through SQLHelper.DGFillAsync and binds them to
 * DGDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmCustomerPaymentRecords.xaml
    /// </summary>
    public partial class FrmCustomerPaymentRecords : Window
    {
        UCCustomer _ucCustomer;
        int _cusID;
        string _cusName;
        /// <summary>
        /// Holds the most recently fetched table, and the grid is bound to its DefaultView, so
        /// every reload replaces both.
        /// </summary>
        DataTable _customerPaymentsDT;

        public FrmCustomerPaymentRecords(UCCustomer ucCustomer, int cusID, string cusName)
        {
            InitializeComponent();
            _ucCustomer = ucCustomer;
            _cusID = cusID;
            _cusName = cusName;
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The header is the customer name passed to the constructor followed by a fixed
            // suffix.
            TxtHeader.Content = _cusName + " ၏ ငွေပေးချေမှုမှတ်တမ်းများ ";
            DGLoadCustomerPayments();
        }

        private async Task DGLoadCustomerPayments()
        {
            // The LEFT JOIN keeps payments that have no matching sale, and those rows show
            // 'Partial Payment' as their sale code.
            string query = @"
            SELECT 
                IFNULL(sales.sale_code, 'Partial Payment') AS sale_code,
                customerpayments.payment_amount,
                DATE_FORMAT(customerpayments.payment_date, '%d/%m/%Y') AS payment_date,
                customerpayments.payment_comment
            FROM customerpayments
            INNER JOIN customers ON customerpayments.customer_id = customers.customer_id
            LEFT JOIN sales ON customerpayments.sale_id = sales.sale_id";

            // An unset picker gives an empty string, which the filter below drops, so either date
            // bound can be left out on its own.
            string dateFromCondition = DPFrom.SelectedDate.HasValue ? $"customerpayments.payment_date >= '{DPFrom.SelectedDate.Value:yyyy-MM-dd}'" : "";

            string dateToCondition = DPTo.SelectedDate.HasValue ? $"customerpayments.payment_date <= '{DPTo.SelectedDate.Value:yyyy-MM-dd}'" : "";

            string customerCondition = $"customerpayments.customer_id = {_cusID}";

            var conditions = new List<string> { customerCondition, dateFromCondition, dateToCondition };
            // The customer condition is never empty, so the WHERE clause is always added; with ID
            // 7 and only To set it reads "customer_id = 7 AND payment_date <= '<To>'".
            conditions = conditions.Where(condition => !string.IsNullOrEmpty(condition)).ToList();
            if (conditions.Any())
                query += " WHERE " + string.Join(" AND ", conditions);

            query += " ORDER BY customerpayments.payment_date DESC";

            _customerPaymentsDT = await SQLHelper.DGFillAsync(query);
            DGDetail.ItemsSource = _customerPaymentsDT.DefaultView;
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnShowAll_Click(object sender, RoutedEventArgs e)
        {
            // Clearing a picker that held a date also raises its SelectedDateChanged handler,
            // which triggers a reload of its own.
            DPFrom.SelectedDate = null;
            DPTo.SelectedDate = null;

            DGLoadCustomerPayments();
        }

        private void DPTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoadCustomerPayments();
        }

        private void DPFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DGLoadCustomerPayments();
        }
    }
}
