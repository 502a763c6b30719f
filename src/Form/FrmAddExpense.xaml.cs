/*
 * A dialog that records a new expense or edits the one selected in the parent expense control,
 * with the parent's EditID choosing insert (zero) or update of that id. Window_Loaded sets the
 * date to now and, in edit mode, fills date, name, amount and remark from the selected grid row.
 * Save writes through SQLHelper.InsertAndUpdateQuery without awaiting, then reloads the parent
 * grid at its current page with 20 rows and closes. The amount box accepts only digits and
 * normalises its text as it changes.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddExpense.xaml
    /// </summary>
    public partial class FrmAddExpense : Window
    {
        /// <summary>
        /// Parent control that supplies EditID, the selected grid row and the current page.
        /// </summary>
        UCExpense _ucExpense;
        public FrmAddExpense(UCExpense uCExpense)
        {
            InitializeComponent();
            _ucExpense = uCExpense;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // When name, amount or date is empty nothing is saved, but the grid still reloads and
            // the window closes.
            if (TxtName.Text != string.Empty && TxtCost.Text != string.Empty && DPExpense.SelectedDate != null)
            {
                string qry = string.Empty;

                if (_ucExpense.EditID == 0)
                {
                    qry = "INSERT INTO expenses (expense_date,expense_name, expense_amount,remarks) Values(@date,@name,@amount,@remark)";
                }
                else
                {
                    // The update puts the expense id into the SQL text itself, so both statements
                    // use the same four parameter names below.
                    qry = $"UPDATE expenses set expense_date=@date, expense_name=@name, expense_amount = @amount, remarks = @remark WHERE expense_id ={_ucExpense.EditID}";
                }

                string[] paramName = new string[] { "@date", "@name", "@amount", "@remark" };
                // The amount is passed as its digit-only text; the date value comes from the
                // picker, which Window_Loaded fills and the check above requires.
                object[] data = new object[] { DPExpense.SelectedDate.Value, TxtName.Text, TxtCost.Text, TxtRemark.Text };

                SQLHelper.InsertAndUpdateQuery(qry, paramName, data);
                
            }
            // EditID is left as it is here.
            _ucExpense.DGLoad(_ucExpense.currentPage, 20);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Today's date is the default and is overwritten in edit mode.
            DPExpense.SelectedDate = DateTime.Now;
            DataRowView dR = (DataRowView)_ucExpense.DGExpense.SelectedItem;

            if (dR != null && _ucExpense.EditID != 0)
            {
                // The grid's date column must be text in exactly dd/MM/yyyy form; any other form
                // makes ParseExact throw inside this load handler.
                DPExpense.SelectedDate = DateTime.ParseExact(dR[2].ToString(), "dd/MM/yyyy",System.Globalization.CultureInfo.InvariantCulture);
                TxtName.Text = dR[3].ToString();
                // The stored amount is run through the MoneyToString extension before it is shown.
                TxtCost.Text = dR[4].ToString().MoneyToString();
                TxtRemark.Text = dR[5].ToString();
            }

        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        private void TxtCost_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // This rejects typed characters that are neither control characters nor decimal
            // digits; pasted text is not filtered here.
            if (!char.IsControl(e.Text, 0) && (!char.IsDigit(e.Text, 0))) 
            {
                e.Handled = true;
            }
        }

        private void TxtCost_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The handler is detached so that rewriting Text does not re-trigger it. The caret is
            // restored because assigning Text resets its position.
            TxtCost.TextChanged -= TxtCost_TextChanged;
            int selectionStart = TxtCost.SelectionStart;
            TxtCost.Text = UIHelper.ConvertUnicodeToEnglish(TxtCost.Text);
            TxtCost.SelectionStart = selectionStart;
            TxtCost.TextChanged += TxtCost_TextChanged;
        }
    }
}
