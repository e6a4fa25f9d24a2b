using System.Windows;

namespace TAC_PC_UI
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            StartupUri = null; // there is no MainWindow.xaml: the window is built in code
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
