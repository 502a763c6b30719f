/*
 * Splash window that checks for a newer build before showing the login form. On load it reads a
 * version text from the configured update server and compares it with the running assembly's
 * version. If a newer version exists and the user accepts, it downloads an installer to the temp
 * folder, launches it and shuts the application down. A declined update, a check that finds
 * nothing, a ten-second timeout or a failed download all lead to the login form.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using ZaltaLio.Classes;


namespace ZaltaLio.Form
{
    public partial class FrmSplashScreen : Window
    {
        /// <summary>
        /// Plain string concatenation, so UpdateServer must already end with a path separator.
        /// GetUpdateUrl below builds URLs the same way.
        /// </summary>
        private static string VersionFileUrl => Properties.Settings.Default.UpdateServer + "version.txt";
        public class UpdateChecker
        {
            public string GetUpdateUrl(string fileName)
            {
                string baseUrl = Properties.Settings.Default.UpdateServer;
                return baseUrl + fileName;
            }
        }

        private string CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown Version";

        public FrmSplashScreen()
        {
            InitializeComponent();
            TxtVersions.Text = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown Version";
        }

        public async Task<bool> IsUpdateAvailable()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string latestVersion = await client.GetStringAsync(VersionFileUrl);
                    if (Version.TryParse(latestVersion.Trim(), out Version latestParsed) && Version.TryParse(CurrentVersion, out Version currentParsed))
                    {
                        return latestParsed > currentParsed;
                    }
                    return string.Compare(latestVersion.Trim(), CurrentVersion, StringComparison.OrdinalIgnoreCase) > 0;
                }
            }
            catch { return false; }
        }



        public async Task CheckUpdate()
        {
            int timeoutMilliseconds = 10000; // 10 seconds timeout
            var updateCheckTask = IsUpdateAvailable();
            // If the delay finishes first, the result is treated as "no update" and the check task
            // is left to finish unobserved.
            var completedTask = await Task.WhenAny(updateCheckTask, Task.Delay(timeoutMilliseconds));

            bool isUpdateAvailable = completedTask == updateCheckTask && await updateCheckTask;

            if (isUpdateAvailable)
            {
                MessageBoxResult result = MessageBox.Show(
                    "A new version of the application is available. Do you want to update now?",
                    "Update Available",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    await DownloadAndInstallUpdate();
                }
                else
                {
                    OpenLoginScreen();
                }
            }
            else
            {
                TxtStatus.Text = "ဗားရှင်းအသစ်မရှိသေးပါ";
                OpenLoginScreen();
            }
        }

        /// <summary>
        /// The splash closes first, and the login form is then shown modally.
        /// </summary>
        private void OpenLoginScreen()
        {
            FrmLogin frmLogin = new FrmLogin();
            Close();
            frmLogin.ShowDialog();
        }

        private async Task DownloadAndInstallUpdate()
        {
            string fileName = "Versa Installer.msi";
            UpdateChecker updateChecker = new UpdateChecker();
            string updateUrl = updateChecker.GetUpdateUrl(fileName);
            // A fixed file name in the temp folder. FileMode.Create overwrites any earlier
            // download.
            string localFilePath = Path.Combine(Path.GetTempPath(), fileName);

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                TxtStatus.Text = "ဗားရှင်းအသစ်ကိုဒေါင်းလုပ်ချနေသည်...";

                using (var client = new HttpClient())
                using (var response = await client.GetAsync(updateUrl))
                {
                    response.EnsureSuccessStatusCode();

                    using (var fs = new FileStream(localFilePath, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fs);
                    }
                }

                TxtStatus.Text = "Download complete. Launching the installer...";

                // UseShellExecute lets Windows open the .msi through its associated handler. The
                // application then shuts down.
                Process.Start(new ProcessStartInfo
                {
                    FileName = localFilePath,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetTempPath() // Ensure correct working directory
                });
                
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // On any failure the user sees the error message and continues to the login form.
                // The finally block clears the wait cursor in every case.
                TxtStatus.Text = "Failed to download the update.";
                MessageBox.Show("Failed to download and install the update: " + ex.Message);
                Mouse.OverrideCursor = null;
                OpenLoginScreen();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Starts the update check as soon as the splash is displayed.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await CheckUpdate();
        }
    }
}
