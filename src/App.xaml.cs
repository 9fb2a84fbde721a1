using System.Windows;

namespace LorneTro
{
    /// <summary>
    /// The application: its resources hold the values the views and OptionsViewModel read by key,
    /// and its start hands the command line to Platform.
    /// </summary>
    public partial class App : Application
    {
        void HandleStartup(object sender, StartupEventArgs e)
        {
            Platform.Startup(e.Args);
        }
    }
}
