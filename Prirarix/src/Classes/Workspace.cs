/*
 * Groups projects under a workspace name; the constructor starts an empty project list and
 * ToString returns the name.
 */
using System.Collections.Generic;

namespace Prirarix.Classes
{
    class Workspace
    {
        public override string ToString()
        {
            return name;
        }

        public string name;
        public  List<Project> projects;

        public Workspace(string name)
        {
            this.name = name;
            this.projects = new List<Project>();
        }
    }
}
