using System;
using System.Windows.Forms;

namespace Prirarix
{
    static class Program
    {
        /// <summary>
        /// Punto de entrada de la aplicacion: abre la barra principal.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainWindow());
        }
    }
}
