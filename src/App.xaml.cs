using System.Windows;

namespace ZaltaLio
{
    /// <summary>
    /// Interaction logic for App.xaml. The program starts at FrmSplashScreen (StartupUri).
    /// </summary>
    public partial class App : Application
    {
    }
}
