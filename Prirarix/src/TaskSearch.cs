/*
 * Lets the user pick an Everhour task and start the timer on it. Loading the form groups
 * Everhour_API.projects by workspace name. Choosing a workspace lists its projects. Choosing a
 * project fetches that project's tasks and shows those that match the search text. Selecting a
 * task shows its project name, and the button or a double-click on the list copies the task id
 * into the current task and resumes the timer. The project list must be loaded before the form
 * opens, and mainWindow must be set because closing the form writes to it.
 */
using Prirarix.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prirarix
{
    public class TaskSearch : Form
    {
        // Referencia a la ventana principal
        public MainWindow mainWindow = null;

        // Controles de la ventana
        private ComboBox workspaceBox;
        private ComboBox projectBox;
        private TextBox searchBox;
        private ListBox taskList;
        private Label projectLabel;
        private Button startButton;
        private IContainer components = null;

        public TaskSearch()
        {
            InitializeComponent();
        }

        // Agrupar los proyectos de Everhour por su espacio de trabajo
        private void TaskSearch_Load(object sender, EventArgs e)
        {
            // Keyed by workspace name: the first project seen for a name creates its Workspace,
            // and later projects are appended in list order.
            Dictionary<string, Workspace> workspaces = new Dictionary<string, Workspace>();
            foreach (Project project in Everhour_API.projects)
            {
                if (!workspaces.ContainsKey(project.workspaceName)) workspaces.Add(project.workspaceName, new Workspace(project.workspaceName));
                workspaces[project.workspaceName].projects.Add(project);
            }

            workspaceBox.Items.Clear();
            foreach (Workspace workspace in workspaces.Values) workspaceBox.Items.Add(workspace);
        }

        private void WorkspaceBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both lists are cleared so that projects and tasks from the previous workspace do not
            // stay visible.
            projectBox.Items.Clear();
            taskList.Items.Clear();

            Workspace workspace = (Workspace)workspaceBox.SelectedItem;
            if (workspace != null) projectBox.Items.AddRange(workspace.projects.ToArray());
        }

        // Cargar las tareas del proyecto elegido
        private async void ProjectBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            Project project = (Project)projectBox.SelectedItem;
            if (project == null) return;

            taskList.Items.Clear();
            // While this awaits, the user may pick another project; FilterTasks reads the current
            // selection afresh, so it lists that project's tasks rather than the ones just
            // fetched.
            await Everhour_API.GetProjectTasks(project);
            FilterTasks();
        }

        // Mostrar solo las tareas cuyo nombre contiene el texto buscado
        private void FilterTasks()
        {
            taskList.Items.Clear();

            Project project = (Project)projectBox.SelectedItem;
            if (project == null) return;

            foreach (Task_Asana task in project.tasks)
            {
                // The match is a case-insensitive substring test, so "bug" matches "Fix Bug list",
                // and an empty search box lists every task.
                if (task.name.IndexOf(searchBox.Text, StringComparison.CurrentCultureIgnoreCase) >= 0) taskList.Items.Add(task);
            }
        }

        private void SearchBox_TextChanged(object sender, EventArgs e)
        {
            FilterTasks();
        }

        private void TaskList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Task_Asana task = (Task_Asana)taskList.SelectedItem;
            // Uses the task's first project, so the task must belong to at least one project.
            projectLabel.Text = task == null ? "" : "Proyecto: " + task.GetProjectName(task.projects[0]);
        }

        // Iniciar el temporizador en la tarea elegida
        private void StartButton_Click(object sender, EventArgs e)
        {
            Task_Asana task = (Task_Asana)taskList.SelectedItem;
            if (task == null) return;

            // Only the id is copied onto the existing current task object; its other fields keep
            // their previous values.
            Everhour_API.currentAsanaTask.id = task.id;
            Everhour_API.ContinueCurrentTime();
            Close();
        }

        // Volver a dejar la ventana principal siempre encima
        private void TaskSearch_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Lets the main window go back to staying on top once this dialog closes.
            mainWindow.pauseTop = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.workspaceBox = new ComboBox();
            this.projectBox = new ComboBox();
            this.searchBox = new TextBox();
            this.taskList = new ListBox();
            this.projectLabel = new Label();
            this.startButton = new Button();
            this.SuspendLayout();
            // 
            // workspaceBox
            // 
            this.workspaceBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.workspaceBox.Location = new Point(12, 12);
            this.workspaceBox.Name = "workspaceBox";
            this.workspaceBox.Size = new Size(176, 21);
            this.workspaceBox.TabIndex = 0;
            this.workspaceBox.SelectedIndexChanged += new EventHandler(this.WorkspaceBox_SelectedIndexChanged);
            // 
            // projectBox
            // 
            this.projectBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.projectBox.Location = new Point(194, 12);
            this.projectBox.Name = "projectBox";
            this.projectBox.Size = new Size(226, 21);
            this.projectBox.TabIndex = 1;
            this.projectBox.SelectedIndexChanged += new EventHandler(this.ProjectBox_SelectedIndexChanged);
            // 
            // searchBox
            // 
            this.searchBox.Location = new Point(12, 42);
            this.searchBox.Name = "searchBox";
            this.searchBox.Size = new Size(408, 20);
            this.searchBox.TabIndex = 2;
            this.searchBox.TextChanged += new EventHandler(this.SearchBox_TextChanged);
            // 
            // taskList
            // 
            this.taskList.Location = new Point(12, 70);
            this.taskList.Name = "taskList";
            this.taskList.Size = new Size(408, 200);
            this.taskList.TabIndex = 3;
            this.taskList.SelectedIndexChanged += new EventHandler(this.TaskList_SelectedIndexChanged);
            this.taskList.DoubleClick += new EventHandler(this.StartButton_Click);
            // 
            // projectLabel
            // 
            this.projectLabel.Location = new Point(12, 282);
            this.projectLabel.Name = "projectLabel";
            this.projectLabel.Size = new Size(300, 20);
            // 
            // startButton
            // 
            this.startButton.Location = new Point(318, 278);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(102, 25);
            this.startButton.TabIndex = 4;
            this.startButton.Text = "Iniciar tarea";
            this.startButton.Click += new EventHandler(this.StartButton_Click);
            // 
            // TaskSearch
            // 
            this.AcceptButton = this.startButton;
            this.ClientSize = new Size(432, 315);
            this.Controls.Add(this.workspaceBox);
            this.Controls.Add(this.projectBox);
            this.Controls.Add(this.searchBox);
            this.Controls.Add(this.taskList);
            this.Controls.Add(this.projectLabel);
            this.Controls.Add(this.startButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskSearch";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Buscar tarea";
            this.Load += new EventHandler(this.TaskSearch_Load);
            this.FormClosed += new FormClosedEventHandler(this.TaskSearch_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
