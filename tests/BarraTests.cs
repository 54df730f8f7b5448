/*
 * Checks the main bar of Prirarix hosted in-process by Programa: the task labels, the stop, resume
 * and recent-task menu items, and saving the window position. Each test first sets the state of
 * the Everhour stub or of files in Programa.Carpeta, then builds a Programa, which writes
 * config.json and waits for the window to show. It finally reads labels or static fields on the
 * window thread and asks the stub which timer runs.
 */
using Newtonsoft.Json;
using Prirarix.Classes;
using System.Drawing;
using System.IO;
using Xunit;

namespace Prirarix.Tests
{
    public class BarraTests
    {
        /// <summary>
        /// Returns a new Config on each call, so a test may change fields such as maxTasks without
        /// affecting others; FormulariosTests reuses it.
        /// </summary>
        public static Config Ana() => new Config { api_key = "everhour-ana", api_key_desktime = "desktime-ana", idleTime = "0" };

        // La barra muestra la tarea en marcha del sustituto, cortada a 28 caracteres
        [Fact]
        public void MuestraLaTareaEnMarcha()
        {
            Programa.Everhour("POST", "/timers", "everhour-ana", "{\"task\": \"ev:12\"}");
            using (var programa = new Programa(Ana()))
            {
                // The stub names ev:12 "Revisar los textos legales del formulario de contacto", so
                // the label keeps its first 28 characters plus "..."; Esperar polls this every 200
                // ms for up to 40 s.
                Programa.Esperar(() => programa.Texto("taskName") == "Revisar los textos legales d...");
                Assert.Matches(@"^\d+ min", programa.Texto("taskTime"));
            }
        }

        // "Detener temporizador" para el temporizador del sustituto y la barra queda sin tarea
        [Fact]
        public void DetenerTemporizador()
        {
            Programa.Everhour("POST", "/timers", "everhour-ana", "{\"task\": \"ev:11\"}");
            using (var programa = new Programa(Ana()))
            {
                Programa.Esperar(() => programa.En(() => Sesion.ElementoDeMenu("Detener temporizador").Enabled));
                // Menu clicks through Invoke, so the handler has run on the window thread before
                // the next line asks the stub for the timer without waiting.
                programa.Menu("Detener temporizador");

                Assert.Null(Programa.TareaEnMarcha("everhour-ana"));
                Assert.True(programa.En(() => Everhour_API.manuallyPause));
                Programa.Esperar(() => programa.Texto("taskName") == "Sin tarea");
            }
        }

        // "Reanudar temporizador" vuelve a arrancar la misma tarea tras detenerla
        [Fact]
        public void ReanudarTemporizador()
        {
            Programa.Everhour("POST", "/timers", "everhour-ana", "{\"task\": \"ev:21\"}");
            using (var programa = new Programa(Ana()))
            {
                Programa.Esperar(() => programa.En(() => Sesion.ElementoDeMenu("Reanudar temporizador").Enabled));
                programa.Menu("Detener temporizador");
                Programa.Esperar(() => programa.Texto("taskName") == "Sin tarea");

                programa.Menu("Reanudar temporizador");
                Assert.Equal("ev:21", Programa.TareaEnMarcha("everhour-ana"));
                // After resuming, the label shows "Barra de tiempos", the stub's name for ev:21,
                // short enough to appear uncut.
                Programa.Esperar(() => programa.Texto("taskName") == "Barra de tiempos");
            }
        }

        // Las tareas recientes se leen de recentTasks.bin, se quedan en maxTasks y elegir una la arranca
        [Fact]
        public void TareasRecientes()
        {
            var recientes = new RecentTasks();
            recientes.taskList.Add(new Task_Asana { id = "ev:11", name = "Maquetar la portada" });
            recientes.taskList.Add(new Task_Asana { id = "ev:21", name = "Barra de tiempos" });
            File.WriteAllText(Path.Combine(Programa.Carpeta, "recentTasks.bin"), JsonConvert.SerializeObject(recientes));
            Programa.Everhour("POST", "/timers", "everhour-ana", "{\"task\": \"ev:12\"}");

            Config config = Ana();
            config.maxTasks = "2";
            using (var programa = new Programa(config))
            {
                // The file holds ev:11 then ev:21 as JSON; with ev:12 running and maxTasks 2, only
                // the two latest, ev:21 and ev:12, are kept and ev:11 drops out.
                Programa.Esperar(() => programa.Ui.Elementos(null, "Tareas recientes") == "Barra de tiempos|Revisar los textos legales d...");

                programa.Menu("Tareas recientes", "Barra de tiempos");
                Assert.Equal("ev:21", Programa.TareaEnMarcha("everhour-ana"));
                // Choosing ev:21 moves it to the end of the list, behind ev:12.
                Assert.Equal("Revisar los textos legales d...|Barra de tiempos", programa.Ui.Elementos(null, "Tareas recientes"));
            }
        }

        // La posicion de la ventana se guarda en config.json al moverla
        [Fact]
        public void GuardaLaPosicion()
        {
            using (var programa = new Programa(Ana()))
            {
                // The file is read straight after the move with no wait, so the position has to be
                // written while the Location change is handled on the window thread.
                programa.En(() => MainWindow.selfReference.Location = new Point(40, 60));

                Config guardada = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(Programa.Carpeta, "config.json")));
                Assert.Equal(40, guardada.x_window_position);
                Assert.Equal(60, guardada.y_window_position);
            }
        }
    }
}
