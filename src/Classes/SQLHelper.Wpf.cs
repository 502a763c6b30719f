using System;
using System.Data;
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

        private static void Bind(ComboBox combo, DataTable dt, string displayMember, string valueMember)
        {
            combo.DisplayMemberPath = displayMember;
            combo.SelectedValuePath = valueMember;
            combo.ItemsSource = dt.DefaultView;
        }

        /// <summary>Fills the combo with the query's rows, selecting none.</summary>
        public static void ComboFills(string query, ComboBox combo, string displayMember, string valueMember)
        {
            Bind(combo, ComboTable(query), displayMember, valueMember);
        }

        /// <summary>As ComboFills, after a first item showing showAllText whose SelectedValue is null.</summary>
        public static void ShowAllComboFills(string query, ComboBox combo, string displayMember, string valueMember, string showAllText)
        {
            DataTable dt = ComboTable(query);
            if (dt.Columns.Contains(displayMember))
            {
                DataRow row = dt.NewRow();
                row[displayMember] = showAllText;
                dt.Rows.InsertAt(row, 0);
            }
            Bind(combo, dt, displayMember, valueMember);
        }
    }
}
