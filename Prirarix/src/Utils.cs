using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Prirarix
{
    public class Utils
    {
        /// <summary>
        /// Write to LOG file App folder
        /// </summary>
        /// <param name="message">TEXT MESSAGE</param>
        public static void WriteLine(string message)
        {
            WriteLog(message, LogType.log);
        }

        /// <summary>
        /// Write to LOG file App folder
        /// </summary>
        /// <param name="message">TEXT MESSAGE</param>
        /// <param name="type">LOG TYPE</param>
        public static void WriteLine(string message, LogType type)
        {
            WriteLog(message, type);
        }

        /// <summary>
        /// Each entry ends up as "type letter | memory mb | time | text", e.g. "l | 45mb | Y-M-D
        /// h:m:s | text". Date and time parts are not zero-padded.
        /// </summary>
        private static void WriteLog(string message, LogType type)
        {
            //Показываем в консоль одновременно
            Console.WriteLine(message);

            DateTime writeTime = DateTime.Now;

            //Добавляем к сообщению информацию о потраченной памяти и времени
            message = message.Insert(0, writeTime.Year + "-" + writeTime.Month + "-" + writeTime.Day + " " + writeTime.Hour + ":" + writeTime.Minute + ":" + writeTime.Second + " | ");
            // Inserted after the time but at position 0, so memory comes before the time.
            message = message.Insert(0, (Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024) + "mb | ");

            //Удаляем переносы, если они есть
            message = message.Replace("\n", string.Empty);

            //Добавляем тип
            message = message.Insert(0, (type.ToString()[0] + " | "));

            //Добавляем конец строки
            message += "\n";

            //Определяем файл лога
            string workingDir = System.Windows.Forms.Application.ExecutablePath;
            // Cutting at the last directory separator leaves the program's folder.
            int cutPos = workingDir.LastIndexOf(Path.DirectorySeparatorChar);
            workingDir = workingDir.Substring(0, cutPos);

            // Ensures ReadAllLines has a file on the first write.
            if (!File.Exists(workingDir + "/prirarix.log"))
                File.WriteAllText(workingDir + "/prirarix.log", "");

            //Если в логе 1000 строк или больше - удаляем более старые (оставляем 50)
            string[] log = File.ReadAllLines(workingDir + "/prirarix.log");
            if (log.Length < 1000)
            { }
            else
            {
                // Reached only at 1000 or more lines, so the loop starts at 950 or higher. The new
                // entry is appended after the trim, leaving 51 lines.
                string[] cleared = new string[50];
                int index = 0;

                for (int i = log.Length-50; i < log.Length; i++)
                { cleared[index] = log[i]; index++; }

                File.WriteAllLines(workingDir + "/prirarix.log", cleared);
            }

            //Записываем в лог файл
            File.AppendAllText(workingDir + "/prirarix.log", message);
        }
    }
}
