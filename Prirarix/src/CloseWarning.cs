/*
 * Asks the user to confirm before closing Prirarix. Yes stops the current Everhour timer and then
 * exits the whole application. No only closes this dialog, and both Enter and Escape press No, so
 * exiting takes a deliberate click on Yes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Prirarix
{
    public class CloseWarning : Form
    {
        // Referencia a la ventana principal
        private MainWindow mainWindow;

        // Controles de la ventana
        private Label warningLabel;
        private Button yesButton;
        private Button noButton;
        private IContainer components = null;

        public CloseWarning(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        // Si se confirma se detiene el temporizador y se cierra Prirarix
        private void YesButton_Click(object sender, EventArgs e)
        {
            Utils.WriteLine("Cerrando Prirarix", LogType.log);
            // Stops the timer before exiting, so the tracked time does not keep running after the
            // program is gone.
            Everhour_API.StopCurrentTime();
            Application.Exit();
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            Close();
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
            this.warningLabel = new Label();
            this.yesButton = new Button();
            this.noButton = new Button();
            this.SuspendLayout();
            // 
            // warningLabel
            // 
            this.warningLabel.Location = new Point(12, 12);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new Size(296, 40);
            this.warningLabel.TabIndex = 0;
            this.warningLabel.Text = "¿Seguro que quieres cerrar Prirarix? Se detendrá el temporizador.";
            // 
            // yesButton
            // 
            this.yesButton.Location = new Point(152, 60);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new Size(75, 25);
            this.yesButton.TabIndex = 2;
            this.yesButton.Text = "Sí";
            this.yesButton.Click += new EventHandler(this.YesButton_Click);
            // 
            // noButton
            // 
            this.noButton.Location = new Point(233, 60);
            this.noButton.Name = "noButton";
            this.noButton.Size = new Size(75, 25);
            this.noButton.TabIndex = 1;
            this.noButton.Text = "No";
            this.noButton.Click += new EventHandler(this.NoButton_Click);
            // 
            // CloseWarning
            // 
            this.AcceptButton = this.noButton;
            this.CancelButton = this.noButton;
            this.ClientSize = new Size(320, 97);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CloseWarning";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Cerrar Prirarix";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
