/*
 * Starts the WPF application: Main creates App, sets MainWindow.xaml as the startup window, and
 * then runs the message loop.
 */
using System;
using System.Windows;

namespace MoneroCustomWallet
{
    /// <summary>
    /// Application entry point
    /// </summary>
    public class App : Application
    {
        public void InitializeComponent()
        {
            this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }
        
        [STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
