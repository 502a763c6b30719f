using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ZaltaLio.Classes;

namespace ZaltaLio.Form
{
    /// <summary>
    /// The login. Shown by FrmSplashScreen (ShowDialog) and by MainWindow's log-out (Show).
    /// On success it fills Variables, opens MainWindow and closes itself; closing it without
    /// logging in leaves no window, which ends the program.
    /// </summary>
    public partial class FrmLogin : Window
    {
        public FrmLogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TxtUserName.Focus();
        }

        private void Card_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>Lowercase hex SHA-256 of the UTF-8 password, as stored in users.password_hash.</summary>
        internal static string HashPassword(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).ToLowerInvariant();
        }

        private void ShowError(string message)
        {
            TxtError.Text = message;
            TxtError.Visibility = Visibility.Visible;
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtUserName.Text.Trim();
            string password = TxtPassword.Password;

            if (name.Length == 0 || password.Length == 0)
            {
                ShowError("User name and password are required.");
                (name.Length == 0 ? (IInputElement)TxtUserName : TxtPassword).Focus();
                return;
            }

            DataTable dt;
            try
            {
                dt = SQLHelper.ExecuteDataTable(
                    "SELECT user_id, username, role FROM users WHERE username = @username AND password_hash = @password",
                    new[] { "@username", "@password" },
                    new object[] { name, HashPassword(password) });
            }
            catch (Exception ex)
            {
                // The login is the only window before the main window, so the database server
                // can be set from here when the connection fails.
                MessageBoxResult answer = MessageBox.Show(this,
                    "Cannot connect to the database:\n" + ex.Message + "\n\nOpen the network settings?",
                    "Connection Error", MessageBoxButton.YesNo, MessageBoxImage.Error);
                if (answer == MessageBoxResult.Yes)
                {
                    new FrmNetworkSettings { Owner = this }.ShowDialog();
                }
                return;
            }

            if (dt.Rows.Count == 0)
            {
                ShowError("Wrong user name or password.");
                TxtPassword.Clear();
                TxtPassword.Focus();
                return;
            }

            DataRow row = dt.Rows[0];
            Variables.CurUser = row["username"].ToString();
            Variables.usrRole = row["role"].ToString();
            Variables.userID = Convert.ToInt32(row["user_id"]);

            new MainWindow().Show();
            Close();
        }
    }
}
