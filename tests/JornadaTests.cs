using Prirarix.Classes;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Prirarix.Tests
{
    public class JornadaTests
    {
        // El total de hoy: sin el registro "Pincho" y en la forma "(2h 5m)"; la jornada de hoy en MySQL
        [Fact]
        public void TotalDeHoyYJornada()
        {
            Programa.Sql("DELETE FROM workday WHERE desktimeId = @p0", 203);
            Programa.Everhour("DELETE", "/timers/current", "everhour-eva");
            using (var programa = new Programa(new Config { api_key = "everhour-eva", api_key_desktime = "desktime-eva", idleTime = "0" }))
            {
                Programa.Esperar(() => programa.En(() => MainWindow.selfReference.dayDatas[DateTime.Today].todayDuration) == "(2h 5m)");
                Programa.Esperar(() => 7500.Equals(Programa.Sql("SELECT realEverhourTime FROM workday WHERE day = @p0 AND desktimeId = @p1", DateTime.Today, 203)));
                Programa.Esperar(() => 10800.Equals(Programa.Sql("SELECT atWorkTime FROM workday WHERE day = @p0 AND desktimeId = @p1", DateTime.Today, 203)));
            }
        }

        // La jornada anterior (el viernes si hoy es lunes) toma las cifras de Desktime y conserva su tiempo de Everhour
        [Fact]
        public void RefrescaLaJornadaAnterior()
        {
            DateTime anterior = DateTime.Today.AddDays(DateTime.Today.DayOfWeek == DayOfWeek.Monday ? -3 : -1);
            Programa.Sql("DELETE FROM workday WHERE desktimeId = @p0", 202);
            Programa.Sql("INSERT INTO workday (day, desktimeId, realEverhourTime) VALUES (@p0, @p1, @p2)", anterior, 202, 4321);

            using (var programa = new Programa(new Config { api_key = "everhour-luis", api_key_desktime = "desktime-luis", idleTime = "0" }))
            {
                Programa.Esperar(() => 7200.Equals(Programa.Sql("SELECT atWorkTime FROM workday WHERE day = @p0 AND desktimeId = @p1", anterior, 202)), 60);
                Assert.Equal(4321, Programa.Sql("SELECT realEverhourTime FROM workday WHERE day = @p0 AND desktimeId = @p1", anterior, 202));
            }
        }

        // Reglas del tiempo offline de Desktime: nombre de la lista de pincho, de la de comida, otro nombre y una app mal formada
        [Fact]
        public async Task TiempoOffline()
        {
            new Config { api_key_desktime = "desktime-ana" };
            DayData data = new DayData { shownAlert = true };

            await Desktime_API.GetUserTimes(DateTime.Today, data);

            Assert.Equal(201, Desktime_API.desktimeId);
            Assert.Equal(900, data.pinchoTime);
            Assert.Equal(3600, data.lunchTime);
            Assert.Equal(4500, data.totalOffline);
            Assert.Equal(25800 - 4500, data.realDesktimeTime);
        }

        // El log se recorta a sus 50 ultimas lineas al llegar a 1000
        [Fact]
        public void RecortaElLog()
        {
            string log = Path.Combine(Programa.Carpeta, "prirarix.log");
            File.WriteAllLines(log, Enumerable.Range(1, 1000).Select(i => "linea " + i));

            Utils.WriteLine("Prueba del log", LogType.warning);

            string[] lineas = File.ReadAllLines(log);
            Assert.Equal(51, lineas.Length);
            Assert.Equal("linea 951", lineas[0]);
            Assert.Matches(@"^w \| \d+mb \| \d+-\d+-\d+ \d+:\d+:\d+ \| Prueba del log$", lineas[50]);
        }
    }
}
