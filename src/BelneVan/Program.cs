using System;
using System.Windows.Forms;

namespace BelneVan
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            // Windows Forms needs the single-threaded apartment set on Main. Both settings must be
            // made before any control is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
            return 0;
        }
    }
}
