using System.Windows;

namespace BrimeLor
{
    /// <summary>
    /// The application: starts MainWindow, which publishes its Core here for the parts that
    /// reach it through Application.Current.
    /// </summary>
    public partial class App : Application
    {
        public Core TheCore { get; set; }
    }
}
