/*
 * Holds one project's fields and the tasks that belong to it; ToString returns the name, so
 * anywhere a Project is turned into text shows its name.
 */
using System.Collections.Generic;

namespace Prirarix.Classes
{
    public class Project
    {
        public override string ToString()
        {
            return name;
        }

        bool canSyncTasks = false;
        public string id = "";
        public string name = "";
        string createdAt = "";
        int[] users;
        bool foreign = false;
        bool hasWebhook = false;
        string status = "";
        string type = "";
        int client = 0;
        bool editable = true;
        public string workspaceName = "";
        bool favorite = false;

        /// <summary>
        /// Each Project starts with its own empty task list, so callers can add tasks without a
        /// null check.
        /// </summary>
        public List<Task_Asana> tasks = new List<Task_Asana>();
    }
}
