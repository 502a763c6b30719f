/*
 * Code-behind for a WPF user control whose layout comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCServicesItem.xaml
    /// </summary>
    public partial class UCServicesItem : UserControl
    {
        public UCServicesItem()
        {
            // Builds the XAML-declared elements, so named controls exist only after this call.
            InitializeComponent();
        }

        private void BtnRowAction_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
