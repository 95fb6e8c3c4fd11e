using System;
using System.IO;
using System.Windows;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The settings files, Scenarios\save.xml, Web and Sounds are read by relative path, so
            // they are found beside the program whatever folder it was started from.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            base.OnStartup(e);
        }
    }
}
