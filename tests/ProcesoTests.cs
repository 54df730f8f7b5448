/*
 * Runs the built Prirarix.exe and updater.exe under mono as separate processes, mostly inside a
 * fresh Instalacion folder that disposal clears by killing whatever runs there and deleting it.
 * Results are read from outside: files left in the folder, the timer held by the Everhour stub,
 * and xdotool's exit code, 0 when a window titled exactly Prirarix exists. Only
 * InactividadConfiguradaSinReiniciar hosts the program in-process through Programa. Waits reach up
 * to 150 s to cover process start and idle detection.
 */
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Prirarix.Tests
{
    public class ProcesoTests
    {
        /// <summary>
        /// Builds the config for the luis account with the given idle minutes, passed as a string
        /// like the other settings.
        /// </summary>
        private static Config Luis(string idleTime) => new Config { api_key = "everhour-luis", api_key_desktime = "desktime-luis", idleTime = idleTime };

        // El arranque escribe config.json por defecto, abre la barra y descarga updater.exe y las librerias que faltan
        [Fact]
        public void Arranque()
        {
            using (var instalacion = new Instalacion())
            {
                // With updater.exe removed, startup has to bring it back, and the check below
                // compares it byte for byte with the built copy.
                File.Delete(instalacion["updater.exe"]);
                instalacion.Iniciar();

                Programa.Esperar(() => File.Exists(instalacion["config.json"]) && File.Exists(instalacion["LiveCharts.Wpf.dll"]), 60);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Instalacion.Compilado, "updater.exe")), File.ReadAllBytes(instalacion["updater.exe"]));
                // This test never calls Configurar, yet the config.json found must hold idleTime
                // "5".
                Assert.Equal("5", JsonConvert.DeserializeObject<Config>(File.ReadAllText(instalacion["config.json"])).idleTime);
                Assert.Equal(0, Instalacion.Ejecutar("xdotool", "search --name ^Prirarix$"));
            }
        }

        // Sin servidor de descargas la barra arranca igual
        [Fact]
        public void ArranqueSinDescargas()
        {
            using (var instalacion = new Instalacion())
            {
                instalacion.Descargas("127.0.0.1:8709");
                instalacion.Iniciar();

                Programa.Esperar(() => File.Exists(instalacion["config.json"]), 60);
                Assert.Equal(0, Instalacion.Ejecutar("xdotool", "search --name ^Prirarix$"));
            }
        }

        // Sin actividad durante idleTime minutos se detiene el temporizador y al mover el raton se reanuda
        [Fact]
        public void InactividadDetieneYReanuda()
        {
            Programa.Everhour("POST", "/timers", "everhour-luis", "{\"task\": \"ev:21\"}");
            using (var instalacion = new Instalacion())
            {
                instalacion.Configurar(Luis("1"));
                instalacion.Iniciar();

                // With one idle minute and no input, the stub timer must stop within 150 s; the
                // mouse moves then count as activity and ev:21 must run again within 20 s.
                Programa.Esperar(() => Programa.TareaEnMarcha("everhour-luis") == null, 150);
                Instalacion.Ejecutar("xdotool", "mousemove 100 100 mousemove 300 300");
                Programa.Esperar(() => Programa.TareaEnMarcha("everhour-luis") == "ev:21", 20);
            }
        }

        // Los minutos de inactividad cambiados en Configurar valen sin reiniciar Prirarix
        [Fact]
        public void InactividadConfiguradaSinReiniciar()
        {
            Programa.Everhour("POST", "/timers", "everhour-luis", "{\"task\": \"ev:21\"}");
            using (var programa = new Programa(Luis("0")))
            {
                programa.Menu("Configurar");
                programa.Ui.Escribir("ConfigForm", "idleTimeBox", "1");
                programa.Ui.Pulsar("ConfigForm", "saveButton");

                // Here the program runs in-process, and the idle time saved through the form has
                // to take effect on the running instance.
                Programa.Esperar(() => Programa.TareaEnMarcha("everhour-luis") == null, 150);
            }
        }

        // Con otra version en version.txt aparece el icono; al pulsarlo baja el instalador a Descargas y Prirarix termina
        [Fact]
        public void Actualizacion()
        {
            using (var instalacion = new Instalacion())
            {
                string servidor = instalacion["servidor"];
                Directory.CreateDirectory(servidor);
                // version.txt holds 9999, differing from the running version, and the installer is
                // a short text file whose content is checked after download.
                File.WriteAllText(Path.Combine(servidor, "version.txt"), "9999");
                File.WriteAllText(Path.Combine(servidor, "Prirarix_Update.msi"), "instalador");
                File.Copy(instalacion["updater.exe"], Path.Combine(servidor, "updater.exe"));
                foreach (string libreria in new[] { "LiveCharts.dll", "LiveCharts.WinForms.dll", "LiveCharts.Wpf.dll" }) File.WriteAllText(instalacion[libreria], "");
                instalacion.Descargas("127.0.0.1:8704");
                instalacion.Configurar(Luis("0"));

                Process descargas = Process.Start("python3", "-m http.server 8704 --bind 127.0.0.1 --directory " + servidor);
                try
                {
                    Process prirarix = instalacion.Iniciar();
                    Programa.Esperar(() => File.Exists(instalacion["prirarix.log"]) && File.ReadAllText(instalacion["prirarix.log"]).Contains("nueva version disponible"), 60);
                    Instalacion.Ejecutar("xdotool", "mousemove 333 17 click 1");

                    Assert.True(prirarix.WaitForExit(30000));
                    // Iniciar sets XDG_DOWNLOAD_DIR to the folder's Downloads subfolder, which is
                    // where the installer must land.
                    Assert.Equal("instalador", File.ReadAllText(Path.Combine(instalacion["Downloads"], "Prirarix_Update.msi")));
                }
                finally { descargas.Kill(); }
            }
        }

        // El actualizador cambia Prirarix.exe por temp/Prirarix.exe, borra la copia y arranca Prirarix
        [Fact]
        public void Actualizador()
        {
            using (var instalacion = new Instalacion())
            {
                Directory.CreateDirectory(instalacion["temp"]);
                // The built executable moves to temp/ as the new version, and a text file takes
                // its place as the old one.
                File.Move(instalacion["Prirarix.exe"], instalacion["temp/Prirarix.exe"]);
                File.WriteAllText(instalacion["Prirarix.exe"], "version antigua");
                instalacion.Configurar(Luis("0"));

                Assert.True(instalacion.Iniciar("updater.exe").WaitForExit(30000));

                Assert.Equal(File.ReadAllBytes(Path.Combine(Instalacion.Compilado, "Prirarix.exe")), File.ReadAllBytes(instalacion["Prirarix.exe"]));
                Assert.False(File.Exists(instalacion["temp/Prirarix.exe"]));
                // The log appearing shows that the updater started the replaced Prirarix.exe.
                Programa.Esperar(() => File.Exists(instalacion["prirarix.log"]), 60);
            }
        }

        // Sin temp/Prirarix.exe, como tras una descarga fallida, queda la version que habia
        [Fact]
        public void ActualizadorSinVersionNueva()
        {
            using (var instalacion = new Instalacion())
            {
                Directory.CreateDirectory(instalacion["temp"]);
                instalacion.Configurar(Luis("0"));

                // temp/ exists but is empty, and the untouched Prirarix.exe must survive the
                // updater run.
                Assert.True(instalacion.Iniciar("updater.exe").WaitForExit(30000));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Instalacion.Compilado, "Prirarix.exe")), File.ReadAllBytes(instalacion["Prirarix.exe"]));
            }
        }
    }
}
