/*
 * Exercises the dialogs opened from the bar's menu: task search, the times chart, the settings
 * form and the close warning. Field edits and list choices go through Sesion with Invoke and are
 * done when the call returns, while button presses are queued with BeginInvoke, so each press is
 * followed by an Esperar. Besides the window, the tests watch state shared with the program:
 * Everhour stub timers, config.json and recentTasks.bin in Programa.Carpeta, and the current
 * user's Run registry key.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Prirarix.Tests
{
    public class FormulariosTests
    {
        // Buscar tarea recorre espacio de trabajo, proyecto y tarea, filtra por nombre y arranca la elegida
        [Fact]
        public void BuscarTarea()
        {
            Programa.Everhour("DELETE", "/timers/current", "everhour-ana");
            using (var programa = new Programa(BarraTests.Ana()))
            {
                // The dialog's boxes need data, so the test waits until the static project list
                // holds the stub's three projects.
                Programa.Esperar(() => programa.En(() => Everhour_API.projects.Count) == 3);
                programa.Menu("Buscar tarea");
                // Opening the dialog sets pauseTop, and starting a task at the end clears it
                // again.
                Assert.True(programa.En(() => MainWindow.selfReference.pauseTop));
                Assert.Equal("Diseño|Desarrollo", programa.Ui.Elementos("TaskSearch", "workspaceBox"));

                programa.Ui.Elegir("TaskSearch", "workspaceBox", 0);
                Assert.Equal("Web corporativa|Logotipo", programa.Ui.Elementos("TaskSearch", "projectBox"));
                programa.Ui.Elegir("TaskSearch", "projectBox", 0);
                // The task list fills asynchronously; a "|" in the joined text means at least two
                // items have arrived.
                Programa.Esperar(() => programa.Ui.Elementos("TaskSearch", "taskList").Contains("|"));
                // "TEXTOS" still matches "textos", so the name filter ignores case, and only one
                // task survives it.
                programa.Ui.Escribir("TaskSearch", "searchBox", "TEXTOS");
                Assert.Equal("Revisar los textos legales del formulario de contacto", programa.Ui.Elementos("TaskSearch", "taskList"));
                programa.Ui.Elegir("TaskSearch", "taskList", 0);
                Assert.Equal("Proyecto: Web corporativa", programa.Ui.Texto("TaskSearch", "projectLabel"));

                // The click is only queued, so the test waits for the TaskSearch form to close
                // before asking the stub for the timer.
                programa.Ui.Pulsar("TaskSearch", "startButton");
                Programa.Esperar(() => !programa.Ui.Abierto("TaskSearch"));
                Assert.Equal("ev:12", Programa.TareaEnMarcha("everhour-ana"));
                Assert.False(programa.En(() => MainWindow.selfReference.pauseTop));
                Programa.Esperar(() => programa.Texto("taskName") == "Revisar los textos legales d...");
            }
        }

        // Tiempos muestra las cifras de hoy que calcularon los sustitutos
        [Fact]
        public void Tiempos()
        {
            using (var programa = new Programa(BarraTests.Ana()))
            {
                // 25800 seconds of work time is 7 h plus 600 s, shown as "7h 10m" on the chart.
                Programa.Esperar(() => programa.En(() => MainWindow.selfReference.dayDatas[DateTime.Today].atWorkTime) == 25800);
                programa.Menu("Tiempos");

                Assert.Equal("7h 10m", programa.Ui.Texto("TimeCharts", "Tiempo en el trabajo"));
                Assert.Equal("5h 35m", programa.Ui.Texto("TimeCharts", "Tiempo en Desktime"));
                // 5h 55m is 21300 s, the work time 25800 less the 4500 s of lunch and pincho time
                // that JornadaTests checks as totalOffline.
                Assert.Equal("5h 55m", programa.Ui.Texto("TimeCharts", "Tiempo real en Desktime"));
                Assert.Equal("1h 0m", programa.Ui.Texto("TimeCharts", "Comida"));
                Assert.Equal("0h 15m", programa.Ui.Texto("TimeCharts", "Pincho"));
                Assert.True(programa.En(() => MainWindow.selfReference.pauseTop));
            }
        }

        // Configurar guarda los campos en config.json, el arranque con Windows en el registro y limpia las recientes
        [Fact]
        public void Configurar()
        {
            Programa.Everhour("POST", "/timers", "everhour-luis", "{\"task\": \"ev:21\"}");
            // The config has no Everhour key, so the bar starts in its Desktime-only mode even
            // though the stub has ev:21 running for that account.
            using (var programa = new Programa(new Config { api_key_desktime = "desktime-luis", idleTime = "0" }))
            {
                Programa.Esperar(() => programa.Texto("taskName") == "Modo solo Desktime");
                programa.Menu("Configurar");
                programa.Ui.Escribir("ConfigForm", "apiKeyBox", "everhour-luis");
                programa.Ui.Escribir("ConfigForm", "maxTasksBox", "3");
                programa.Ui.Marcar("ConfigForm", "showTotalTimeCheck", false);
                programa.Ui.Marcar("ConfigForm", "startWithWindowsCheck", true);
                programa.Ui.Pulsar("ConfigForm", "saveButton");

                Programa.Esperar(() => programa.Texto("taskName") == "Barra de tiempos");
                Assert.DoesNotContain("(", programa.Texto("taskTime"));
                Config guardada = JsonConvert.DeserializeObject<Config>(File.ReadAllText(Path.Combine(Programa.Carpeta, "config.json")));
                Assert.Equal(new[] { "everhour-luis", "3", "false", "true" }, new[] { guardada.api_key, guardada.maxTasks, guardada.showTotalTime, guardada.startWithWindows });
                // The program runs inside the test process, so the Run value it writes is the path
                // of the test runner's executable.
                Assert.Equal(Application.ExecutablePath, programa.En(() => Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("Prirarix")));

                programa.Menu("Configurar");
                Assert.Equal("everhour-luis", programa.Ui.Texto("ConfigForm", "apiKeyBox"));
                programa.Ui.Marcar("ConfigForm", "startWithWindowsCheck", false);
                programa.Ui.Pulsar("ConfigForm", "saveButton");
                // Unticking the box removes the value rather than leaving it empty, and the save
                // is queued, so the test waits.
                Programa.Esperar(() => programa.En(() => Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").GetValue("Prirarix")) == null);

                programa.Menu("Configurar");
                programa.Ui.Pulsar("ConfigForm", "clearButton");
                Programa.Esperar(() => programa.Ui.Elementos(null, "Tareas recientes") == "");
                Assert.False(File.Exists(Path.Combine(Programa.Carpeta, "recentTasks.bin")));
            }
        }

        // Cerrar Prirarix pide confirmacion; "No" deja todo como estaba y "Sí" detiene el temporizador y termina
        [Fact]
        public void CerrarPrirarix()
        {
            Programa.Everhour("POST", "/timers", "everhour-ana", "{\"task\": \"ev:11\"}");
            using (var programa = new Programa(BarraTests.Ana()))
            {
                programa.Menu("Cerrar Prirarix");
                programa.Ui.Pulsar("CloseWarning", "noButton");
                Programa.Esperar(() => !programa.Ui.Abierto("CloseWarning"));
                // Joining the window thread with a zero timeout returns false while
                // Application.Run is still going, so "No" leaves the program running.
                Assert.False(programa.Ui.Terminado(0));
                Assert.Equal("ev:11", Programa.TareaEnMarcha("everhour-ana"));

                programa.Menu("Cerrar Prirarix");
                programa.Ui.Pulsar("CloseWarning", "yesButton");
                // "Sí" must end the window thread within 20 s; the stopped timer is then checked
                // in the stub.
                Assert.True(programa.Ui.Terminado(20000));
                Assert.Null(Programa.TareaEnMarcha("everhour-ana"));
            }
        }
    }
}
