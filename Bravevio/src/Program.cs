/*
 * Replaces Prirarix.exe in the working directory with the copy in temp, deletes that temp copy,
 * then starts the executable, printing Spanish progress messages. Any exception along the way is
 * caught and printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Bravevio
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("ACTUALIZANDO PRIRARIX :: ¡NO CIERRES ESTA VENTANA!");
            Console.WriteLine("Obteniendo la nueva version, un momento...");
            Thread.Sleep(5000);
            try
            {
                Console.WriteLine("Eliminando version antigua");
                // Paths are relative to the working directory, not the updater's location. The old
                // version is kept when no new one came down to temp.
                if (File.Exists("Prirarix.exe") && File.Exists("temp/Prirarix.exe")) { File.Delete("Prirarix.exe"); }
                Thread.Sleep(1000);
                Console.WriteLine("Copiando nueva version");
                // Overwrite is enabled, so the copy works whether or not the delete above ran.
                if (File.Exists("temp/Prirarix.exe")) { File.Copy("temp/Prirarix.exe", "Prirarix.exe", true); }
                Thread.Sleep(1000);
                Console.WriteLine("Eliminando temporales");
                // Runs unconditionally: File.Delete ignores an absent file but throws if the temp
                // directory is missing, which lands in the catch.
                File.Delete("temp/Prirarix.exe");

                // Starts whatever Prirarix.exe exists, old or new; if none does, this throws.
                Process.Start("Prirarix.exe");
                Thread.Sleep(1000);
                Console.WriteLine("¡Hecho!");
            }
            catch (Exception ex)
            {
                // Concatenating the exception prints its type, message and stack trace.
                Console.WriteLine("¡Vaya! Parece que el actualizador ha fallado. Comunicaselo al programador ASAP y pasale el mensaje de error. Mensaje de error: " + ex);
            }
        }
    }
}
