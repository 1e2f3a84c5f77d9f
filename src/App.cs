/*
 * Starts the WPF application on an STA thread and runs it with a new MainWindow after setting
 * invariant number formatting.
 */
using System;
using System.Globalization;
using System.Windows;

namespace StreamTunePro
{
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            // Threads without a culture of their own then format numbers invariantly, so decimals
            // print with a dot.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            new Application().Run(new MainWindow());
        }
    }
}
