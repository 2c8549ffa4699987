/*
 * Turns on visual styles, then runs FormMALMain as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace MapAuthLoader
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMALMain());
        }
    }
}
