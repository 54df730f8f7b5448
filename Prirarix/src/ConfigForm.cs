/*
 * Edits the shared static MainWindow.config through a fixed dialog. Loading copies each setting
 * into its control, and the check boxes map to the strings "true" and "false". Saving trims the
 * text fields, writes everything back, and adds or removes the Windows autostart entry. It then
 * persists the config through the main window and reloads the Everhour profile and projects when
 * an API key is set. The mainWindow field starts as null and must be set before Save or Clear is
 * clicked.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prirarix
{
    public class ConfigForm : Form
    {
        // Referencia a la ventana principal
        public MainWindow mainWindow = null;

        // Clave del registro con los programas que arrancan con Windows
        private const string runKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        // Controles de la ventana
        private Label apiKeyLabel;
        private TextBox apiKeyBox;
        private Label desktimeKeyLabel;
        private TextBox desktimeKeyBox;
        private Label idleTimeLabel;
        private TextBox idleTimeBox;
        private Label maxTasksLabel;
        private TextBox maxTasksBox;
        private CheckBox startWithWindowsCheck;
        private CheckBox showTotalTimeCheck;
        private CheckBox useBlockEventCheck;
        private Button saveButton;
        private Button clearButton;
        private IContainer components = null;

        public ConfigForm()
        {
            InitializeComponent();
        }

        // Rellenar los campos con la configuracion actual
        private void ConfigForm_Load(object sender, EventArgs e)
        {
            apiKeyBox.Text = MainWindow.config.api_key;
            desktimeKeyBox.Text = MainWindow.config.api_key_desktime;
            idleTimeBox.Text = MainWindow.config.idleTime;
            maxTasksBox.Text = MainWindow.config.maxTasks;
            // Only the exact lowercase string "true" checks the box, so a stored "True" shows as
            // unchecked.
            startWithWindowsCheck.Checked = MainWindow.config.startWithWindows == "true";
            showTotalTimeCheck.Checked = MainWindow.config.showTotalTime == "true";
            useBlockEventCheck.Checked = MainWindow.config.useBlockEvent == "true";
        }

        // Guardar la configuracion
        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Trim strips spaces left by pasting. The idle-time and task-count fields are stored
            // as text with no number check here.
            MainWindow.config.api_key = apiKeyBox.Text.Trim();
            MainWindow.config.api_key_desktime = desktimeKeyBox.Text.Trim();
            MainWindow.config.idleTime = idleTimeBox.Text.Trim();
            MainWindow.config.maxTasks = maxTasksBox.Text.Trim();
            MainWindow.config.startWithWindows = startWithWindowsCheck.Checked ? "true" : "false";
            MainWindow.config.showTotalTime = showTotalTimeCheck.Checked ? "true" : "false";
            MainWindow.config.useBlockEvent = useBlockEventCheck.Checked ? "true" : "false";

            // Arrancar o no Prirarix con Windows
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(runKey))
            {
                // The value is named after the app and holds the current executable path, so if
                // the program is moved, saving again updates the autostart path. DeleteValue with
                // false does not throw when the value is absent.
                if (startWithWindowsCheck.Checked) run.SetValue(MainWindow.AppName, Application.ExecutablePath);
                else run.DeleteValue(MainWindow.AppName, false);
            }

            // Runs after every config field has been assigned, so the saved file holds the new
            // values.
            mainWindow.SaveConfig();
            Utils.WriteLine("Configuracion guardada", LogType.log);

            // A key that was only spaces is empty after Trim, so it skips the profile reload.
            if (!string.IsNullOrEmpty(MainWindow.config.api_key)) mainWindow.GetProfileAndProjects();

            Close();
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            // Clears the recent tasks right away, whether or not the form is later saved.
            mainWindow.ClearRecentTasks();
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
            this.apiKeyLabel = new Label();
            this.apiKeyBox = new TextBox();
            this.desktimeKeyLabel = new Label();
            this.desktimeKeyBox = new TextBox();
            this.idleTimeLabel = new Label();
            this.idleTimeBox = new TextBox();
            this.maxTasksLabel = new Label();
            this.maxTasksBox = new TextBox();
            this.startWithWindowsCheck = new CheckBox();
            this.showTotalTimeCheck = new CheckBox();
            this.useBlockEventCheck = new CheckBox();
            this.saveButton = new Button();
            this.clearButton = new Button();
            this.SuspendLayout();
            // 
            // apiKeyLabel
            // 
            this.apiKeyLabel.Location = new Point(12, 15);
            this.apiKeyLabel.Name = "apiKeyLabel";
            this.apiKeyLabel.Size = new Size(160, 20);
            this.apiKeyLabel.Text = "API Key de Everhour";
            // 
            // apiKeyBox
            // 
            this.apiKeyBox.Location = new Point(178, 12);
            this.apiKeyBox.Name = "apiKeyBox";
            this.apiKeyBox.Size = new Size(230, 20);
            this.apiKeyBox.TabIndex = 0;
            // 
            // desktimeKeyLabel
            // 
            this.desktimeKeyLabel.Location = new Point(12, 45);
            this.desktimeKeyLabel.Name = "desktimeKeyLabel";
            this.desktimeKeyLabel.Size = new Size(160, 20);
            this.desktimeKeyLabel.Text = "API Key de Desktime";
            // 
            // desktimeKeyBox
            // 
            this.desktimeKeyBox.Location = new Point(178, 42);
            this.desktimeKeyBox.Name = "desktimeKeyBox";
            this.desktimeKeyBox.Size = new Size(230, 20);
            this.desktimeKeyBox.TabIndex = 1;
            // 
            // idleTimeLabel
            // 
            this.idleTimeLabel.Location = new Point(12, 75);
            this.idleTimeLabel.Name = "idleTimeLabel";
            this.idleTimeLabel.Size = new Size(160, 20);
            this.idleTimeLabel.Text = "Minutos de inactividad";
            // 
            // idleTimeBox
            // 
            this.idleTimeBox.Location = new Point(178, 72);
            this.idleTimeBox.Name = "idleTimeBox";
            this.idleTimeBox.Size = new Size(60, 20);
            this.idleTimeBox.TabIndex = 2;
            // 
            // maxTasksLabel
            // 
            this.maxTasksLabel.Location = new Point(12, 105);
            this.maxTasksLabel.Name = "maxTasksLabel";
            this.maxTasksLabel.Size = new Size(160, 20);
            this.maxTasksLabel.Text = "Tareas recientes";
            // 
            // maxTasksBox
            // 
            this.maxTasksBox.Location = new Point(178, 102);
            this.maxTasksBox.Name = "maxTasksBox";
            this.maxTasksBox.Size = new Size(60, 20);
            this.maxTasksBox.TabIndex = 3;
            // 
            // startWithWindowsCheck
            // 
            this.startWithWindowsCheck.Location = new Point(12, 132);
            this.startWithWindowsCheck.Name = "startWithWindowsCheck";
            this.startWithWindowsCheck.Size = new Size(396, 24);
            this.startWithWindowsCheck.TabIndex = 4;
            this.startWithWindowsCheck.Text = "Iniciar con Windows";
            // 
            // showTotalTimeCheck
            // 
            this.showTotalTimeCheck.Location = new Point(12, 158);
            this.showTotalTimeCheck.Name = "showTotalTimeCheck";
            this.showTotalTimeCheck.Size = new Size(396, 24);
            this.showTotalTimeCheck.TabIndex = 5;
            this.showTotalTimeCheck.Text = "Mostrar el tiempo total del dia";
            // 
            // useBlockEventCheck
            // 
            this.useBlockEventCheck.Location = new Point(12, 184);
            this.useBlockEventCheck.Name = "useBlockEventCheck";
            this.useBlockEventCheck.Size = new Size(396, 24);
            this.useBlockEventCheck.TabIndex = 6;
            this.useBlockEventCheck.Text = "Detener el temporizador al bloquear la sesion";
            // 
            // saveButton
            // 
            this.saveButton.Location = new Point(333, 218);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new Size(75, 25);
            this.saveButton.TabIndex = 7;
            this.saveButton.Text = "Guardar";
            this.saveButton.Click += new EventHandler(this.SaveButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.Location = new Point(12, 218);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new Size(200, 25);
            this.clearButton.TabIndex = 8;
            this.clearButton.Text = "Limpiar tareas recientes";
            this.clearButton.Click += new EventHandler(this.ClearButton_Click);
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.saveButton;
            this.ClientSize = new Size(420, 255);
            this.Controls.Add(this.apiKeyLabel);
            this.Controls.Add(this.apiKeyBox);
            this.Controls.Add(this.desktimeKeyLabel);
            this.Controls.Add(this.desktimeKeyBox);
            this.Controls.Add(this.idleTimeLabel);
            this.Controls.Add(this.idleTimeBox);
            this.Controls.Add(this.maxTasksLabel);
            this.Controls.Add(this.maxTasksBox);
            this.Controls.Add(this.startWithWindowsCheck);
            this.Controls.Add(this.showTotalTimeCheck);
            this.Controls.Add(this.useBlockEventCheck);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.clearButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Configuración de Prirarix";
            this.TopMost = true;
            this.Load += new EventHandler(this.ConfigForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
