/*
 * A menu item that also carries a related task object.
 */
using Prirarix.Classes;
using System.Windows.Forms;

namespace Prirarix
{
    public class ToolMenuStripSpecial : ToolStripMenuItem
    {
        /// <summary>
        /// Stays null unless a caller assigns it.
        /// </summary>
        public Task_Asana relatedTask;
    }
}
