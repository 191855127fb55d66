// Example (not project code): does the start-screen host's part for the CPU widget and no more.
// WPF, so it runs on Windows only.
using System;
using System.IO;
using System.Windows;
using Newgen.Base;
using VELVIRIO;

namespace WidgetHostExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            E.Language = "en-US";
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.xml");
            var settings = File.Exists(path) ? XmlSerializable.Load<Settings>(path) : new Settings();

            var widget = new WidgetControl();
            widget.Load();
            var window = new Window { Title = "CPU", Width = 240, Height = 160, Content = widget };
            window.Closing += (sender, e) =>
            {
                widget.Unload();
                settings.Save(path);
            };
            new Application().Run(window);
        }
    }
}
