/*
 * Runs a dialog that adds a product or edits one chosen in a UCProducts grid. The owning
 * UCProducts's EditID picks the mode: 0 inserts, and any other value updates the row with that
 * product_id. On load, the unit and category combos are filled from their tables; in edit mode the
 * window is enlarged, the price boxes are shown and the fields are copied from the grid's selected
 * row. Saving writes through SQLHelper, resets EditID, clears the fields and reloads the grid's
 * current page. Price boxes accept only digits and have their text rewritten as it changes, while
 * the code box builds its own text from key presses.
 */
using Notification.Wpf;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.Classes;
using ZaltaLio.UC;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddProduct.xaml
    /// </summary>
    public partial class FrmAddProduct : Window
    {
        /// <summary>
        /// Owning list control: its EditID selects add or edit mode, and its grid supplies the row
        /// to edit and is reloaded after a save.
        /// </summary>
        UCProducts _ucProducts;
        NotificationManager notiman = new NotificationManager();
        public FrmAddProduct(UCProducts ucProducts)
        {
            InitializeComponent();
            _ucProducts = ucProducts;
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

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty name skips saving with no message; no other field is checked here.
            if (TxtName.Text != string.Empty)
            {
                if (_ucProducts.EditID == 0)
                {
                    // The insert passes the price boxes' text unchanged, while the update below
                    // passes it through MoneyToString first; unit_id and category_id come from the
                    // combos' SelectedValue as filled by ComboLoad.
                    string qry = "INSERT INTO products (product_code,name, price,w_price,w2_price,unit_id,category_id) VALUES(@code, @name,@price,@wprice,@w2price,@unit,@category)";
                    // fldName and varName are built in the same order, one value per parameter
                    // name.
                    string[] fldName = { "@code", "@name", "@price", "@wprice", "@w2price", "@unit", "@category" };
                    object[] varName = { TxtCode.Text, TxtName.Text, TxtPrice.Text, TxtWPrice.Text, TxtW2Price.Text, ComboUnit.SelectedValue, ComboCat.SelectedValue };
                    SQLHelper.InsertAndUpdateQuery(qry, fldName, varName);
                }
                else
                {
                    string qry = "UPDATE products SET product_code=@code, name =@name,price=@price, w_price=@wprice,w2_price = @w2price, unit_id =@unit,category_id =@category WHERE product_id = @id";
                    string[] fldName = { "@code", "@name", "@price", "@wprice", "@w2price", "@unit", "@category", "@id" };
                    object[] varName = { TxtCode.Text, TxtName.Text, TxtPrice.Text.MoneyToString(), TxtWPrice.Text.MoneyToString(), TxtW2Price.Text.MoneyToString(), ComboUnit.SelectedValue, ComboCat.SelectedValue, _ucProducts.EditID };
                    SQLHelper.InsertAndUpdateQuery(qry, fldName, varName);
                }

                // The fields are cleared and EditID reset so the next product is entered as a new
                // one when the window stays open.
                _ucProducts.EditID = 0;
                TxtName.Clear();
                TxtPrice.Clear();
                TxtWPrice.Clear();
                TxtW2Price.Clear();
                ComboUnit.Text = "";
                ComboCat.Text = "";
                TxtCode.Clear();
                // Reloads with no search text at the page the grid was showing, using the saved
                // row count per page.
                _ucProducts.DGLoad(string.Empty, _ucProducts.currentPage, Properties.Settings.Default.RowCount);
                notiman.Show("Success", "Success", NotificationType.Success);
                // The window stays open for more entries only while ChkClose is ticked; otherwise
                // it closes after each save.
                if (ChkClose.IsChecked != true)
                {
                    this.Close();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ComboLoad();
            // In edit mode the window grows from 450 to 600 high so the three price boxes and
            // their labels fit; in add mode they are collapsed.
            if (_ucProducts.EditID != 0)
            {
                this.Height = 600;
                TxtPrice.Visibility = Visibility.Visible;
                TxtWPrice.Visibility = Visibility.Visible;
                TxtWPriceLbl.Visibility = Visibility.Visible;
                TxtPriceLbl.Visibility = Visibility.Visible;
                TxtW2Price.Visibility = Visibility.Visible;
                TxtW2PriceLbl.Visibility = Visibility.Visible;
                // Fields are read from the grid's selected row by column position: 2 is the code,
                // 3 the name, 4 to 6 the three prices, 7 the unit and 8 the category; if nothing
                // is selected, the boxes stay as they are.
                DataRowView dataRowView = (DataRowView)_ucProducts.DGProduct.SelectedItem;
                if (dataRowView != null)
                {
                    TxtName.Text = dataRowView[3].ToString();
                    TxtPrice.Text = dataRowView[4].ToString();
                    TxtCode.Text = dataRowView[2].ToString();
                    TxtWPrice.Text = dataRowView[5].ToString();
                    TxtW2Price.Text = dataRowView[6].ToString();
                    // The combos receive the row's unit and category names as text rather than
                    // ids.
                    ComboUnit.Text = dataRowView[7].ToString();
                    ComboCat.Text = dataRowView[8].ToString();

                }
            }
            else
            {
                this.Height = 450;
                TxtPrice.Visibility = Visibility.Collapsed;
                TxtPriceLbl.Visibility = Visibility.Collapsed;
                TxtWPrice.Visibility = Visibility.Collapsed;
                TxtWPriceLbl.Visibility = Visibility.Collapsed;
                TxtW2Price.Visibility = Visibility.Collapsed;
                TxtW2PriceLbl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each combo shows a table's name column and takes the matching id column as its value,
        /// which BtnSave_Click reads as SelectedValue.
        /// </summary>
        void ComboLoad()
        {
            string qry = $"SELECT * FROM units";
            SQLHelper.ComboFills(qry, ComboUnit, "unit_name", "unit_id");
            string qry1 = $"SELECT * FROM categories";
            SQLHelper.ComboFills(qry1, ComboCat, "category_name", "category_id");
        }

        /// <summary>
        /// Only the first character of each text input is tested: "7" passes, while "a" is dropped
        /// because the event is marked handled.
        /// </summary>
        private void TxtQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The handler detaches itself first, because assigning Text raises TextChanged again
            // and would re-enter it; the caret position is saved because replacing Text moves the
            // caret.
            TxtPrice.TextChanged -= TxtPrice_TextChanged;
            int cursorPosition = TxtPrice.SelectionStart;
            TxtPrice.Text = TxtPrice.Text.ConvertUnicodeToEnglish();
            TxtPrice.SelectionStart = cursorPosition;
            TxtPrice.TextChanged += TxtPrice_TextChanged;
        }
        /// <summary>
        /// Same rewrite and caret restore as TxtPrice_TextChanged, applied to TxtWPrice.
        /// </summary>
        private void TxtWPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtWPrice.TextChanged -= TxtWPrice_TextChanged;
            int cursorPosition = TxtWPrice.SelectionStart;
            TxtWPrice.Text = TxtWPrice.Text.ConvertUnicodeToEnglish();
            TxtWPrice.SelectionStart = cursorPosition;
            TxtWPrice.TextChanged += TxtWPrice_TextChanged;
        }
        private void TxtWPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // Displays the unit combo's current SelectedValue as a message.
            MessageBox.Show(ComboUnit.SelectedValue.ToString());

        }

        /// <summary>
        /// Takes over editing of the code box: Backspace, Delete and any key that GetCharFromKey
        /// maps to text are applied to Text here and marked handled, so the TextBox never processes
        /// them itself. Keys mapped to nothing, such as arrows, pass through.
        /// </summary>
        private void TxtCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            if (e.Key == Key.Back)
            {
                e.Handled = true;
                // A selection is removed whole; otherwise one character before the caret goes, so
                // "ABCD" with the caret at 3 becomes "ABD" with the caret at 2.
                if (textBox.SelectionLength > 0)
                {
                    int selectionStart = textBox.SelectionStart;
                    textBox.Text = textBox.Text.Remove(selectionStart, textBox.SelectionLength);
                    textBox.CaretIndex = selectionStart;
                }
                else if (textBox.CaretIndex > 0)
                {
                    int caretIndex = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Remove(caretIndex - 1, 1);
                    textBox.CaretIndex = caretIndex - 1;
                }
            }
            else if (e.Key == Key.Delete)
            {
                e.Handled = true;

                // Deletes forward: "ABCD" with the caret at 1 becomes "ACD" and the caret stays at
                // 1; at the end of the text nothing changes.
                if (textBox.SelectionLength > 0)
                {
                    int selectionStart = textBox.SelectionStart;
                    textBox.Text = textBox.Text.Remove(selectionStart, textBox.SelectionLength);
                    textBox.CaretIndex = selectionStart;
                }
                else if (textBox.CaretIndex < textBox.Text.Length)
                {
                    int caretIndex = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Remove(caretIndex, 1);
                    textBox.CaretIndex = caretIndex;
                }
            }
            else
            {
                // The inserted text is whatever GetCharFromKey returns for this key and the
                // current Shift state.
                string inputChar = e.Key.GetCharFromKey(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
                if (!string.IsNullOrEmpty(inputChar))
                {
                    e.Handled = true;

                    // Typed text replaces any selection, and the caret moves one place past the
                    // insert point.
                    if (textBox.SelectionLength > 0)
                    {
                        int selectionStart = textBox.SelectionStart;
                        textBox.Text = textBox.Text.Remove(selectionStart, textBox.SelectionLength);
                        textBox.Text = textBox.Text.Insert(selectionStart, inputChar);
                        textBox.CaretIndex = selectionStart + 1;
                    }
                    else
                    {
                        int caretIndex = textBox.CaretIndex;
                        textBox.Text = textBox.Text.Insert(caretIndex, inputChar);
                        textBox.CaretIndex = caretIndex + 1;
                    }
                }
            }
        }
        /// <summary>
        /// Same rewrite and caret restore as TxtPrice_TextChanged, applied to TxtW2Price.
        /// </summary>
        private void TxtW2Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtW2Price.TextChanged -= TxtW2Price_TextChanged;
            int cursorPosition = TxtW2Price.SelectionStart;
            TxtW2Price.Text = TxtW2Price.Text.ConvertUnicodeToEnglish();
            TxtW2Price.SelectionStart = cursorPosition;
            TxtW2Price.TextChanged += TxtW2Price_TextChanged;
        }
    }
}
