/*
 * Shows the day's DayData once, when the form loads: arrival and departure times, then one row per
 * figure with its hours and minutes and a bar measured against the required daily time. data must
 * be assigned before the form is shown, and mainWindow must be assigned too, because closing the
 * form clears its pauseTop flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prirarix.Forms
{
    /// <summary>
    /// Tiempos del dia: cada cifra de DayData en horas y minutos con una barra frente al tiempo
    /// diario requerido.
    /// </summary>
    public class TimeCharts : Form
    {
        // Referencia a la ventana principal
        public MainWindow mainWindow = null;

        // Datos del dia que se muestran
        public Classes.DayData data = null;

        // Controles de la ventana
        private Label startLabel;
        private TableLayoutPanel timesPanel;
        private IContainer components = null;

        public TimeCharts()
        {
            InitializeComponent();
        }

        private void TimeCharts_Load(object sender, EventArgs e)
        {
            // Without data the form opens with an empty label and no rows.
            if (data == null) return;

            startLabel.Text = "Llegada: " + data.startTime + "    Salida: " + data.endTime;

            AddTime("Tiempo en el trabajo", data.atWorkTime);
            AddTime("Tiempo en Desktime", data.desktimeTime);
            AddTime("Tiempo real en Desktime", data.realDesktimeTime);
            AddTime("Tiempo en Everhour", data.realEverhourTime);
            AddTime("Tiempo diario requerido", data.requiredDailyTime);
            AddTime("Comida", data.lunchTime);
            AddTime("Pincho", data.pinchoTime);
        }

        // Añade una fila con el nombre, el tiempo en horas y minutos y su barra
        private void AddTime(string name, int seconds)
        {
            ProgressBar bar = new ProgressBar();
            // The floor of 1 keeps the bar's range valid when requiredDailyTime is 0.
            bar.Maximum = Math.Max(data.requiredDailyTime, 1);
            // Clamped to the bar's range. With 28800 required, 32400 seconds fills the bar, and a
            // negative value shows it empty.
            bar.Value = Math.Max(0, Math.Min(seconds, bar.Maximum));
            bar.Dock = DockStyle.Fill;

            // The panel has three columns and each call adds three controls, so each call fills
            // exactly one row.
            timesPanel.Controls.Add(new Label() { Text = name, AutoSize = true });
            // Integer division drops the leftover seconds. For example, 5430 gives 5430 / 3600 = 1
            // hour and 1830 / 60 = 30 minutes, shown as "1h 30m".
            timesPanel.Controls.Add(new Label() { Name = name, Text = (seconds / 3600) + "h " + (seconds % 3600 / 60) + "m", AutoSize = true });
            timesPanel.Controls.Add(bar);
        }

        // Volver a dejar la ventana principal siempre encima
        private void TimeCharts_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the pause set on the main window, so it stays on top again.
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
            this.startLabel = new Label();
            this.timesPanel = new TableLayoutPanel();
            this.SuspendLayout();
            // 
            // startLabel
            // 
            this.startLabel.Location = new Point(12, 9);
            this.startLabel.Name = "startLabel";
            this.startLabel.Size = new Size(456, 20);
            // 
            // timesPanel
            // 
            this.timesPanel.ColumnCount = 3;
            this.timesPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            this.timesPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.timesPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.timesPanel.Location = new Point(12, 35);
            this.timesPanel.Name = "timesPanel";
            this.timesPanel.Size = new Size(456, 210);
            // 
            // TimeCharts
            // 
            this.ClientSize = new Size(480, 257);
            this.Controls.Add(this.startLabel);
            this.Controls.Add(this.timesPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TimeCharts";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Tiempos";
            this.Load += new EventHandler(this.TimeCharts_Load);
            this.FormClosed += new FormClosedEventHandler(this.TimeCharts_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
