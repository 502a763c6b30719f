/*
 * Maintains the products whose type is 'service': lists them in DGService, adds or edits them, and
 * deletes them. BtnAdd_Click does both adding and editing, with EditID choosing the mode.
 * BtnGridEdit_Click loads a grid row into the text boxes and sets EditID, and a successful save
 * clears the boxes and sets EditID back to 0. Adding first makes sure a 'Time' unit and a
 * 'Service' category exist, then stores the new product with their ids. Each successful add, edit
 * or delete reloads the grid.
 */
using Notification.Wpf;
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;
using ZaltaLio.Classes;
using System.Windows.Media.Effects;

namespace ZaltaLio.Form
{
    public partial class FrmAddServices : Window
    {
        /// <summary>
        /// Shows the success and error messages for add and edit.
        /// </summary>
        private NotificationManager notiman = new NotificationManager();
        /// <summary>
        /// 0 means add mode; any other value is the product_id being edited, set by
        /// BtnGridEdit_Click and reset after a successful save.
        /// </summary>
        int EditID = 0;
        public FrmAddServices()
        {
            InitializeComponent();
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DGLoad();
        }

        private void TxtCost_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cost accepts digits and control keys only, so it holds a whole number.
            if (!Char.IsControl(e.Text, 0) && !Char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }

        private void TxtCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Event ရဲ့ လုပ်ဆောင်ချက်တွေကို ယာယီရပ်တန့်ထားမယ်
            TxtCost.TextChanged -= TxtCost_TextChanged;

            // Assigning Text moves the caret, so it is saved and restored around the text
            // converted by UIHelper.ConvertUnicodeToEnglish.
            int selectionPos = TxtCost.SelectionStart;
            TxtCost.Text = UIHelper.ConvertUnicodeToEnglish(TxtCost.Text);
            TxtCost.SelectionStart = selectionPos;

            // Event ကို ပြန်လည်ဖွင့်မယ်
            TxtCost.TextChanged += TxtCost_TextChanged;
        }

        /// <summary>
        /// Fills DGService with every product of type 'service'; a null table leaves the grid as it
        /// was.
        /// </summary>
        private async Task DGLoad()
        {
            string qry = "SELECT * FROM products WHERE type = 'service'";
            DataTable dt = await SQLHelper.DGFillAsync(qry);
            if (dt != null)
            {
                DGService.ItemsSource = dt.DefaultView;
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (TxtName.Text != string.Empty && TxtCost.Text != string.Empty)
            {
                // The name is concatenated into the duplicate-count query, so backslashes are
                // doubled and quotes doubled; for example O'Neil becomes O''Neil.
                string safeName = TxtName.Text.Replace("\\", "\\\\").Replace("'", "''");
                string checkProduct = "SELECT COUNT(*) FROM products WHERE name = '" + safeName + "' AND type = 'service'";
                // The duplicate-name check applies only in add mode; for example, EditID 0 with a
                // count of "0" inserts, while a non-zero count falls to the error branch.
                if (EditID == 0 && SQLHelper.getData(checkProduct) == "0")
                {
                    string checkTimeUnit = "SELECT COUNT(*) FROM units WHERE unit_name = 'Time'";
                    // On the first service ever added, the 'Time' unit is created here, and its id
                    // is then read back for the insert.
                    if (SQLHelper.getData(checkTimeUnit) == "0")
                    {
                        string timeUnit = "INSERT INTO units (unit_name) VALUES ('Time')";
                        SQLHelper.ExeQuery(timeUnit);
                    }

                    string getTimeId = "SELECT unit_id FROM units WHERE unit_name = 'Time'";
                    string time_id = SQLHelper.getData(getTimeId);
                    // The 'Service' category is created on demand in the same way, and its id is
                    // read back.
                    string checkServiceCat = "SELECT COUNT(*) FROM categories WHERE category_name = 'Service'";
                    if (SQLHelper.getData(checkServiceCat) == "0")
                    {
                        string serviceCategory = "INSERT INTO categories (category_name) VALUES ('Service')";
                        SQLHelper.ExeQuery(serviceCategory);
                    }

                    string serviceCat = "SELECT category_id FROM categories WHERE category_name = 'Service'";
                    string service_cid = SQLHelper.getData(serviceCat);


                    string qry = "INSERT INTO products (name, price,w_price,w2_price,unit_id,category_id, type) VALUES (@name, @price,@wprice,@w2price,@uid,@cid, 'service')";
                    string[] paramName = { "@name", "@price", "@wprice", "@w2price", "@uid", "@cid" };
                    // The cost becomes the retail price, and both wholesale prices are set to 0.
                    object[] data = { TxtName.Text, TxtCost.Text, 0, 0, time_id, service_cid };
                    SQLHelper.InsertAndUpdateQuery(qry, paramName, data);
                }
                else if (EditID == 0)
                {
                    // Returns before the boxes are cleared, so the user can change the duplicate
                    // name and try again.
                    notiman.Show("Error", "အမည်တူရှိနေပါသည်။ အခြားအမည်ပြောင်းလဲပါ။", NotificationType.Error);
                    return;
                }
                else
                {
                    // Edit mode changes only the name and price; unit, category and wholesale
                    // prices keep their stored values.
                    string qry = "UPDATE products SET name=@name, price=@price WHERE product_id=@editId";

                    string[] paramName = { "@name", "@price", "@editId" };
                    object[] data = { TxtName.Text, TxtCost.Text, EditID };
                    SQLHelper.InsertAndUpdateQuery(qry, paramName, data);
                }
                // Reached after either an insert or an update; it resets the form to add mode.
                TxtCost.Clear();
                TxtName.Clear();
                EditID = 0;
                notiman.Show("Success", "အောင်မြင်ပါသည်", NotificationType.Success);
                DGLoad();
            }
            else
            {
                notiman.Show("Error", "အချက်အလက်များကို ပြည့်စုံစွာဖြည့်ပါ", NotificationType.Error);
            }
        }

        private void BtnGridDel_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Are you sure you want to delete this item?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;
            // The delete runs only when the sender is a Button bound to a grid row; otherwise
            // confirming does nothing.
            if (sender is Button button && button.DataContext is DataRowView row)
            {
                int Id = Convert.ToInt32(row["product_id"]);
                string qry = "DELETE FROM products WHERE product_id=@productId";
                string[] paramName = { "@productId" };
                object[] data = { Id };
                SQLHelper.InsertAndUpdateQuery(qry, paramName, data);
                TxtCost.Clear();
                TxtName.Clear();
                DGLoad();
            }
        }


        private void BtnGridEdit_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a Button inside a DGService row, whose DataContext is that
            // row.
            var clickedBtn = (Button)sender;
            DataRowView row = (DataRowView)clickedBtn.DataContext;
            // Setting EditID switches BtnAdd_Click to updating this product.
            EditID = Convert.ToInt32(row["product_id"]);
            string name = row["name"].ToString();
            string price = row["price"].ToString();
            TxtName.Text = name;
            TxtCost.Text = price;
        }
    }
}
