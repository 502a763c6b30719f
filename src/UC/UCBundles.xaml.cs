/*
 * Code-behind for a WPF user control: the constructor builds the layout declared in the matching
 * XAML, and the handlers below are the methods that markup attaches to the control's load event
 * and its buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZaltaLio.UC
{
    /// <summary>
    /// Interaction logic for UCBundles.xaml
    /// </summary>
    public partial class UCBundles : UserControl
    {
        public UCBundles()
        {
            // InitializeComponent creates the XAML-declared elements and assigns named fields, so
            // those fields stay null until this call has run.
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
        }
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {

        }
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {

        }
        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnUnitDetails_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
