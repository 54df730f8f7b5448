/*
 * Runs a small, borderless, always-on-top bar (344x32 pixels) that shows the current task name and
 * time and hosts a context menu for the timer, settings, recent tasks, task search, time charts
 * and closing. On load it reads config.json and recentTasks.bin from the executable's folder and
 * then starts four endless loops without awaiting them: one re-asserts TopMost, one polls user
 * idle time to stop or resume the timer through Everhour_API, one recomputes the previous workday
 * through mysql and Desktime_API, and one checks for a newer version. Windows session events also
 * stop or resume the timer. The static config, the static fields of Everhour_API and the mysql
 * field are shared by these loops. The idle loop is the only place that creates mysql, so
 * previous-day updates fail and are retried until it exists.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Syroot.Windows.IO;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace Prirarix
{
    public class MainWindow : Form
    {
        // Referencia a la propia ventana principal
        public static MainWindow selfReference = null;

        // Configuracion de la aplicacion
        public static Config config = null;

        // Formulario de busqueda de tareas
        TaskSearch taskForm = null;

        // Formulario de tiempos
        Forms.TimeCharts timeLineForm = null;

        // Formulario cuando se le da a cerrar prirarix
        CloseWarning close = null;
        /// <summary>
        /// When true, SetTopMost stops forcing TopMost so that another window can stay in front. It
        /// is set to true when the task search or time chart form is opened.
        /// </summary>
        public bool pauseTop = false;

        // Tareas recientes
        public Classes.RecentTasks recentTasks = new Classes.RecentTasks();
 
        /// <summary>
        /// WM_NCLBUTTONDOWN sent with HT_CAPTION makes Windows act as if the left button were
        /// pressed on a title bar. Windows then runs its own window drag, which lets this
        /// borderless form be moved.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        // Funciones necesarias para mover la ventana principal por la pantalla con la caja blanca
        [DllImportAttribute("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();

        // Estructura que hay que usar para detectar el tiempo en idle
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        /// <summary>
        /// The field layout must match the Win32 LASTINPUTINFO struct. cbSize has to be filled in
        /// before the call, and dwTime receives the tick count of the last keyboard or mouse input.
        /// </summary>
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        // Tip que se muestra al pasar el raton por el icono de configuracion
        public ToolTip tip = new ToolTip();

        // Controles de la ventana
        private Label taskTime;
        private PictureBox moveBox;
        private PictureBox configIcon;
        private Label taskName;
        private ContextMenuStrip configStrip;
        private ToolStripMenuItem configurarAPIToolStripMenuItem;
        private ToolStripMenuItem renaudarTemporizadorToolStripMenuItem;
        private ToolStripMenuItem detenerTemporizadorToolStripMenuItem;
        private ToolStripMenuItem cerrarToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem tareasToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private PictureBox loading;
        private PictureBox updateIcon;
        private ToolStripMenuItem tareasRecientesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem timelineToolStripMenuItem;
        private IContainer components = null;

        /// <summary>
        /// InitializeComponent must run first so the controls exist before Everhour_API can call
        /// back into this form. A failed library download is only logged and does not stop the
        /// window from opening.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Everhour_API.mainWindow = this;
            try { DownloadDLLS(); }
            catch (Exception e) { Utils.WriteLine("No se pudieron descargar las librerias de Prirarix " + e?.ToString(), LogType.warning); }
            selfReference = this;
        }

        // Editar algunas propiedades de la ventana antes de que se cargue definitivamente
        private void MainWindow_LoadAsync(object sender, EventArgs e)
        {
            // dayDatas starts with one entry keyed by the load day. A second Add with the same key
            // would throw, so this runs once per window.
            currentDay = DateTime.Today;

            dayDatas.Add(DateTime.Today, new Classes.DayData());

            TopMost = true;
            SetStatus("Conectando, ¡espera!");

            // LoadConfig must run before the loops below because they read config at once.
            // LoadConfig also moves the window to its saved position.
            LoadConfig();
            LoadRecentTasks();

            // Both timer items stay disabled until something calls
            // SetRenaudarTemporizadorToolStripMenuItem or SetDetenerTemporizadorToolStripMenuItem.
            renaudarTemporizadorToolStripMenuItem.Enabled = false;
            detenerTemporizadorToolStripMenuItem.Enabled = false;

            // None of these tasks is awaited. Load runs on the UI thread, so each loop resumes
            // there after its delays and can touch controls directly.
            Task toptask = Everhour_API.GetCurrentTaskTimeAsync();
            Task topmost = SetTopMost();
            Task time = GetIdleTimeAsync();
            Task updatePrevious = UpdatePreviousDayAsync();

            Process.GetCurrentProcess().Exited += Process_Exited;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;

            // Profile and projects are requested only when an API key is configured; otherwise the
            // bar stays without them.
            if (!string.IsNullOrEmpty(Config.self.api_key)) GetProfileAndProjects();

            Task checkUpdates = CheckUpdates();
        }

        public void GetProfileAndProjects()
        {
            Task p = Everhour_API.GetProfile();
            Task r = Everhour_API.GetProjects();
        }

        public Classes.MySQL_Parser mysql;
        public Classes.User myUser;
        public Classes.Schedule mySchedule;
        public DateTime currentDay;
        public Dictionary<DateTime, Classes.DayData> dayDatas = new Dictionary<DateTime, Classes.DayData>();
        /// <summary>
        /// The folder is the executable path cut before its last separator, so
        /// "C:\Apps\Prirarix.exe" gives "C:\Apps". When config.json is missing, SaveConfig creates
        /// a default Config and writes it using the current window location. SetDesktopLocation
        /// then raises LocationChanged, which saves the file again.
        /// </summary>
        public void LoadConfig()
        {
            Utils.WriteLine("Cargando configuracion", LogType.log);
            // Buscar el archivo de configuracion e instanciar el objeto 
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));

            // Intenta abrir el archivo para cargar la configuracion
            if (File.Exists(path + "/config.json")) config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(path + "/config.json"));
            else SaveConfig(); // Si no existe se instancia el objeto y se guarda la configuración

            SetDesktopLocation(config.x_window_position, config.y_window_position);
        }

        // Funcion para guardar la configuracion de la aplicacion
        public void SaveConfig()
        {
            // Si la instancia esta vacia se vuelve a crear
            if (config == null) config = new Config();

            // Guardar la posicion de la ventana en la configuracion
            config.x_window_position = Location.X;
            // SaveConfig runs on every LocationChanged, so dragging the window rewrites
            // config.json at each step with the latest X and Y.
            config.y_window_position = Location.Y;

            // Convertir la clase config a json
            var json = JsonConvert.SerializeObject(config);

            // Guardar el fichero de configuracion
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));
            File.WriteAllText(path + "/config.json", json);
        }

        /// <summary>
        /// 
        /// Tareas recientes serializables
        /// 
        /// </summary>

        // Load tasks
        public void LoadRecentTasks()
        {
            // The ".bin" file actually holds JSON text. If it deserializes to null, the existing
            // list is kept. Any read or parse error is only logged, and the list is left as it
            // was.
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));

            try
            {
                if (File.Exists(path + "/recentTasks.bin"))
                {
                    recentTasks = JsonConvert.DeserializeObject<Classes.RecentTasks>(File.ReadAllText(path + "/recentTasks.bin")) ?? recentTasks;
                    UpdateRecentTasks();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLine("No se pudieron cargar las tareas recientes: " + e?.ToString(), LogType.warning);
            }
        }

        // Save tasks
        public void SaveRecentTasks()
        {
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));

            try
            {
                // The file is written before the menu is rebuilt. If the write fails, the menu is
                // not refreshed, and the error is only logged.
                File.WriteAllText(path + "/recentTasks.bin", JsonConvert.SerializeObject(this.recentTasks));

                UpdateRecentTasks();
            }
            catch (Exception e)
            {
                Utils.WriteLine("No se pudieron guardar las tareas recientes: " + e?.ToString(), LogType.warning);
            }
        }

        // Limpiar tareas recientes
        public void ClearRecentTasks()
        {
            // Deletes the file and empties the in-memory list, then rebuilds the menu, which
            // disables it because the list is now empty.
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));
            if (File.Exists(path + "/recentTasks.bin")) File.Delete(path + "/recentTasks.bin");

            recentTasks.taskList.Clear();
            UpdateRecentTasks();

            MessageBox.Show("Tareas recientes limpiadas");
        }

        /// <summary>
        /// 
        /// Fin de las tareas recientes
        /// 
        /// </summary>

        // Temporizador que detendra automaticamente el tiempo cuando se apague el pc
        private static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Stops the running time when Windows logs off or shuts down.
            Everhour_API.StopCurrentTime();
            Utils.WriteLine("Sesion de Windows finalizada", LogType.log);
        }

        private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Utils.WriteLine("Sesion de Windows modificada - " + e.Reason.ToString(), LogType.log);

            // Acts only when useBlockEvent is exactly the string "true". Locking stops the time
            // and unlocking resumes it. Any other switch reason is only logged.
            if (config.useBlockEvent == "true")
            {
                if (e.Reason == SessionSwitchReason.SessionLock)
                {
                    Everhour_API.StopCurrentTime();
                }
                else if (e.Reason == SessionSwitchReason.SessionUnlock)
                {
                    Everhour_API.ContinueCurrentTime();
                }
            }
        }

        /// <summary>
        /// Returns the milliseconds since the last input. Both tick counts are treated as uint, so
        /// the subtraction wraps and stays correct across a tick-count rollover. For example, a
        /// tick count of 100000 and a dwTime of 40000 give 60000 ms, which is one minute.
        /// </summary>
        public static uint GetIdleTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            GetLastInputInfo(ref lastInPut);

            return ((uint)Environment.TickCount - lastInPut.dwTime);
        }

        public async Task UpdatePreviousDayAsync()
        {
            try
            {
                // Waits 20 seconds before the first pass, then repeats every 10 seconds.
                await Task.Delay(20000);

                while (true)
                {
                    try
                    {
                        Classes.DayData data = new Classes.DayData();

                        DateTime lastDay = DateTime.Today;
                        // The previous workday is Friday on a Monday (three days back); on any
                        // other day it is yesterday, so Sunday maps to Saturday.
                        if (DateTime.Today.DayOfWeek == DayOfWeek.Monday)
                            lastDay = lastDay.AddDays(-3);
                        else
                            lastDay = lastDay.AddDays(-1);

                        // The steps run in order: fill a fresh DayData from the stored workday,
                        // add the Desktime user times, then write it back. While mysql is still
                        // null, this pass throws, the error is logged, and the next pass tries
                        // again.
                        await mysql.GetWorkday(lastDay, data);
                        await Classes.Desktime_API.GetUserTimes(lastDay, data);

                        Console.WriteLine("Actualizando dia anterior: " + lastDay.ToString());

                        await mysql.UpdateWorkday(lastDay, data);

                        data = null;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Hubo un problema actualizando el dia anterior: " + e?.ToString());
                    }

                    await Task.Delay(10000);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Comprueba cuando se mueve el ratón
        public async Task GetIdleTimeAsync()
        {
            // The threshold is read again from config.idleTime at the start of each outer pass. An
            // unparsable or null value is replaced with "5" both here and in the config.
            int idleMinutes = 5;

            while (true)
            {
                try
                {
                    try
                    {
                        idleMinutes = int.Parse(config.idleTime);
                    }
                    catch (Exception)
                    {
                        Utils.WriteLine("El tiempo configurado no es correcto, cambiando a 5 minutos", LogType.warning);
                        config.idleTime = "5";
                        idleMinutes = 5;
                    }

                    // Se repite mientras no cambie el tiempo configurado; si cambia, se vuelve a leer
                    do
                    {
                        if (!string.IsNullOrEmpty(Config.self.api_key))
                        {
                            // A threshold of zero or less turns off both automatic stopping and
                            // automatic resuming.
                            if (idleMinutes > 0)
                            {
                                // Minutes are converted to milliseconds, so an idleTime of "10"
                                // gives 600000 ms. Reaching the threshold stops the timer only if
                                // it is running.
                                if (GetIdleTime() >= (idleMinutes * 60 * 1000) && Everhour_API.timeRunning)
                                {
                                    Utils.WriteLine("Tiempo en idle maximo alcanzado, deteniendo temporizador", LogType.log);
                                    Everhour_API.StopCurrentTime();
                                }
                                else if (!Everhour_API.timeRunning && !string.IsNullOrEmpty(Everhour_API.currentAsanaTask.id) && !Everhour_API.manuallyPause && (GetIdleTime() < (idleMinutes * 60 * 1000)))
                                {
                                    Utils.WriteLine("Actividad del usuario detectada, renaudando temporizador", LogType.log);
                                    Everhour_API.ContinueCurrentTime();

                                }
                            }

                            // With an API key set, the database connection is created only after
                            // both the Everhour user id and a Desktime id other than -1 are known.
                            // Without an API key, it is created on the first pass.
                            if (!string.IsNullOrEmpty(Everhour_API.everhour_userId) && Classes.Desktime_API.desktimeId != -1)
                            {
                                if (mysql == null)
                                {
                                    mysql = new Classes.MySQL_Parser(this);
                                    mysql.Connect();
                                }
                            }
                        }
                        else
                        {
                            if (mysql == null)
                            {
                                mysql = new Classes.MySQL_Parser(this);
                                mysql.Connect();
                            }
                        }

                        await Task.Delay(1000);
                    } while (config.idleTime == idleMinutes.ToString());
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// A true status shows the OK icon with a fixed message. A false status shows the error
        /// icon and puts the problem text in the icon's tooltip.
        /// </summary>
        public void SetIcon(bool status, string problem)
        {
            if (status)
            {
                configIcon.Image = Properties.Resources.configIcon_ok;
                SetStatus("Sistemas correctos");
            }
            else
            {
                configIcon.Image = Properties.Resources.configIcon_wrong;
                SetStatus(problem);
            }
        }

        public async Task CheckUpdates()
        {
            while (true)
            {
                try
                {
                    // Runs every 5 minutes (300000 ms). Each pass deletes any installer left in
                    // Downloads, fetches version.txt into the executable folder and compares it
                    // with Config.version.
                    string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));
                    string downloadsFolder = new KnownFolder(KnownFolderType.Downloads).Path;
                    if (File.Exists(downloadsFolder + "/Prirarix_Update.msi")) File.Delete(downloadsFolder + "/Prirarix_Update.msi");

                    // Download
                    using (WebClient download = new WebClient())
                    {
                        // DownloadFile is synchronous, so the thread running this loop waits for
                        // the download to finish.
                        download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/version.txt", path + "/version.txt");
                    }

                    if (File.Exists(path + "/version.txt"))
                    {
                        string version = File.ReadAllText(path + "/version.txt");
                        // The comparison is an exact string match, so any extra whitespace or line
                        // break in version.txt counts as a new version and shows the update icon.
                        if (version != Config.version)
                        {
                            Utils.WriteLine("Se ha detectado una nueva version disponible", LogType.log);
                            updateIcon.Visible = true;
                        }
                        else
                        {
                            updateIcon.Visible = false;
                        }
                        version = null;
                    }
                    else Utils.WriteLine("No se ha podido comprobar si existen actualizaciones", LogType.warning);

                    path = null;
                    downloadsFolder = null;
                }
                catch (Exception e) { Utils.WriteLine("No se ha podido comprobar si existen actualizaciones " + e?.ToString(), LogType.warning); }

                await Task.Delay(300000);
            }
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            Utils.WriteLine("Proceso asesinado, llamando a detener el temporizador antes de dormir para siempre", LogType.log);
            Everhour_API.StopCurrentTime();
        }

        public static string AppName = "Prirarix";
        /// <summary>
        /// Downloads the installer into the user's Downloads folder, starts it, then ends this
        /// process. Download or start failures are not caught here and reach the click handler.
        /// </summary>
        public void UpdateApp()
        {
            // Borrar el update si existe previamente
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));
            string downloadsFolder = new KnownFolder(KnownFolderType.Downloads).Path;
            if (File.Exists(downloadsFolder + "/Prirarix_Update.msi")) File.Delete(downloadsFolder + "/Prirarix_Update.msi");

            // Download
            using (WebClient download = new WebClient())
            {
                download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/Prirarix_Update.msi", downloadsFolder + "/Prirarix_Update.msi");
            }

            Process.Start(downloadsFolder + "/Prirarix_Update.msi");
            Application.Exit();
            Process.GetCurrentProcess().Kill();
        }

        // Descargar librerias de Prirarix si no existen
        public void DownloadDLLS()
        {
            // updater.exe is always deleted and downloaded again on each start. Each library below
            // is downloaded only when missing. The first failed download throws and skips the
            // rest; the constructor logs that failure.
            string path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar));

            if (File.Exists(path + "/updater.exe")) File.Delete(path + "/updater.exe");
            if (!File.Exists(path + "/updater.exe"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/updater.exe", path + "/updater.exe");
                }
            }

            if (!File.Exists(path + "/LiveCharts.WinForms.dll"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/LiveCharts.WinForms.dll", path + "/LiveCharts.WinForms.dll");
                }
            }

            if (!File.Exists(path + "/LiveCharts.dll"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/LiveCharts.dll", path + "/LiveCharts.dll");
                }
            }

            if (!File.Exists(path + "/LiveCharts.Wpf.dll"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/LiveCharts.Wpf.dll", path + "/LiveCharts.Wpf.dll");
                }
            }

            if (!File.Exists(path + "/MySql.Data.dll"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/MySql.Data.dll", path + "/MySql.Data.dll");
                }
            }

            if (!File.Exists(path + "/Syroot.KnownFolders.dll"))
            {
                // Download
                using (WebClient download = new WebClient())
                {
                    download.DownloadFile(ConfigurationManager.AppSettings["downloads_url"] + "/Syroot.KnownFolders.dll", path + "/Syroot.KnownFolders.dll");
                }
            }
        }


        /// <summary>
        /// Re-asserts TopMost every 200 ms so other windows cannot stay on top of the bar while
        /// pauseTop is false.
        /// </summary>
        public async Task SetTopMost()
        {
            while (true)
            {
                if (!pauseTop) TopMost = true;

                await Task.Delay(200);
            }
        }

        // Mover el formulario con la caja de "move"
        private void MoveBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Mouse capture is released first so that Windows can take over the mouse for the
            // caption drag.
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        /// <summary>
        /// Una vez se crea la ventana establecemos los límites al área de trabajo de la pantalla principal
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // Bounds is set to the primary screen's working area, but MaximumSize limits the size
            // to 344x32. The main effect is to place the window at the working area's top-left
            // corner until LoadConfig moves it.
            base.OnHandleCreated(e);
            this.Bounds = Screen.PrimaryScreen.WorkingArea;
        }

        // Guardar la posicion de la ventana en la configuracion cuando la mueven de sitio
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            SaveConfig();
        }

        // Click en el icono de configuracion, mostrar las diversas opciones de configuracion
        private void ConfigIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // The menu opens at the saved window position in screen coordinates, which is the
            // bar's top-left corner because every move is saved.
            configStrip.Show(config.x_window_position, config.y_window_position);
        }

        // Formulario de configuracion
        ConfigForm configForm = null;
        private void ConfigurarAPIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The settings form is reused unless it was closed and disposed, in which case a new
            // one is created.
            if (configForm == null || configForm.IsDisposed) configForm = new ConfigForm();

            configForm.mainWindow = this;
            configForm.Show();
        }

        private void DetenerTemporizadorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // manuallyPause stops the idle loop from resuming the timer automatically after user
            // activity.
            Everhour_API.manuallyPause = true;
            Everhour_API.StopCurrentTime();
        }

        private void RenaudarTemporizadorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Resumes the timer; manuallyPause is left unchanged here.
            Everhour_API.ContinueCurrentTime();
        }

        public void SetDetenerTemporizadorToolStripMenuItem(bool state)
        {
            detenerTemporizadorToolStripMenuItem.Enabled = state;
        }

        private void CerrarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (close == null || close.IsDisposed) close = new CloseWarning(this);
            close.Show();
        }

        public void SetTaskName(string name, string fullName)
        {
            taskName.Text = name;

            // The full name becomes a tooltip only when it is longer than 28 characters. Shorter
            // names clear the tooltip by setting it to an empty string.
            if (fullName.Length > 28)
            {
                tip.ToolTipIcon = ToolTipIcon.None;
                tip.IsBalloon = false;
                tip.ShowAlways = true;
                tip.SetToolTip(taskName, fullName);
            }
            else
            {
                tip.SetToolTip(taskName, "");
            }
        }

        // Funcion para poner el status de la configuracion
        public void SetStatus(string status)
        {
            // The status is shown as the tooltip of the settings icon, not as visible text.
            tip.ToolTipIcon = ToolTipIcon.None;
            tip.IsBalloon = false;
            tip.ShowAlways = true;
            tip.SetToolTip(configIcon, status);
        }

        public void SetTaskTime(string time)
        {
            taskTime.Text = time;
        }

        public void ShowLoading(bool show)
        {
            loading.Visible = show;
        }

        public void SetRenaudarTemporizadorToolStripMenuItem(bool state)
        {
            renaudarTemporizadorToolStripMenuItem.Enabled = state;
        }

        public void UpdateRecentTasks()
        {
            // The submenu is rebuilt from scratch on each call. It is disabled when the list is
            // empty. Each item keeps its task in relatedTask for SelectRecentTask to use.
            tareasRecientesToolStripMenuItem.DropDownItems.Clear();
            if (recentTasks.taskList.Count == 0) tareasRecientesToolStripMenuItem.Enabled = false;
            else tareasRecientesToolStripMenuItem.Enabled = true;

            foreach (Classes.Task_Asana task in recentTasks.taskList)
            {
                ToolMenuStripSpecial item = new ToolMenuStripSpecial();
                item.Text = task.name;
                item.Name = task.name;
                item.relatedTask = task;
                tareasRecientesToolStripMenuItem.DropDownItems.Add(item);

                item.Click += new EventHandler(SelectRecentTask);
            }
        }

        /// <summary>
        /// Makes the chosen task current and resumes the timer. It then moves the task to the end
        /// of the list by removing and re-adding it, so the latest choice is listed last. The list
        /// is not saved to disk here.
        /// </summary>
        public void SelectRecentTask(object sender, EventArgs e)
        {
            ToolMenuStripSpecial sen = (ToolMenuStripSpecial)sender;
            Everhour_API.currentAsanaTask.id = sen.relatedTask.id;

            Everhour_API.ContinueCurrentTime();

            recentTasks.taskList.Remove(sen.relatedTask);
            recentTasks.taskList.Add(sen.relatedTask);
            UpdateRecentTasks();
        }

        // Se ejecuta cuando se le da al icono de "move"
        private void MoveBox_Click(object sender, EventArgs e)
        {

        }

        private void TareasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The search form is reused unless disposed. pauseTop is set so the bar does not cover
            // the search form.
            if (taskForm == null || taskForm.IsDisposed) taskForm = new TaskSearch();
            taskForm.mainWindow = this;
            this.pauseTop = true;
            taskForm.Show();
        }

        private void UpdateIcon_Click(object sender, EventArgs e)
        {
            UpdateApp();
        }

        private void TimelineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The day data is attached only when the chart form is created. TryGetValue leaves it
            // null when dayDatas has no entry for today.
            if (timeLineForm == null || timeLineForm.IsDisposed)
            {
                timeLineForm = new Forms.TimeCharts();

                Classes.DayData today;
                dayDatas.TryGetValue(DateTime.Today, out today);
                timeLineForm.data = today;
            }

            timeLineForm.mainWindow = this;
            this.pauseTop = true;
            timeLineForm.Show();
        }

        private void TaskName_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer-created components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and the context menu, sets the fixed size and borderless style, and
        /// connects the Load and LocationChanged handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainWindow));
            this.taskTime = new Label();
            this.taskName = new Label();
            this.configStrip = new ContextMenuStrip(this.components);
            this.renaudarTemporizadorToolStripMenuItem = new ToolStripMenuItem();
            this.detenerTemporizadorToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.configurarAPIToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tareasRecientesToolStripMenuItem = new ToolStripMenuItem();
            this.tareasToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.timelineToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.cerrarToolStripMenuItem = new ToolStripMenuItem();
            this.updateIcon = new PictureBox();
            this.loading = new PictureBox();
            this.configIcon = new PictureBox();
            this.moveBox = new PictureBox();
            this.configStrip.SuspendLayout();
            ((ISupportInitialize)(this.updateIcon)).BeginInit();
            ((ISupportInitialize)(this.loading)).BeginInit();
            ((ISupportInitialize)(this.configIcon)).BeginInit();
            ((ISupportInitialize)(this.moveBox)).BeginInit();
            this.SuspendLayout();
            // 
            // taskTime
            // 
            this.taskTime.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.taskTime.Location = new Point(219, 5);
            this.taskTime.Name = "taskTime";
            this.taskTime.Size = new Size(100, 25);
            this.taskTime.TabIndex = 1;
            this.taskTime.Text = "00h 00m (00h 00m)";
            this.taskTime.TextAlign = ContentAlignment.MiddleRight;
            // 
            // taskName
            // 
            this.taskName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.taskName.Location = new Point(42, 5);
            this.taskName.Name = "taskName";
            this.taskName.Size = new Size(171, 25);
            this.taskName.TabIndex = 4;
            this.taskName.Text = "Conectando...";
            this.taskName.TextAlign = ContentAlignment.MiddleLeft;
            this.taskName.Click += new EventHandler(this.TaskName_Click);
            // 
            // configStrip
            // 
            this.configStrip.Items.AddRange(new ToolStripItem[] {
                this.renaudarTemporizadorToolStripMenuItem,
                this.detenerTemporizadorToolStripMenuItem,
                this.toolStripSeparator2,
                this.configurarAPIToolStripMenuItem,
                this.toolStripSeparator1,
                this.tareasRecientesToolStripMenuItem,
                this.tareasToolStripMenuItem,
                this.toolStripSeparator4,
                this.timelineToolStripMenuItem,
                this.toolStripSeparator3,
                this.cerrarToolStripMenuItem});
            this.configStrip.Name = "configStrip";
            this.configStrip.Size = new Size(259, 294);
            // 
            // renaudarTemporizadorToolStripMenuItem
            // 
            this.renaudarTemporizadorToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.renaudarTemporizadorToolStripMenuItem.Image = ((Image)(resources.GetObject("renaudarTemporizadorToolStripMenuItem.Image")));
            this.renaudarTemporizadorToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.renaudarTemporizadorToolStripMenuItem.Name = "renaudarTemporizadorToolStripMenuItem";
            this.renaudarTemporizadorToolStripMenuItem.Size = new Size(258, 38);
            this.renaudarTemporizadorToolStripMenuItem.Text = "Reanudar temporizador";
            this.renaudarTemporizadorToolStripMenuItem.Click += new EventHandler(this.RenaudarTemporizadorToolStripMenuItem_Click);
            // 
            // detenerTemporizadorToolStripMenuItem
            // 
            this.detenerTemporizadorToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.detenerTemporizadorToolStripMenuItem.Image = ((Image)(resources.GetObject("detenerTemporizadorToolStripMenuItem.Image")));
            this.detenerTemporizadorToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.detenerTemporizadorToolStripMenuItem.Name = "detenerTemporizadorToolStripMenuItem";
            this.detenerTemporizadorToolStripMenuItem.Size = new Size(258, 38);
            this.detenerTemporizadorToolStripMenuItem.Text = "Detener temporizador";
            this.detenerTemporizadorToolStripMenuItem.Click += new EventHandler(this.DetenerTemporizadorToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(255, 6);
            // 
            // configurarAPIToolStripMenuItem
            // 
            this.configurarAPIToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.configurarAPIToolStripMenuItem.Image = Properties.Resources.configIcon;
            this.configurarAPIToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.configurarAPIToolStripMenuItem.Name = "configurarAPIToolStripMenuItem";
            this.configurarAPIToolStripMenuItem.Size = new Size(258, 38);
            this.configurarAPIToolStripMenuItem.Text = "Configurar";
            this.configurarAPIToolStripMenuItem.Click += new EventHandler(this.ConfigurarAPIToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(255, 6);
            // 
            // tareasRecientesToolStripMenuItem
            // 
            this.tareasRecientesToolStripMenuItem.Enabled = false;
            this.tareasRecientesToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.tareasRecientesToolStripMenuItem.Image = Properties.Resources.recent;
            this.tareasRecientesToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.tareasRecientesToolStripMenuItem.Name = "tareasRecientesToolStripMenuItem";
            this.tareasRecientesToolStripMenuItem.Size = new Size(258, 38);
            this.tareasRecientesToolStripMenuItem.Text = "Tareas recientes";
            // 
            // tareasToolStripMenuItem
            // 
            this.tareasToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.tareasToolStripMenuItem.Image = Properties.Resources.search;
            this.tareasToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.tareasToolStripMenuItem.Name = "tareasToolStripMenuItem";
            this.tareasToolStripMenuItem.RightToLeft = RightToLeft.No;
            this.tareasToolStripMenuItem.Size = new Size(258, 38);
            this.tareasToolStripMenuItem.Text = "Buscar tarea";
            this.tareasToolStripMenuItem.TextImageRelation = TextImageRelation.Overlay;
            this.tareasToolStripMenuItem.Click += new EventHandler(this.TareasToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(255, 6);
            // 
            // timelineToolStripMenuItem
            // 
            this.timelineToolStripMenuItem.AutoSize = false;
            this.timelineToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.timelineToolStripMenuItem.Image = Properties.Resources.timelineIcon;
            this.timelineToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.timelineToolStripMenuItem.Name = "timelineToolStripMenuItem";
            this.timelineToolStripMenuItem.Size = new Size(258, 38);
            this.timelineToolStripMenuItem.Text = "Tiempos";
            this.timelineToolStripMenuItem.Click += new EventHandler(this.TimelineToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(255, 6);
            // 
            // cerrarToolStripMenuItem
            // 
            this.cerrarToolStripMenuItem.Font = new Font("Segoe UI", 12F);
            this.cerrarToolStripMenuItem.Name = "cerrarToolStripMenuItem";
            this.cerrarToolStripMenuItem.Size = new Size(258, 38);
            this.cerrarToolStripMenuItem.Text = "Cerrar Prirarix";
            this.cerrarToolStripMenuItem.Click += new EventHandler(this.CerrarToolStripMenuItem_Click);
            // 
            // updateIcon
            // 
            this.updateIcon.Image = Properties.Resources.update16x16;
            this.updateIcon.Location = new Point(325, 9);
            this.updateIcon.Name = "updateIcon";
            this.updateIcon.Size = new Size(16, 16);
            this.updateIcon.TabIndex = 6;
            this.updateIcon.TabStop = false;
            this.updateIcon.Visible = false;
            this.updateIcon.Click += new EventHandler(this.UpdateIcon_Click);
            // 
            // loading
            // 
            this.loading.Image = Properties.Resources.ajax_loader_1_;
            this.loading.Location = new Point(42, 9);
            this.loading.Name = "loading";
            this.loading.Size = new Size(17, 18);
            this.loading.TabIndex = 5;
            this.loading.TabStop = false;
            this.loading.Visible = false;
            // 
            // configIcon
            // 
            this.configIcon.Anchor = AnchorStyles.None;
            this.configIcon.Image = Properties.Resources.configIcon_wrong;
            this.configIcon.Location = new Point(12, 5);
            this.configIcon.Name = "configIcon";
            this.configIcon.Size = new Size(24, 25);
            this.configIcon.TabIndex = 3;
            this.configIcon.TabStop = false;
            this.configIcon.MouseDown += new MouseEventHandler(this.ConfigIcon_MouseDown);
            // 
            // moveBox
            // 
            this.moveBox.Anchor = AnchorStyles.None;
            this.moveBox.Image = Properties.Resources.MOVE;
            this.moveBox.Location = new Point(-16, -5);
            this.moveBox.Name = "moveBox";
            this.moveBox.Size = new Size(35, 45);
            this.moveBox.TabIndex = 2;
            this.moveBox.TabStop = false;
            this.moveBox.Click += new EventHandler(this.MoveBox_Click);
            this.moveBox.MouseDown += new MouseEventHandler(this.MoveBox_MouseDown);
            // 
            // MainWindow
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(344, 32);
            this.ContextMenuStrip = this.configStrip;
            this.Controls.Add(this.updateIcon);
            this.Controls.Add(this.loading);
            this.Controls.Add(this.taskName);
            this.Controls.Add(this.configIcon);
            this.Controls.Add(this.moveBox);
            this.Controls.Add(this.taskTime);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximumSize = new Size(344, 32);
            this.Name = "MainWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Prirarix";
            this.Load += new EventHandler(this.MainWindow_LoadAsync);
            this.LocationChanged += new EventHandler(this.MainWindow_LocationChanged);
            this.configStrip.ResumeLayout(false);
            ((ISupportInitialize)(this.updateIcon)).EndInit();
            ((ISupportInitialize)(this.loading)).EndInit();
            ((ISupportInitialize)(this.configIcon)).EndInit();
            ((ISupportInitialize)(this.moveBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
