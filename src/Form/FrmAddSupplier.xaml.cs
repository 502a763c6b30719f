/*
 * Adds or edits a supplier for the UCSupplier control passed to the constructor. The control's
 * EditID chooses the mode: 0 inserts a new supplier, and any other value updates that supplier. On
 * load, edit mode fills the boxes from the control's selected grid row. After saving, EditID is
 * set back to 0, the control's grid is reloaded with its current search text and page, and the
 * dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using ZaltaLio.UC;
using ZaltaLio.Classes;

namespace ZaltaLio.Form
{
    public partial class FrmAddSupplier : Window
    {
        /// <summary>
        /// Owning list control; this dialog reads and resets its EditID and refreshes its grid.
        /// </summary>
        UCSupplier _ucSupplier;
        public FrmAddSupplier(UCSupplier ucSupplier)
        {
            InitializeComponent();
            _ucSupplier = ucSupplier;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required; with an empty name, Save does nothing and the dialog
            // stays open.
            if (TxtName.Text != string.Empty)
            {
                string qry;
                if (_ucSupplier.EditID == 0)
                {
                    qry = "INSERT INTO suppliers (supplier_name, contact_number,address) VALUES(@name,@number,@address)";
                }
                else
                {
                    qry = $"UPDATE suppliers SET supplier_name=@name, contact_number = @number, address=@address WHERE supplier_id={_ucSupplier.EditID}";
                }
                string[] paramName = { "@name", "@number", "@address" };
                object[] data = { TxtName.Text, TxtPhone.Text, TxtAddress.Text };
                SQLHelper.InsertAndUpdateQuery(qry, paramName, data);

                // Reset so that the next time the dialog opens it starts in insert mode.
                _ucSupplier.EditID = 0;
                TxtName.Clear();
                TxtPhone.Clear();
                TxtAddress.Clear();
                // Reloads 20 rows per page, keeping the current search text and page number.
                _ucSupplier.DGLoad(_ucSupplier.TxtSearch.Text, _ucSupplier.currentPage, 20);
                this.Close();
            }

        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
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
            if (!Char.IsControl(e.Text, 0) && !Char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Event ရဲ့ လုပ်ဆောင်ချက်တွေကို ယာယီရပ်တန့်ထားမယ်
            TxtPhone.TextChanged -= TxtPhone_TextChanged;

            int selectionPos = TxtPhone.SelectionStart;
            TxtPhone.Text = UIHelper.ConvertUnicodeToEnglish(TxtPhone.Text);
            TxtPhone.SelectionStart = selectionPos;

            // Event ကို ပြန်လည်ဖွင့်မယ်
            TxtPhone.TextChanged += TxtPhone_TextChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectedItem is null when no row is selected, and the boxes then stay empty.
            DataRowView row = (DataRowView)_ucSupplier.DGSupplier.SelectedItem;

            if (row != null && _ucSupplier.EditID != 0)
            {
                // Columns are read by position: 2 is the name, 3 the phone and 4 the address in
                // the grid's row layout.
                TxtName.Text = row[2].ToString();
                TxtPhone.Text = row[3].ToString();
                TxtAddress.Text = row[4].ToString();
            }
        }
    }
}
