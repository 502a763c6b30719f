/*
 * Main shell window: a navigation column that toggles between a wide and a narrow layout, and a
 * content area that holds one page at a time. Each navigation handler sets the header text and
 * passes a new page control to UCCall, which replaces whatever was shown before. The supplier page
 * is gated on the role in Variables.usrRole, and closing the window runs a database backup first.
 * A field of animated snowflakes is drawn once, after the snow canvas first gets a real size.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Notification.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZaltaLio.Classes;
using ZaltaLio.Form;
using ZaltaLio.UC;

namespace ZaltaLio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Records which of the two nav layouts is applied, and ToggleNav_Click flips it after
        /// applying the other one; because it starts true, the first click collapses the column.
        /// </summary>
        private bool isNavColumnExpanded = true;
        /// <summary>
        /// One shared Random instance, so successive snowflakes get different sizes, positions and
        /// timings.
        /// </summary>
        private Random _rand = new Random();
        SQLHelper _helper = new SQLHelper();
        /// <summary>
        /// Used by BtnSupplier_Click to show the permission message when the role is not admin.
        /// </summary>
        NotificationManager noman = new NotificationManager();
        public MainWindow()
        {
            InitializeComponent();
            // Snowflake positions use the canvas's ActualWidth and ActualHeight, which are zero
            // until layout runs, so creation waits for the first SizeChanged.
            SnowCanvas.SizeChanged += SnowCanvas_SizeChanged;
        }
        private void SnowCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SnowCanvas.ActualWidth > 0 && SnowCanvas.ActualHeight > 0)
            {
                // Unsubscribing before creating the flakes means only one set is ever added; later
                // resizes keep the flakes and their fall distances unchanged.
                SnowCanvas.SizeChanged -= SnowCanvas_SizeChanged;
                CreateSnowflakes(30);
            }
        }
        /// <summary>
        /// Each flake is a white PackIcon placed at a random X above the top edge, with two endless
        /// animations: Canvas.Top falls through the canvas and Canvas.Left sways.
        /// </summary>
        private void CreateSnowflakes(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Random.Next excludes its upper bound, so width and height each fall in 12 to 23
                // and are picked independently; opacity is between 0.4 and just under 1.0.
                var snowflake = new PackIcon
                {
                    Kind = PackIconKind.Snowflake,
                    Width = _rand.Next(12, 24),
                    Height = _rand.Next(12, 24),
                    Foreground = Brushes.White,
                    Opacity = _rand.NextDouble() * 0.6 + 0.4
                };

                double startX = _rand.NextDouble() * SnowCanvas.ActualWidth;
                // Starting 30 above the top and ending 30 below the bottom keeps a flake (at most
                // 23 tall) out of view at the moment its loop restarts.
                double startY = -30;
                double endY = SnowCanvas.ActualHeight + 30;

                Canvas.SetLeft(snowflake, startX);
                Canvas.SetTop(snowflake, startY);
                SnowCanvas.Children.Add(snowflake);

                // For a canvas 400 tall, a flake falls from -30 to 430, which is 460 units; with a
                // 20-second duration that is 23 units per second. Duration is a whole number from
                // 15 to 29 seconds, and BeginTime delays each flake by 0 to 5 seconds so they do
                // not all start together.
                var fallAnim = new DoubleAnimation
                {
                    From = startY,
                    To = endY,
                    Duration = TimeSpan.FromSeconds(_rand.Next(15, 30)),
                    RepeatBehavior = RepeatBehavior.Forever,
                    BeginTime = TimeSpan.FromSeconds(_rand.NextDouble() * 5)
                };

                // The offset is -20 to 19 and AutoReverse sends the flake back, so with startX 100
                // and offset 15 it moves 100 to 115 and back to 100. It has no BeginTime, so the
                // sway starts at once even while the fall is still delayed.
                var swayAnim = new DoubleAnimation
                {
                    From = startX,
                    To = startX + _rand.Next(-20, 20),
                    Duration = fallAnim.Duration,
                    RepeatBehavior = RepeatBehavior.Forever,
                    AutoReverse = true
                };

                // These animations override the SetLeft and SetTop values above; a flake rests at
                // its start position until its fall BeginTime passes.
                snowflake.BeginAnimation(Canvas.TopProperty, fallAnim);
                snowflake.BeginAnimation(Canvas.LeftProperty, swayAnim);
            }
        }

        private void ToggleNav_Click(object sender, RoutedEventArgs e)
        {
            if (isNavColumnExpanded)
            {
                CollapseNav();
                isNavColumnExpanded = false;
            }
            else
            {
                ExpandNav();
                isNavColumnExpanded = true;
            }
        }

        /// <summary>
        /// Widens the nav column and opens the label columns to 140; ExpandNav and CollapseNav must
        /// list the same columns, or any column missing from one keeps its old width after a
        /// toggle.
        /// </summary>
        private void ExpandNav()
        {
            NavColumn.Width = new GridLength(210); // Expanded width
            ColHomePage.Width = new GridLength(140); // Show icons
            ColSale.Width = new GridLength(140); // Show icons
            ColProduct.Width = new GridLength(140); // Show icons
            ColPurchase.Width = new GridLength(140); // Show icons
            ColCustomers.Width = new GridLength(140); // Show icons
            ColSuppliers.Width = new GridLength(140); // Show icons
            ColExpenses.Width = new GridLength(140); // Show icons
            ColReturns.Width = new GridLength(140); // Show icons
            ColumnReports.Width = new GridLength(140); // Show icons
            ColBarcode.Width = new GridLength(140);
            ColSettings.Width = new GridLength(140); // Show icons
            ColLogOut.Width = new GridLength(140); // Show icons
            ImgLogo.Width = 100;
            ImgLogo.Margin = new Thickness(15);
        }

        private void CollapseNav()
        {
            // At 50 only the icon part fits, so setting every label column to zero width keeps
            // them from spilling into the narrow column.
            NavColumn.Width = new GridLength(50); // Collapsed width
            ColHomePage.Width = new GridLength(0); // Hide icons
            ColSale.Width = new GridLength(0); // Hide icons
            ColProduct.Width = new GridLength(0); // Hide icons
            ColPurchase.Width = new GridLength(0); // Hide icons
            ColCustomers.Width = new GridLength(0); // Hide icons
            ColSuppliers.Width = new GridLength(0);// Hide icons
            ColExpenses.Width = new GridLength(0); // Hide icons
            ColReturns.Width = new GridLength(0); // Hide icons
            ColumnReports.Width = new GridLength(0); // Hide icons
            ColBarcode.Width = new GridLength(0); // Hide icons
            ColSettings.Width = new GridLength(0); // Hide icons
            ColLogOut.Width = new GridLength(0); // Hide icons
            ImgLogo.Width = 40;
            ImgLogo.Margin = new Thickness(2);
           
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var confirmResult = MessageBox.Show("Are you sure you want to Close?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirmResult == MessageBoxResult.Yes)
            {
                // The backup runs before Close and finishes first; choosing No skips both the
                // backup and the close.
                SQLHelper.BackupDatabase();
                this.Close();
            }
        }

        /// <summary>
        /// Clearing before adding keeps exactly one page in the container. Since every handler
        /// builds a new control, any unsaved state on the previous page is discarded.
        /// </summary>
        void UCCall(UserControl uc)
        {
            ContainerPnl.Children.Clear();
            ContainerPnl.Children.Add(uc);
        }

        private void BtnProducts_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "ကုန်ပစ္စည်းများ";

            UCProducts p = new UCProducts();
            UCCall(p);
        }


        private void BtnSupplier_Click(object sender, RoutedEventArgs e)
        {
            // The comparison is exact and case-sensitive, so only the string "admin" opens the
            // page; any other role only gets the notification and the current page stays in place.
            if (Variables.usrRole != "admin")
            {
                noman.Show("Error", "ယခုအကောင့်ဖြင့် အသုံးပြုခွင့်မရှိပါ");

            }
            else
            {
                TxtHeader.Content = "တင်သွင်းသူများ";
                UCSupplier p = new UCSupplier();
                UCCall(p);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Falls back to "Unknown Version" when the assembly has no version.
            TxtAppVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown Version";
            // User and role are read once, at load; later changes to Variables do not update these
            // labels.
            TxtCurUser.Text = Variables.CurUser;
            TxtCurRole.Text = Variables.usrRole;
            // On startup the window opens the same home page that BtnHome_Click shows.
            TxtHeader.Content = "မူလစာမျက်နှာ";
            UCHome home = new UCHome();
            UCCall(home);
        }

        private void BtnPurchase_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "ဝယ်ယူခြင်းများ";
            UCPurchase p = new UCPurchase();
            UCCall(p);
        }

        private void BtnSales_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "အရောင်းစာမျက်နှာ";

            UCSalesNew s = new UCSalesNew();
            UCCall(s);
        }

        private void BtnCustomer_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "ဝယ်ယူသူများ";
            UCCustomer c = new UCCustomer();
            UCCall(c);
        }

        private void BtnReports_Checked(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "အစီရင်ခံစာများ";
            UCReport r = new UCReport();
            UCCall(r);
        }

        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "အပြင်အဆင်များ";
            NewSettings set = new NewSettings();
            UCCall(set);
        }

        private void BtnHome_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "မူလစာမျက်နှာ";
            UCHome home = new UCHome();
            UCCall(home);
        }

        private void BtnExpense_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "အသုံးစရိတ်များ";
            UCExpense exp = new UCExpense();
            UCCall(exp);
        }

        private void BtnProfile_MouseDown(object sender, MouseButtonEventArgs e)
        {
            

        }

        /// <summary>
        /// This goes back to the login form. Unlike BtnClose_Click, it does not call
        /// BackupDatabase first.
        /// </summary>
        private void BtnLogOut_Checked(object sender, RoutedEventArgs e)
        {
            var confirmResult = MessageBox.Show("ထွက်တော့မှာသေချာပါသလား?", "Log Out!", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirmResult == MessageBoxResult.Yes)
            {
                // The login form is shown before this window closes, so a window is on screen
                // throughout the change.
                FrmLogin frmLogin = new FrmLogin();
                frmLogin.Show();
                this.Close();
            }
        }

        private void BtnBarcode_Checked(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "Barcode Print ထုတ်ရန်";
            UCBarcode r = new UCBarcode();
            UCCall(r);
        }

        private void BtnReturn_Checked(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "ပစ္စည်းပြန်သွင်း/ပြန်ပို့ခြင်းများ";
            UCReturn r = new UCReturn();
            UCCall(r);
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only minimizes; the current page and nav state are kept when the window is restored.
            this.WindowState = WindowState.Minimized;
        }

        private void BtnBundles_Click(object sender, RoutedEventArgs e)
        {
            TxtHeader.Content = "ကုန်ပစ္စည်းတွဲများ";
            UCBundles r = new UCBundles();
            UCCall(r);
        }
    }
}
