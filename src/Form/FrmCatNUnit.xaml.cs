/*
 * Maintains two lookup lists, product categories and units, in two tabs of one window, each tab
 * with its own grid and name box. DGLoad reads the selected tab's table into its grid, and each
 * change reloads it. Saving, from a button or from Enter in a name box, inserts a new name, or
 * renames a row when the static EditID holds that row's id. Edit buttons set EditID and copy the
 * name into the box. Delete buttons ask for a Yes/No confirmation first. Every save path and every
 * tab switch puts EditID back to 0.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;
using Notification.Wpf;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmCatNUnit.xaml
    /// </summary>
    public partial class FrmCatNUnit : Window
    {
        /// <summary>
        /// Shows the error notifications raised by the grid delete buttons.
        /// </summary>
        readonly NotificationManager notiman = new(null);
        UCProducts _ucProducts;
        /// <summary>
        /// Shared by every instance and by both tabs. 0 means "insert a new entry"; any other value
        /// is the id of the row being renamed. Every save path and every tab switch resets it to 0,
        /// so a leftover id from one tab does not reach the other.
        /// </summary>
        public static int EditID;
        public FrmCatNUnit(UCProducts uCProducts)
        {
            InitializeComponent();
            _ucProducts = uCProducts;
        }

        private void BtnClose_MouseDown (object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Window_Loaded (object sender, RoutedEventArgs e)
        {
            DGLoad();
        }

        private void DGCat_LoadingRow (object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// DragMove is only valid while the left button is down, so the window is moved only on a
        /// left-button press on the card.
        /// </summary>
        private void Card_MouseDown (object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                base.DragMove();
            }
        }

        private void BtnCat_Click (object sender, RoutedEventArgs e)
        {
            CatAdd();
        }
        /// <summary>
        /// Saves only while the category tab (index 0) is selected. On the unit tab, the category
        /// button only reloads the unit grid and clears EditID.
        /// </summary>
        private void CatAdd ()
        {
            if (TabCatAndUnit.SelectedIndex == 0)
            {
                if (EditID == 0)
                {
                    // Only an exactly empty string is skipped, so a name made of spaces is still
                    // saved.
                    if (TxtCat.Text!= string.Empty)
                    {
                        string query = "INSERT INTO categories (category_name) Values(@catName) ";
                        string[] sqlPara = { "@catName" };
                        object[] paramValue = { TxtCat.Text };
                        SQLHelper.InsertAndUpdateQuery(query, sqlPara, paramValue);
                    }              
                }
                else
                {
                    if (TxtCat.Text != string.Empty)
                    {
                        string query = "UPDATE categories SET category_name = @catName WHERE category_id = @catID";
                        string[] sqlPara = { "@catName", "@catID" };
                        object[] paramValue = { TxtCat.Text, EditID };
                        SQLHelper.InsertAndUpdateQuery(query, sqlPara, paramValue);
                    }
                }
                // Both boxes are cleared even when nothing was written, for example when the text
                // was empty.
                TxtCat.Clear();
                TxtUnit.Clear();
                DGLoad();
                EditID = 0;
            }
            // This runs on either tab. On tab 0 it repeats the reload and the reset done just
            // above.
            DGLoad();
            EditID = 0;

        }
        /// <summary>
        /// DGLoad is async void, so callers continue before the grid is filled, and they cannot
        /// catch a query failure from here.
        /// </summary>
        public async void DGLoad ()
        {
            string qry = string.Empty;
            System.Data.DataTable DT = new();
            // Gives DGCat an object if this runs before the XAML grid has been created.
            if (DGCat == null)
            {
                DGCat = new ();
            }
            // Index 0 loads categories; any other index loads units. The handlers read the id at
            // item index 1 and the name at index 2 of each row.
            if (TabCatAndUnit.SelectedIndex == 0)
            {
                qry = "SELECT category_id, category_name FROM categories;";
                DT = await SQLHelper.DGFillAsync (qry);
                DGCat.ItemsSource = DT.DefaultView;
            }
            else
            {
                DGUnit.BringIntoView ();
                qry = "SELECT unit_id, unit_name FROM units;";
                DT = await SQLHelper.DGFillAsync (qry);
                DGUnit.ItemsSource = DT.DefaultView;
            }
        }

      
        private void Button_Click (object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reads the current item of the active tab's grid, and takes the id from column 1 and
        /// the name from column 2 of the row.
        /// </summary>
        private void AddActionButtons_Click (object sender, EventArgs e)
        {
            // The grid is chosen by the selected tab, and CurrentItem is the focused row. When no
            // row is current, nothing happens.
            DataGrid dataGrid = TabCatAndUnit.SelectedIndex == 0 ? DGCat : DGUnit;
            System.Data.DataRowView? c = (System.Data.DataRowView?)dataGrid.CurrentItem;
            Button? clickedButton = sender as Button;
            if (c != null)
            {
                // The button's Content decides the action. Content other than "Edit" or "Delete"
                // does nothing.
                if (clickedButton.Content == "Edit")
                {
                    // A non-zero EditID turns the next save on this tab into an UPDATE of this
                    // row.
                    EditID = Convert.ToInt32(c.Row.ItemArray[1]);
                    if (TabCatAndUnit.SelectedIndex == 0)
                    {
                        TxtCat.Text = c.Row.ItemArray[2].ToString();
                    }
                    else
                    {
                        TxtUnit.Text = c.Row.ItemArray[2].ToString();
                    }
                }
                else if (clickedButton.Content == "Delete")
                {
                    try
                    {
                        string query;
                        MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you want to delete this item?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        // The DELETE is built and run only after the user answers Yes.
                        if (result == MessageBoxResult.Yes)
                        {
                            if (TabCatAndUnit.SelectedIndex == 0)
                            {
                                query = $"DELETE From categories WHERE category_id={c.Row.ItemArray[1]}";
                            }
                            else
                            {
                                query = $"DELETE From units WHERE unit_id={c.Row.ItemArray[1]}";
                            }
                            SQLHelper.ExeQuery(query);
                            DGLoad();

                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the delete shows the same in-use message, whatever
                        // its cause.
                        System.Windows.MessageBox.Show("This category/unit is used in a product!");
                    }
                }
            }
        }

        private void BtnUnit_Click (object sender, RoutedEventArgs e)
        {
            UnitAdd();
        }
        /// <summary>
        /// Unlike CatAdd, this does not check the selected tab. Empty text returns at once and
        /// leaves EditID unchanged.
        /// </summary>
        private void UnitAdd ()
        {
            if (TxtUnit.Text != string.Empty)
            {
                string query;
                if (EditID == 0)
                {
                    query = "INSERT INTO units (unit_name) Values(@unitName)";
                }
                else
                {
                    query = "UPDATE units SET unit_name = @unitName WHERE unit_id = @unitID";
                }
                // One parameter array serves both statements. The INSERT text names only
                // @unitName, so the id value only matters for the UPDATE.
                string[] sqlPara = { "@unitName", "@unitID" };
                object[] paramValue = { TxtUnit.Text, EditID };
                SQLHelper.InsertAndUpdateQuery(query, sqlPara, paramValue);
                TxtUnit.Clear();
                DGLoad();
                // The reset comes after the save, so a rename applies to exactly one save.
                EditID = 0;
            }
        }

        /// <summary>
        /// SelectionChanged can fire during InitializeComponent, before both grids exist. The null
        /// check guards the visibility swap, but DGLoad still runs. A rename started on the other
        /// tab is dropped, with its text.
        /// </summary>
        private void TabCatAndUnit_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            if (EditID != 0)
            {
                EditID = 0;
                TxtCat?.Clear();
                TxtUnit?.Clear();
            }
            if (DGCat != null && DGUnit != null)
            {
                if (TabCatAndUnit.SelectedIndex == 0)
                {
                    DGCat.Visibility = Visibility.Visible;
                    DGUnit.Visibility = Visibility.Hidden;
                }
                else
                {
                    DGCat.Visibility = Visibility.Hidden;
                    DGUnit.Visibility = Visibility.Visible;
                }
            }
            // Reloads the grid for the newly selected tab.
            DGLoad();
        }

        /// <summary>
        /// Enter in the category box does the same as the category button.
        /// </summary>
        private void TxtCat_KeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CatAdd();
            }
        }

        /// <summary>
        /// Enter in the unit box does the same as the unit button.
        /// </summary>
        private void TxtUnit_KeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                UnitAdd();
            }
        }

        /// <summary>
        /// The button's row is a DataRowView over DGFill's table, where column 0 is "No", column 1
        /// category_id and column 2 category_name.
        /// </summary>
        private void BtnGridEdit_Click (object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView c = (System.Data.DataRowView)((FrameworkElement)sender).DataContext;
            // From here until the next save or tab switch, saving from the category box renames
            // this row.
            EditID = Convert.ToInt32(c.Row.ItemArray[1]);
            TxtCat.Text = c.Row.ItemArray[2].ToString();
        }

        /// <summary>
        /// The row comes from the button's DataContext, as in the edit handler. The id at index 1
        /// is put into the query text.
        /// </summary>
        private void BtnGridDel_Click (object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView c = (System.Data.DataRowView)((FrameworkElement)sender).DataContext;
            string query = $"DELETE From categories WHERE category_id={c.Row.ItemArray[1]}";
            MessageBoxResult result = System.Windows.MessageBox.Show ("Are you sure you want to delete this item?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // The grid reloads only when ExeQuery returns without an exception.
                    SQLHelper.ExeQuery(query);
                    DGLoad();
                }
                catch (Exception ex)
                {
                    // Any failure of the delete is reported with this fixed error notification.
                    notiman.Show("Error", "ယခု Category အား Products တစ်ခုတွင်အသုံးပြုထားပါသည်။", NotificationType.Error);
                }
            }
        }

        /// <summary>
        /// Mirrors the category delete, but works on the units table.
        /// </summary>
        private void BtnUnitDel_Click (object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView c = (System.Data.DataRowView)((FrameworkElement)sender).DataContext;
            string query = $"DELETE From units WHERE unit_id={c.Row.ItemArray[1]}";
            MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you want to delete this item?", "Delete Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    SQLHelper.ExeQuery(query);
                    DGLoad();
                }
                catch (Exception ex)
                {
                    notiman.Show("Error", "ယခု Unit အား Products တစ်ခုတွင်အသုံးပြုထားပါသည်။", NotificationType.Error);
                }
            }
        }

        /// <summary>
        /// Mirrors BtnGridEdit for the unit grid, reading the id from index 1 and the name from
        /// index 2. The next unit save then renames that row.
        /// </summary>
        private void BtnUnitEdit_Click (object sender, RoutedEventArgs e)
        {
            System.Data.DataRowView c = (System.Data.DataRowView)((FrameworkElement)sender).DataContext;
            EditID = Convert.ToInt32(c.Row.ItemArray[1]);
            TxtUnit.Text = c.Row.ItemArray[2].ToString();
        }
    }
}
