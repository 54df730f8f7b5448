using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace Prirarix.Tests
{
    /// <summary>
    /// Carpeta temporal con Prirarix.exe, updater.exe y sus librerias, donde corren como procesos
    /// propios con la copia de App.config que apunta a los sustitutos.
    /// </summary>
    public sealed class Instalacion : IDisposable
    {
        public static readonly string Compilado = AppDomain.CurrentDomain.BaseDirectory;

        public readonly string Ruta = Path.Combine(Path.GetTempPath(), "prirarix-" + Guid.NewGuid().ToString("N"));

        public Instalacion()
        {
            Directory.CreateDirectory(Ruta);
            foreach (string fichero in Directory.GetFiles(Compilado)) File.Copy(fichero, Path.Combine(Ruta, Path.GetFileName(fichero)));
            File.Copy(Path.Combine(Compilado, "Prirarix.Tests.dll.config"), Path.Combine(Ruta, "Prirarix.exe.config"), true);
        }

        public string this[string fichero] => Path.Combine(Ruta, fichero);

        public void Configurar(Config config) => File.WriteAllText(this["config.json"], JsonConvert.SerializeObject(config));

        // Apunta la copia de App.config a otro servidor de descargas
        public void Descargas(string direccion) => File.WriteAllText(this["Prirarix.exe.config"], File.ReadAllText(this["Prirarix.exe.config"]).Replace("127.0.0.1:8703", direccion));

        public Process Iniciar(string programa = "Prirarix.exe")
        {
            ProcessStartInfo inicio = new ProcessStartInfo("mono", programa) { WorkingDirectory = Ruta, UseShellExecute = false };
            inicio.EnvironmentVariables["XDG_DOWNLOAD_DIR"] = this["Downloads"];
            return Process.Start(inicio);
        }

        public static int Ejecutar(string programa, string argumentos)
        {
            Process proceso = Process.Start(programa, argumentos);
            proceso.WaitForExit();
            return proceso.ExitCode;
        }

        // Termina lo que siga corriendo en la carpeta, tambien lo que arranco otro programa
        public void Dispose()
        {
            Ejecutar("bash", "-c 'for p in /proc/[0-9]*; do [ \"$(readlink $p/cwd)\" = \"" + Ruta + "\" ] && kill -9 ${p#/proc/}; done; true'");
            Directory.Delete(Ruta, true);
        }
    }
}
