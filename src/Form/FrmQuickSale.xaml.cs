/*
 * Adds a product that is not yet in the catalogue and puts it straight onto the voucher of the
 * sale page that opened this window. The form saves the product through SQLHelper, reads back the
 * newest product id, builds a UCSaleItem priced by the page's sale type, and regenerates the
 * voucher. The price and quantity boxes share one input pattern. PreviewTextInput rejects typed
 * characters that are neither digits nor control characters. TextChanged passes the text through
 * ConvertUnicodeToEnglish.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Notification.Wpf;
using ZaltaLio.Classes;
using ZaltaLio.UC;
using ZaltaLio.UC.Sales;


namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmQuickSale.xaml
    /// </summary>
    public partial class FrmQuickSale : Window
    {
        private NotificationManager notiman = new NotificationManager();
        /// <summary>
        /// Sale page that receives the new item. BtnAddtoCart_Click reads its sale type combo, adds
        /// to its voucher panel and asks it to regenerate the voucher.
        /// </summary>
        private UCSalePage _ucSales;
        public FrmQuickSale(UCSalePage uCSales)
        {
            InitializeComponent();
            this._ucSales = uCSales;
            
        }

        /// <summary>
        /// Writing Text inside a TextChanged handler raises TextChanged again. The handler
        /// therefore detaches itself, rewrites the text, puts the caret back and then reattaches.
        /// TxtWPrice, TxtW2Price, TxtPrice and TxtQty repeat this pattern.
        /// </summary>
        private void TxtUnitPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Without this detach, assigning TxtUnitPrice.Text below would re-enter this handler.
            TxtUnitPrice.TextChanged -= TxtUnitPrice_TextChanged;

            // Remember the current cursor position
            int cursorPosition = TxtUnitPrice.SelectionStart;

            // Perform your TextChanged modification
            TxtUnitPrice.Text = TxtUnitPrice.Text.ConvertUnicodeToEnglish();

            // Restore the cursor position
            TxtUnitPrice.SelectionStart = cursorPosition;

            // Re-register the TextChanged event handler
            TxtUnitPrice.TextChanged += TxtUnitPrice_TextChanged;
        }


        private void TxtWPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtWPrice.TextChanged -= TxtWPrice_TextChanged;

            // Remember the current cursor position
            int cursorPosition = TxtWPrice.SelectionStart;

            // Perform your TextChanged modification
            TxtWPrice.Text = TxtWPrice.Text.ConvertUnicodeToEnglish();

            // Restore the cursor position
            TxtWPrice.SelectionStart = cursorPosition;
            // Re-register the TextChanged event handler
            TxtWPrice.TextChanged += TxtWPrice_TextChanged;
        }

        private void TxtW2Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtW2Price.TextChanged -= TxtW2Price_TextChanged;

            // Remember the current cursor position
            int cursorPosition = TxtW2Price.SelectionStart;

            // Perform your TextChanged modification
            TxtW2Price.Text = TxtW2Price.Text.ConvertUnicodeToEnglish();

            // Restore the cursor position
            TxtW2Price.SelectionStart = cursorPosition;
            // Re-register the TextChanged event handler
            TxtW2Price.TextChanged += TxtW2Price_TextChanged;
        }

        private void TxtPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtPrice.TextChanged -= TxtPrice_TextChanged;

            // Remember the current cursor position
            int cursorPosition = TxtPrice.SelectionStart;

            // Perform your TextChanged modification
            TxtPrice.Text = TxtPrice.Text.ConvertUnicodeToEnglish();

            // Restore the cursor position
            TxtPrice.SelectionStart = cursorPosition;
            // Re-register the TextChanged event handler
            TxtPrice.TextChanged += TxtPrice_TextChanged;
        }

        /// <summary>
        /// Only the first character of the composed text is checked. Digits and control characters
        /// pass through, and anything else is marked handled so it never reaches the box.
        /// </summary>
        private void TxtWPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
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

        private void TxtUnitPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs in a fixed order: validate the fields, save the product, fetch its id, build the
        /// voucher line, renumber the voucher, then close.
        /// </summary>
        private void BtnAddtoCart_Click(object sender, RoutedEventArgs e)
        {
            // Nine inputs must be non-empty. If any is empty, an error notification is shown and
            // nothing is saved.
            if(string.IsNullOrEmpty(TxtName.Text) || string.IsNullOrEmpty(ComboCat.Text) || string.IsNullOrEmpty(ComboUnit.Text) || string.IsNullOrEmpty(TxtQty.Text) || string.IsNullOrEmpty(TxtUnitPrice.Text) || string.IsNullOrEmpty(TxtPrice.Text) || string.IsNullOrEmpty(TxtWPrice.Text) || string.IsNullOrEmpty(TxtW2Price.Text) || string.IsNullOrEmpty(ComboSupplier.Text))
            {
                notiman.Show("Error", "လိုအပ်သည့်အချက်အလက်များဖြည့်သွင်းပါ", NotificationType.Error);
                return;
            }
            

             // Must run before the id query below, so that the new product row exists when the
             // highest product_id is read.
             PurchaseOrderAdd();

            // Takes the largest product_id in the products table as the id of the product just
            // saved.
            int id = Convert.ToInt32(SQLHelper.getData("SELECT product_id FROM products ORDER BY product_id DESC LIMIT 1"));
            UCSaleItem uCSaleItem;
            // Sale type index 0 uses TxtPrice, 1 uses TxtWPrice, and any other index uses
            // TxtW2Price. The line's price therefore follows the page's current sale type.
            if (_ucSales.ComboSaleType.SelectedIndex == 0)
            {
                // The second argument is the current number of voucher lines. With three lines
                // already present, the new item receives 3.
                uCSaleItem = new UCSaleItem(_ucSales, _ucSales.PnlVoucherContainer.Children.Count, id, TxtName.Text, Convert.ToInt32(TxtQty.Text), ComboUnit.Text, Convert.ToDecimal(TxtPrice.Text));

            }
           else if(_ucSales.ComboSaleType.SelectedIndex == 1)
            {
                uCSaleItem = new UCSaleItem(_ucSales, _ucSales.PnlVoucherContainer.Children.Count, id, TxtName.Text, Convert.ToInt32(TxtQty.Text), ComboUnit.Text, Convert.ToDecimal(TxtWPrice.Text));
            }
            else
            {
                uCSaleItem = new UCSaleItem(_ucSales, _ucSales.PnlVoucherContainer.Children.Count, id, TxtName.Text, Convert.ToInt32(TxtQty.Text), ComboUnit.Text, Convert.ToDecimal(TxtW2Price.Text));
            }


            _ucSales.PnlVoucherContainer.Children.Add(uCSaleItem);

            // Called after the add so the regenerated voucher includes the new line.
            _ucSales.SetSerialAndGenerateVoucher();

            Close();

        }

        private void PurchaseOrderAdd()
        {
            // Quantity is converted to Int16 while the cart line uses Int32. All four prices are
            // sent as decimals, and two arguments are passed as null.
            SQLHelper.HandleData(TxtName.Text, TxtCode.Text, ComboCat.Text, ComboUnit.Text, Convert.ToInt16(TxtQty.Text), Convert.ToDecimal(TxtUnitPrice.Text), Convert.ToDecimal(TxtPrice.Text), Convert.ToDecimal(TxtWPrice.Text), Convert.ToDecimal(TxtW2Price.Text), null, null, ComboSupplier.Text);
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Fills the unit, category and supplier combos from their tables. Each call passes the
        /// name column and the id column of that table.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string query1 = "SELECT * FROM units";
            SQLHelper.ComboFills(query1, ComboUnit, "unit_name", "unit_id");

            string query2 = "SELECT * FROM categories";
            SQLHelper.ComboFills(query2, ComboCat, "category_name", "category_id");

            string query3 = "SELECT * FROM suppliers";
            SQLHelper.ComboFills(query3, ComboSupplier, "supplier_name", "supplier_id");
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Same detach, rewrite, restore and reattach cycle as the price boxes, applied to the
        /// quantity.
        /// </summary>
        private void TxtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtQty.TextChanged -= TxtQty_TextChanged;

            // Remember the current cursor position
            int cursorPosition = TxtQty.SelectionStart;

            // Perform your TextChanged modification
            TxtQty.Text = TxtQty.Text.ConvertUnicodeToEnglish();

            // Restore the cursor position
            TxtQty.SelectionStart = cursorPosition;
            // Re-register the TextChanged event handler
            TxtQty.TextChanged += TxtQty_TextChanged;
        }

        private void TxtQty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }
    }
}
