using System;
using System.Windows;

namespace StreamTunePro
{
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }
    }
}
