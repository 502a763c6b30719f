/*
 * Lists expenses a page at a time in a data grid, optionally limited to the single day chosen in
 * the date picker. Loading, changing the date, paging, deleting and Show All all call DGLoad,
 * which turns currentPage and pageSize into a LIMIT/OFFSET query, binds the result and then calls
 * UpdatePaginationInfo. UpdatePaginationInfo counts the matching rows, sets totalPages and turns
 * the previous and next buttons on or off. The add, edit and delete handlers set EditID first, and
 * the add and edit handlers then open FrmAddExpense with this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;
using ZaltaLio.Form;
using ZaltaLio.Properties;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCExpense.xaml
    /// </summary>
    public partial class UCExpense : UserControl
    {
        /// <summary>
        /// Set to 0 before the form opens for a new expense, and to a value from the clicked row
        /// before editing or deleting. It is public, so code that holds this control can read it.
        /// </summary>
        public int EditID = 0;
        /// <summary>
        /// Page numbers start at 1. A new date filter resets the page to 1, and the paging buttons
        /// move it one page at a time.
        /// </summary>
        public int currentPage = 1;
        /// <summary>
        /// Read from the settings once, when the control is created, so a later change to the
        /// setting applies only to new instances.
        /// </summary>
        private int pageSize = Settings.Default.RowCount;
        /// <summary>
        /// Only UpdatePaginationInfo sets this. It stays 0 until the first count finishes, and
        /// NextButton_Click relies on the last value counted.
        /// </summary>
        private int totalPages;
        public UCExpense()
        {
            InitializeComponent();
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            EditID = 0;
            FrmAddExpense frmAddExpense = new FrmAddExpense(this);
            frmAddExpense.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DPExpense.SelectedDate = null;
            currentPage = 1;
            // Starts at page 1 so the page number can't be left past the end of the results from
            // an earlier load.
            DGLoad(currentPage, pageSize);
        }

        private void DPExpense_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            currentPage = 1;
            // A new date can match fewer rows, so paging starts again at page 1.
            DGLoad(currentPage, pageSize);
        }

        #region Load Data and Pagination
        internal async Task DGLoad(int currentPage, int pageSize)
        {
            // Rows to skip: page 3 with a page size of 20 gives (3 - 1) * 20 = 40, so rows 41 to
            // 60 are shown.
            int offset = (currentPage - 1) * pageSize;
            string qry = @"
                            SELECT 
                            expense_id, 
                            DATE_FORMAT(expense_date, '%d/%m/%Y') AS eDate, 
                            expense_name, 
                            FORMAT(expense_amount, 0) AS amount, 
                            remarks 
                        FROM expenses";

            // Add filter condition if SelectedDate has a value
            if (DPExpense.SelectedDate.HasValue)
            {
                // Convert to MySQL date format (yyyy-MM-dd)
                string formattedDate = DPExpense.SelectedDate.Value.ToString("yyyy-MM-dd");
                // DATE() compares only the calendar day, so any time of day stored in expense_date
                // is ignored.
                qry += $" WHERE DATE(expense_date) = '{formattedDate}' ";
            }

            // Sorting happens before LIMIT/OFFSET, so page 1 always holds the newest expenses.
            qry += $" ORDER BY expense_date DESC " +
                   $" LIMIT {pageSize} OFFSET {offset}";

            DataTable dt = await SQLHelper.DGFillAsync(qry);
            DGExpense.ItemsSource = dt.DefaultView;
            // The count runs after the grid is bound, so the label and buttons match the page just
            // shown.
            UpdatePaginationInfo(currentPage, pageSize); // Call once per datagrid load
        }

        private void UpdatePaginationInfo(int currentPage, int pageSize)
        {
            string countQuery;

            if (!DPExpense.SelectedDate.HasValue)
            {
                countQuery = "SELECT COUNT(*) FROM expenses";
            }
            else
            {
                string formattedDate = DPExpense.SelectedDate.Value.ToString("yyyy-MM-dd 00:00:00");
                // expense_date is a DATE, so this counts the same rows as the grid's DATE() filter.
                countQuery = $"SELECT COUNT(*) FROM expenses WHERE expense_date = '{formattedDate}'";
            }

            // Get the total number of records
            try
            {
                // Rounds up, so a partial last page still counts: 45 rows at 20 per page gives
                // 2.25, which becomes 3 pages. With no rows there are 0 pages, so Next is
                // disabled.
                int totalRecords = Convert.ToInt32(SQLHelper.getData(countQuery));
                // Calculate total pages
                totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);
                // Update pagination info
                PageLabel.Content = $"Page {currentPage} of {totalPages}";
                PrevButton.IsEnabled = currentPage > 1;
                NextButton.IsEnabled = currentPage < totalPages;
            }
            catch (Exception ex)
            {
                // Handle error
                MessageBox.Show("Error loading pagination info: " + ex.Message);
            }
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentPage > 1)
            {
                currentPage--;
                // The grid reloads only when the page actually changed, which avoids a query with
                // nothing new to show.
                DGLoad(currentPage, pageSize);
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses totalPages from the last count, so rows added since then aren't reachable until
            // the next reload.
            if (currentPage < totalPages)
            {
                currentPage++;
                DGLoad(currentPage, pageSize);
            }
        }

        #endregion

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's own row; CurrentItem may be another row, or null.
            DataRowView drv = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(drv.Row.ItemArray[1]);
            // BtnAddNew_Click opens the same form class with EditID set to 0.
            FrmAddExpense frmAddExpense = new FrmAddExpense(this);
            frmAddExpense.ShowDialog();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = (DataRowView)((Button)sender).DataContext;
            EditID = Convert.ToInt32(drv.Row.ItemArray[1]);
            MessageBoxResult result = MessageBox.Show("Do you want to delete this supplier?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                string del = $"DELETE From expenses WHERE expense_id={EditID}";
                SQLHelper.ExeQuery(del);
                // Reloads the same page. If the only row on the last page was deleted, currentPage
                // can now be past totalPages: on page 3 the label reads "Page 3 of 2", Next is
                // disabled and Prev is enabled.
                DGLoad(currentPage, pageSize);
            }
        }

        private void BtnShowAll_Click(object sender, RoutedEventArgs e)
        {
            DPExpense.SelectedDate = null;
            // Unlike the date handler, this keeps currentPage as it is instead of going back to
            // page 1.
            DGLoad(currentPage, pageSize);
        }
    }
}
