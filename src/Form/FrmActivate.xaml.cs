/*
 * Activates the program by checking an entered code against this machine's identifier from
 * UIHelper.MacAddress. The code is accepted only when UIHelper.DecryptMacAddress of it equals the
 * displayed identifier. On success the code and the value 11 are saved to user settings and the
 * program restarts itself. On a mismatch an error is shown and the entry is cleared.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using ZaltaLio.Classes;
using Notification.Wpf;
using Application = System.Windows.Application;

namespace ZaltaLio.Form
{
    /// <summary>
    /// Interaction logic for FrmActivate.xaml
    /// </summary>
    public partial class FrmActivate : Window
    {
        NotificationManager notiman = new NotificationManager();
        public FrmActivate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // BtnSave_Click compares against this box's text, so the value shown here is what a
            // code must decrypt to.
            TxtName.Text = UIHelper.MacAddress();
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
            this.Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (UIHelper.DecryptMacAddress(TxtActCode.Text) == TxtName.Text)
            {
                Properties.Settings.Default.Mac = TxtActCode.Text;
                Properties.Settings.Default.gop = 11;
                TxtActCode.Clear();
                // Saving persists both user-scoped settings, so the restarted process can read
                // them.
                Properties.Settings.Default.Save();
                notiman.Show(title: "Success!", message: "သင့်ကွန်ပျူတာအား မှတ်ပုံတင်ပြီးပါပြီ!", type: NotificationType.Success);

                // When ProcessPath is null, the path falls back to the resource assembly's
                // location. The new process starts before this one shuts down.
                System.Diagnostics.Process.Start(Environment.ProcessPath ?? Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
            else
            {
                notiman.Show(title: "Error!", message: "Activation Code မှားယွင်းနေပါသည်။!", type: NotificationType.Error);
                TxtActCode.Clear();
            }
        }
    }
}
