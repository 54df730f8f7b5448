/*
 * Holds one task's fields and can turn a project id into a project name by searching the project
 * list kept on Everhour_API.
 */
using System;

namespace Prirarix.Classes
{
    [Serializable]
    /// <summary>
    /// Representa una tarea de Asana.
    /// </summary>
    public class Task_Asana
    {
        public override string ToString()
        {
            return name;
        }

        public string[] projects;
        public string id = "";
        public string name = "";
        string url = "";
        public string type = "";
        public string createdAt;
        public string iteration = "";
        public string status = "";
        string[] labels;

        /// <summary>
        /// Walks the list in order and returns the name of the first project whose id equals the
        /// given string; with no match or an empty list, it returns "No encontrado".
        /// </summary>
        public string GetProjectName(string project)
        {
            foreach(Project f in Everhour_API.projects)
            {
                if (f.id == project) return f.name;
            }
            return "No encontrado";
        }
    }
}
