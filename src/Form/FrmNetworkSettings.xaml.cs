/*
 * Lets the user view and edit the database connection values kept in the application settings.
 * Window_Loaded copies server address, port, user name, password and database name into the
 * fields, and BtnSave_Click writes them back and persists them.
 */
using Notification.Wpf;
using System;
using System.Windows;
using System.Windows.Input;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmNetworkSettings.xaml
    /// </summary>
    public partial class FrmNetworkSettings : Window
    {
        /// <summary>
        /// Shows the toast notices for the save result; one manager serves the window's whole
        /// lifetime.
        /// </summary>
        NotificationManager notiman = new NotificationManager();

        public FrmNetworkSettings()
        {
            InitializeComponent();
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            TxtSrvName.Text = Properties.Settings.Default.ServerAddress;
            // Port is stored as a number, so it is turned into text here and parsed back on save.
            TxtPort.Text = Properties.Settings.Default.Port.ToString();
            TxtUsrName.Text = Properties.Settings.Default.dbUsrName;
            TxtPassword.Password = Properties.Settings.Default.dbPasswd;
            TxtDBName.Text = Properties.Settings.Default.DBName;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty or non-numeric port is refused before any setting changes.
            if (!int.TryParse(TxtPort.Text, out int port))
            {
                notiman.Show("Error", "Port must be a number!", NotificationType.Error);
                return;
            }
            Properties.Settings.Default.ServerAddress = TxtSrvName.Text;
            Properties.Settings.Default.Port = port;
            Properties.Settings.Default.dbUsrName = TxtUsrName.Text;
            Properties.Settings.Default.dbPasswd = TxtPassword.Password;
            Properties.Settings.Default.DBName = TxtDBName.Text;
            // Save persists the assigned values; without it the changes would last only until the
            // application exits.
            Properties.Settings.Default.Save();

            notiman.Show("Success", "Network Setting has been saved!", NotificationType.Success);
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check; it lets the card
            // act as the window's drag area.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
