using System.Collections.Generic;

namespace Prirarix.Classes
{
    /// <summary>
    /// Tareas recientes que se guardan en recentTasks.bin, la mas reciente al final.
    /// </summary>
    public class RecentTasks
    {
        public List<Task_Asana> taskList = new List<Task_Asana>();
    }
}
