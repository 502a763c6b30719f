/*
 * A dialog that attaches a free-text note to one sale line. On save it appends the note to that
 * line's displayed name and adds the line's id and the note as a row in the sale page's shared
 * commentDT table, then closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaLio.UC;
using ZaltaLio.UC.Sales;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmAddComment.xaml
    /// </summary>
    public partial class FrmAddComment : Window
    {
        UCSaleItem _saleitem;
        UCSalePage _salePage;
        public FrmAddComment(UCSaleItem saleitem, UCSalePage salePage)
        {
            InitializeComponent();

            _saleitem = saleitem;
            _salePage = salePage;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void BtnClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (TxtComment.Text != string.Empty)
            {
                // Example: a line named "Tea" with the note "no sugar" becomes "Tea - no sugar".
                _saleitem.TxtName.Text = _saleitem.TxtName.Text + " - " + TxtComment.Text;

                // The two string columns are created only when the table has no columns yet, so
                // the two-value Rows.Add below matches them from the first save on.
                if (_salePage.commentDT.Columns.Count == 0)
                {
                    _salePage.commentDT.Columns.Add("id", typeof(string));
                    _salePage.commentDT.Columns.Add("body", typeof(string));
                }
                // Each save adds a new row, so commenting twice on the same line leaves two rows
                // with the same id.
                _salePage.commentDT.Rows.Add(_saleitem.Txtid.Text, TxtComment.Text);

             
                this.Close();
            }
        }
    }
}
