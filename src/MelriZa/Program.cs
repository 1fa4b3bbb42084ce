using System;
using System.Windows.Forms;

namespace MelriZa
{
    static class Program
    {
        /// <summary>
        /// The start: runs the page sequence until a page ends the program.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new appContextDevice());
        }
    }
}
