using System.Windows;
using System.Windows.Threading;

namespace BrimeLor
{
    /// <summary>
    /// The application: starts MainWindow, which publishes its Core here for the parts that
    /// reach it through Application.Current.
    /// </summary>
    public partial class App : Application
    {
        public Core TheCore { get; set; }

        // An error that reaches the dispatcher, such as a dead DLL link found by the timer, is
        // shown to the user and the program goes on.
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message);
            e.Handled = true;
        }
    }
}
