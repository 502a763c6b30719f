/*
 * Opens a sale tab for a customer on the sales control passed to the constructor. The customer can
 * be picked from the combo, created from the name, phone and address boxes, or skipped with the
 * Skip button or Escape, which opens a walk-in tab. Each path builds a UCSalePage from a customer
 * id and a key string, then wraps it in a TabItem. The TabItem is added to and selected in the
 * control's TabSale, and the dialog closes. Known customers get the key "customer_{id}", and
 * walk-ins get "walkin_" plus a fresh GUID, so every walk-in tab has its own key.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;
using ZaltaLio.UC.Sales;
using ZaltaLio.Classes;

namespace ZaltaLio.Form
{
    public partial class FrmAddSaleCustomersNew : Window
    {

        /// <summary>
        /// Sales control whose TabSale receives every tab this dialog opens; set once in the
        /// constructor.
        /// </summary>
        private UCSalesNew _ucSales;
        public FrmAddSaleCustomersNew(UCSalesNew ucSales)
        {
            InitializeComponent();
            _ucSales = ucSales;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The new-customer inputs start disabled and are only enabled when NewCustomer is
            // checked.
            GBNew.IsEnabled = false;
            ComboLoad();
        }

        private void ComboLoad()
        {
            // The combo shows customer_name and keeps customer_id as SelectedValue, which
            // BtnSave_Click reads.
            string qry = "SELECT customer_id, customer_name from customers";
            SQLHelper.ComboFills(qry, ComboCustomer, "customer_name","customer_id");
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
            if (OldCustomer.IsChecked == true)
            {
                // Convert.ToInt32 turns a null SelectedValue into 0, so saving with no selection
                // takes the walk-in branch below.
                int custId = Convert.ToInt32(ComboCustomer.SelectedValue);

                // ဒီနေရာမှာ မူရင်း customer_id ကို သုံးပါ (0 လုပ်ပြီး ID ပြန်မထုတ်လိုက်ပါနဲ့)
                string customerKey = custId == 0
                    ? $"walkin_{Guid.NewGuid().ToString()}"
                    : $"customer_{custId}";

                // For example, custId 7 gives key "customer_7", while custId 0 gives "walkin_"
                // followed by a new GUID.
                UCSalePage ucPage = new UCSalePage(custId, _ucSales, customerKey);

                // The tab is added only when the combo text is non-empty; otherwise the dialog
                // stays open and the page built above is not shown.
                if (ComboCustomer.Text != string.Empty)
                {
                    TabItem tabItem = new TabItem { Header = ComboCustomer.Text, Content = ucPage };
                    _ucSales.TabSale.Items.Add(tabItem);
                    _ucSales.TabSale.SelectedItem = tabItem;
                    Close();
                }
            }
            else
            {
                // Only the name is required; phone and address are stored as typed, even when
                // empty.
                if (TxtName.Text != string.Empty)
                {
                    string qry = "INSERT INTO customers (customer_name, customer_phone,customer_address) VALUES(@name,@number,@address)";
                    string[] paramName = { "@name", "@number", "@address" };
                    object[] data = { TxtName.Text, TxtPhone.Text, TxtAddress.Text };
                    SQLHelper.InsertAndUpdateQuery(qry, paramName, data);

                    // Takes the largest customer_id as the id of the row just inserted, and uses
                    // it for both the page and its key.
                    int id = Convert.ToInt32(SQLHelper.getData(@"SELECT customer_id FROM customers ORDER BY customer_id DESC LIMIT 1"));

                    UCSalePage ucPage = new UCSalePage(id, _ucSales, $"customer_{id}");
                    TabItem tabItem = new TabItem { Header = TxtName.Text, Content = ucPage };
                    _ucSales.TabSale.Items.Add(tabItem);
                    _ucSales.TabSale.SelectedItem = tabItem;
                    Close();
                }
            }
        }

        /// <summary>
        /// Same walk-in tab as pressing Escape: id 0, header "Walk-in Customer" and a unique GUID
        /// key.
        /// </summary>
        private void BtnSkip_Click(object sender, RoutedEventArgs e)
        {
            string walkInKey = $"walkin_{Guid.NewGuid().ToString()}";
            UCSalePage ucPage = new UCSalePage(0, _ucSales, walkInKey);
            TabItem tabItem = new TabItem { Header = "Walk-in Customer", Content = ucPage };

            _ucSales.TabSale.Items.Add(tabItem);
            _ucSales.TabSale.SelectedItem = tabItem;
            Close();
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the input is tested; digits and control characters pass,
            // and anything else is blocked.
            if (!Char.IsControl(e.Text, 0) && !Char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Event ရဲ့ လုပ်ဆောင်ချက်တွေကို ယာယီရပ်တန့်ထားမယ်
            TxtPhone.TextChanged -= TxtPhone_TextChanged;

            // Assigning Text moves the caret, so its index is saved and restored to keep typing in
            // place after the text is replaced with UIHelper.ConvertUnicodeToEnglish's result.
            int selectionPos = TxtPhone.SelectionStart;
            TxtPhone.Text = UIHelper.ConvertUnicodeToEnglish(TxtPhone.Text);
            TxtPhone.SelectionStart = selectionPos;

            // Event ကို ပြန်လည်ဖွင့်မယ်
            TxtPhone.TextChanged += TxtPhone_TextChanged;
        }

        private void OldCustomer_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before both group boxes exist,
            // hence the null checks.
            if (GBOld != null && GBNew != null)
            {
                GBOld.IsEnabled = true;
                GBNew.IsEnabled = false;
            }
        }

        private void NewCustomer_Checked(object sender, RoutedEventArgs e)
        {
            if (GBOld != null && GBNew != null)
            {
                GBOld.IsEnabled = false;
                GBNew.IsEnabled = true;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape does not just cancel; it opens a walk-in tab exactly as BtnSkip_Click does.
            if (e.Key == Key.Escape)
            {
                string walkInKey = $"walkin_{Guid.NewGuid().ToString()}";
                UCSalePage ucPage = new UCSalePage(0, _ucSales, walkInKey);
                TabItem tabItem = new TabItem { Header = "Walk-in Customer", Content = ucPage };

                _ucSales.TabSale.Items.Add(tabItem);
                _ucSales.TabSale.SelectedItem = tabItem;
                Close();
            }
        }
    }
}
