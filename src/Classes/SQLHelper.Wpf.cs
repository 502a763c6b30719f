using System;
using System.Data;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaLio
{
    // The members that touch WPF, apart from the data file so the tests can compile that alone.
    public partial class SQLHelper
    {
        static partial void ShowError(string message)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error)));
        }

        private static DataTable ComboTable(string query)
        {
            try
            {
                return GetMultipleRow(query);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                return new DataTable();
            }
        }

        private static void Bind(ComboBox combo, System.Collections.IEnumerable items, string displayMember, string valueMember)
        {
            combo.DisplayMemberPath = displayMember;
            combo.SelectedValuePath = valueMember;
            combo.ItemsSource = items;
        }

        /// <summary>Fills the combo with the query's rows, selecting none.</summary>
        public static void ComboFills(string query, ComboBox combo, string displayMember, string valueMember)
        {
            Bind(combo, ComboTable(query).DefaultView, displayMember, valueMember);
        }

        /// <summary>
        /// As ComboFills, after a first item showing showAllText whose SelectedValue is null. That
        /// item is no DataRowView, whose empty cell would read DBNull instead of null.
        /// </summary>
        public static void ShowAllComboFills(string query, ComboBox combo, string displayMember, string valueMember, string showAllText)
        {
            IDictionary<string, object> showAll = new ExpandoObject();
            showAll[displayMember] = showAllText;
            showAll[valueMember] = null;
            List<object> items = new List<object> { showAll };
            items.AddRange(ComboTable(query).DefaultView.Cast<object>());
            Bind(combo, items, displayMember, valueMember);
        }
    }
}
