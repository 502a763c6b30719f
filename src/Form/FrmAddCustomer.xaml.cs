/*
 * A dialog that adds a new customer or edits an existing one, steered by the parent control's
 * EditID: zero means insert, and any other value updates that id. On load in edit mode it copies
 * name, phone and address from the parent grid's selected row. Saving rejects a blank name and,
 * for new customers, an existing name, then writes through SQLHelper. After that it resets EditID,
 * clears the fields, reloads the parent grid and closes.
 */
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using Notification.Wpf;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddCustomer.xaml
    /// </summary>
    public partial class FrmAddCustomer : System.Windows.Window
    {
        UCCustomer _ucCustomer;

        NotificationManager notiman = new NotificationManager();
        public FrmAddCustomer(UCCustomer ucCustomer)
        {
            InitializeComponent();
            _ucCustomer = ucCustomer;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Columns 2, 3 and 4 of the selected row are read as name, phone and address. The
            // fields stay empty unless a row is selected and EditID is nonzero.
            DataRowView dR = (DataRowView)_ucCustomer.DGCustomer.SelectedItem;

            if (dR != null && _ucCustomer.EditID != 0)
            {
                TxtName.Text = dR[2].ToString();
                TxtPhone.Text = dR[3].ToString();
                TxtAddress.Text = dR[4].ToString();
            }
        }
        private void TxtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler is unhooked while Text is rewritten, because setting Text raises
            // TextChanged again and would re-enter this method. The caret position is restored
            // because replacing Text moves it.
            TxtPhone.TextChanged -= TxtPhone_TextChanged;
            int selectionStart = TxtPhone.SelectionStart;
            TxtPhone.Text = UIHelper.ConvertUnicodeToEnglish(TxtPhone.Text);
            TxtPhone.SelectionStart = selectionStart;
            TxtPhone.TextChanged += TxtPhone_TextChanged;
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // char.IsDigit accepts decimal digits from any script, so such digits get through here
            // and are then passed through UIHelper.ConvertUnicodeToEnglish in TextChanged.
            if (!char.IsControl(e.Text, 0) && (!char.IsDigit(e.Text, 0)))
            {
                e.Handled = true;
            }
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        /// <summary>
        /// Any exception from SaveCustomer, including a database failure, ends here as an error
        /// notification, and the window stays open.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await SaveCustomer();
            }
            catch (Exception ex)
            {
                notiman.Show("Error", ex.Message, NotificationType.Error);
            }
        }
        public async Task SaveCustomer()
        {
            // A blank or whitespace-only name stops the save with a notification and leaves the
            // window open.
            if (string.IsNullOrWhiteSpace(TxtName.Text))
            {
                notiman.Show("Error", "အမည်တစ်ခုထည့်ပါ", NotificationType.Error,
                   "", null, null, null, null, null, null, null, 0, 2, true);
                return;
            }

            string qry;
            if (_ucCustomer.EditID == 0)
            {
                // Only inserts are checked for an existing customer with the same name; an edit is
                // not checked.
                string checkQuery = "SELECT COUNT(*) FROM customers WHERE customer_name = '" + MySqlHelper.EscapeString(TxtName.Text) + "' ";
                object existingCount = await SQLHelper.GetDataAsync(checkQuery);

                if (Convert.ToInt32(existingCount) > 0)
                {
                    notiman.Show("Error", "အမည်တူရှိနေပါသည်။ အခြားအမည်ပြောင်းလဲပါ။", NotificationType.Error,
                        "", null, null, null, null, null, null, null, 0, 2, true);
                    return;
                }

                qry = "INSERT INTO customers (customer_name, customer_phone, customer_address) VALUES (@name, @number, @address)";
            }
            else
            {
                qry = "UPDATE customers SET customer_name = @name, customer_phone = @number, customer_address = @address WHERE customer_id = @id";
            }

            // Names and values pair up by position, and an update adds @id bound to EditID as the
            // fourth pair.
            string[] varArray = _ucCustomer.EditID == 0 ? new[] { "@name", "@number", "@address" } : new[] { "@name", "@number", "@address", "@id" };
            object[] dataArray = _ucCustomer.EditID == 0 ? new object[] { TxtName.Text.Trim(), TxtPhone.Text.Trim(), TxtAddress.Text.Trim() }
                                                       : new object[] { TxtName.Text.Trim(), TxtPhone.Text.Trim(), TxtAddress.Text.Trim(), _ucCustomer.EditID };

            await SQLHelper.InsertAndUpdateQueryAsync(qry, varArray, dataArray);

            // Setting EditID back to zero puts the parent into insert mode for the next dialog it
            // opens.
            _ucCustomer.EditID = 0;
            TxtName.Clear();
            TxtPhone.Clear();
            TxtAddress.Clear();
            // The reload uses the parent's current search text, page and RowCount setting, so the
            // grid shows the saved change in the same view.
            _ucCustomer.DGLoad(_ucCustomer.TxtSearch.Text, _ucCustomer.currentPage, Properties.Settings.Default.RowCount);

            this.Close();


        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
