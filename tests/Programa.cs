using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prirarix.Tests
{
    /// <summary>
    /// Arranca Prirarix como Program.Main (Application.Run con la ventana principal) en un dominio
    /// de aplicacion propio, que al descargarse se lleva sus bucles y su estado como un proceso
    /// que termina. Las funciones que se le pasan corren en el hilo de la ventana y no deben
    /// capturar variables.
    /// </summary>
    public sealed class Programa : IDisposable
    {
        // Carpeta del programa: la del ejecutable que corre las pruebas
        public static readonly string Carpeta = Path.GetDirectoryName(Application.ExecutablePath);

        private readonly AppDomain dominio;
        private readonly Sesion sesion;

        public Programa(Config config)
        {
            File.WriteAllText(Path.Combine(Carpeta, "config.json"), JsonConvert.SerializeObject(config));
            // Sin copia en la sombra, para que Prirarix.exe cargue libUser32.so de su carpeta
            AppDomainSetup carpeta = AppDomain.CurrentDomain.SetupInformation;
            carpeta.ShadowCopyFiles = "false";
            dominio = AppDomain.CreateDomain("Prirarix", null, carpeta);
            sesion = (Sesion)dominio.CreateInstanceAndUnwrap(typeof(Sesion).Assembly.FullName, typeof(Sesion).FullName);
            sesion.Iniciar();
        }

        // Ventanas de Prirarix, manejadas en su hilo
        public Sesion Ui => sesion;

        public R En<R>(Func<R> funcion) => sesion.En(funcion);

        public string Texto(string control) => sesion.Texto("MainWindow", control);

        public void Menu(params string[] textos) => sesion.Menu(textos);

        public void Dispose()
        {
            sesion.Cerrar();
            AppDomain.Unload(dominio);
        }

        public static void Esperar(Func<bool> condicion, int segundos = 40)
        {
            DateTime fin = DateTime.Now.AddSeconds(segundos);
            while (!condicion())
            {
                Assert.True(DateTime.Now < fin, "Tiempo agotado esperando a Prirarix");
                Thread.Sleep(200);
            }
        }

        // Peticion directa al sustituto de Everhour, como la haria otro cliente de la cuenta
        public static JToken Everhour(string metodo, string ruta, string clave, string cuerpo = "")
        {
            using (WebClient cliente = new WebClient())
            {
                cliente.Headers.Add("X-Api-Key", clave);
                string url = ConfigurationManager.AppSettings["everhour_url"] + ruta;
                try
                {
                    return JToken.Parse(metodo == "GET" ? cliente.DownloadString(url) : cliente.UploadString(url, metodo, cuerpo));
                }
                catch (WebException) { return null; }
            }
        }

        public static string TareaEnMarcha(string clave) => (string)Everhour("GET", "/timers/current", clave)["task"]?["id"];

        // Consulta a la base de datos de Prirarix con parametros
        public static object Sql(string consulta, params object[] valores)
        {
            using (MySqlConnection conexion = new MySqlConnection(ConfigurationManager.ConnectionStrings["prirarix"].ConnectionString))
            {
                conexion.Open();
                MySqlCommand comando = new MySqlCommand(consulta, conexion);
                for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("@p" + i, valores[i]);
                return comando.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Lado de Programa dentro del dominio de Prirarix.
    /// </summary>
    public class Sesion : MarshalByRefObject
    {
        private Thread hilo;

        public void Iniciar()
        {
            var mostrada = new ManualResetEventSlim();
            hilo = new Thread(() =>
            {
                MainWindow ventana = new MainWindow();
                ventana.Shown += (s, e) => mostrada.Set();
                Application.Run(ventana);
            });
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            if (!mostrada.Wait(60000)) throw new TimeoutException("Prirarix no llego a mostrarse");
        }

        public bool Terminado(int milisegundos) => hilo.Join(milisegundos);

        // Cierra la ventana para que no quede en la pantalla al descargar el dominio
        public void Cerrar()
        {
            if (hilo.IsAlive) MainWindow.selfReference.BeginInvoke((Action)(() => Application.ExitThread()));
            hilo.Join(10000);
        }

        public R En<R>(Func<R> funcion) => (R)MainWindow.selfReference.Invoke(funcion);

        private void En(Action accion) => MainWindow.selfReference.Invoke(accion);

        public void Menu(params string[] textos) => En(() => ElementoDeMenu(textos).PerformClick());

        public string Texto(string formulario, string control) => En(() => Control(formulario, control).Text);

        public void Escribir(string formulario, string control, string texto) => En(() => Control(formulario, control).Text = texto);

        public void Marcar(string formulario, string control, bool marcado) => En(() => ((CheckBox)Control(formulario, control)).Checked = marcado);

        public void Elegir(string formulario, string control, int indice) => En(() => ((ListControl)Control(formulario, control)).SelectedIndex = indice);

        // Textos de los elementos de una lista o de un submenu de la barra, separados por "|"
        public string Elementos(string formulario, string control) => En(() =>
        {
            IList elementos = formulario == null ? (IList)ElementoDeMenu(control).DropDownItems
                : Control(formulario, control) is ComboBox combo ? (IList)combo.Items : ((ListBox)Control(formulario, control)).Items;
            return string.Join("|", elementos.Cast<object>().Select(e => e is ToolStripItem item ? item.Text : e.ToString()));
        });

        // Sin esperar, porque puede abrir un dialogo modal
        public void Pulsar(string formulario, string boton) =>
            MainWindow.selfReference.BeginInvoke((Action)(() => ((Button)Control(formulario, boton)).PerformClick()));

        public bool Abierto(string formulario) => En(() => Application.OpenForms[formulario] != null);

        // Elemento del menu de la barra; con dos textos, uno de su submenu
        public static ToolStripMenuItem ElementoDeMenu(params string[] textos)
        {
            ToolStripMenuItem elemento = null;
            foreach (string texto in textos)
                elemento = (elemento?.DropDownItems ?? MainWindow.selfReference.ContextMenuStrip.Items).OfType<ToolStripMenuItem>().First(m => m.Text == texto);
            return elemento;
        }

        private static Control Control(string formulario, string nombre) => Application.OpenForms[formulario].Controls.Find(nombre, true)[0];
    }
}
