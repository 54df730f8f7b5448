/*
 * Saves and loads one workday row per Desktime user and day in a MySQL table. Connect only opens
 * and closes a connection to check the server, then sets connected and, on failure, logs a warning
 * and changes the main window's icon. UpdateWorkday inserts the row for the given day or
 * overwrites the existing one, then writes the row id back into the DayData. GetWorkday reads that
 * same day's row into a DayData. Each method opens its own connection, and the user identity comes
 * from static fields of Desktime_API and Everhour_API, which must be filled before either data
 * method runs.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using MySql.Data.MySqlClient;

namespace Prirarix.Classes
{
    /// <summary>
    /// Guarda en MySQL una jornada (tabla workday, ver schema.sql) por usuario de Desktime y dia.
    /// </summary>
    public class MySQL_Parser
    {
        /// <summary>
        /// Set only by Connect; UpdateWorkday and GetWorkday do not check it before opening their
        /// own connections.
        /// </summary>
        public bool connected = false;
        private MainWindow mainWindow;
        /// <summary>
        /// Read when the object is constructed; if the config has no "prirarix" entry, the indexer
        /// returns null and the constructor throws.
        /// </summary>
        private string connectionString = ConfigurationManager.ConnectionStrings["prirarix"].ConnectionString;

        /// <summary>
        /// Shared by the INSERT and the SELECT. Adding a column also means adding its placeholder
        /// to VALUES, to the UPDATE list, a parameter, and a read in GetWorkday.
        /// </summary>
        private const string columns = "startTime, endTime, atWorkTime, desktimeTime, realDesktimeTime, realEverhourTime, lunchTime, pinchoTime, totalOffline, requiredDailyTime";

        public MySQL_Parser(MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;
        }

        // Comprueba que el servidor responde
        public void Connect()
        {
            // Errors are caught here rather than passed to the caller, so a failed check only
            // leaves connected false.
            try
            {
                using (MySqlConnection connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                }

                connected = true;
                Utils.WriteLine("Conectado a la base de datos", LogType.log);
            }
            catch (Exception e)
            {
                connected = false;
                Utils.WriteLine("No se pudo conectar con la base de datos " + e?.ToString(), LogType.warning);
                mainWindow.SetIcon(false, "Problema conectando con la base de datos");
            }
        }

        // Inserta o actualiza la jornada del dia y guarda su id en data.idWorkday
        public async Task UpdateWorkday(DateTime date, DayData data)
        {
            // Unlike Connect, this method catches nothing: connection or SQL errors reach the
            // awaiting caller.
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                await connection.OpenAsync();

                // The UPDATE list leaves out day and desktimeId, so an existing row keeps those
                // values and all other columns are overwritten.
                MySqlCommand command = new MySqlCommand("INSERT INTO workday (day, desktimeId, everhourId, userName, email, " + columns + ") " +
                    "VALUES (@day, @desktimeId, @everhourId, @userName, @email, @startTime, @endTime, @atWorkTime, @desktimeTime, @realDesktimeTime, @realEverhourTime, @lunchTime, @pinchoTime, @totalOffline, @requiredDailyTime) " +
                    "ON DUPLICATE KEY UPDATE id = LAST_INSERT_ID(id), everhourId = @everhourId, userName = @userName, email = @email, startTime = @startTime, endTime = @endTime, atWorkTime = @atWorkTime, desktimeTime = @desktimeTime, " +
                    "realDesktimeTime = @realDesktimeTime, realEverhourTime = @realEverhourTime, lunchTime = @lunchTime, pinchoTime = @pinchoTime, totalOffline = @totalOffline, requiredDailyTime = @requiredDailyTime", connection);

                // Date drops the time of day, so a 9:15 call and a 17:40 call on the same day
                // target the same row.
                command.Parameters.AddWithValue("@day", date.Date);
                // Static, application-wide values, so every saved row belongs to whichever user
                // the APIs last loaded.
                command.Parameters.AddWithValue("@desktimeId", Desktime_API.desktimeId);
                command.Parameters.AddWithValue("@everhourId", Everhour_API.everhour_userId);
                command.Parameters.AddWithValue("@userName", Desktime_API.userName);
                command.Parameters.AddWithValue("@email", Desktime_API.email);
                command.Parameters.AddWithValue("@startTime", data.startTime);
                command.Parameters.AddWithValue("@endTime", data.endTime);
                command.Parameters.AddWithValue("@atWorkTime", data.atWorkTime);
                command.Parameters.AddWithValue("@desktimeTime", data.desktimeTime);
                command.Parameters.AddWithValue("@realDesktimeTime", data.realDesktimeTime);
                command.Parameters.AddWithValue("@realEverhourTime", data.realEverhourTime);
                command.Parameters.AddWithValue("@lunchTime", data.lunchTime);
                command.Parameters.AddWithValue("@pinchoTime", data.pinchoTime);
                command.Parameters.AddWithValue("@totalOffline", data.totalOffline);
                command.Parameters.AddWithValue("@requiredDailyTime", data.requiredDailyTime);
                await command.ExecuteNonQueryAsync();

                // LAST_INSERT_ID(id) deja el id de la fila tambien cuando ya existia
                data.idWorkday = command.LastInsertedId.ToString();
            }
        }

        // Carga en data la jornada guardada de ese dia; si no hay ninguna data no cambia
        public async Task GetWorkday(DateTime date, DayData data)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                await connection.OpenAsync();

                // Looks the row up by day and Desktime id; the Everhour id plays no part in the
                // match.
                MySqlCommand command = new MySqlCommand("SELECT id, " + columns + " FROM workday WHERE day = @day AND desktimeId = @desktimeId", connection);
                command.Parameters.AddWithValue("@day", date.Date);
                command.Parameters.AddWithValue("@desktimeId", Desktime_API.desktimeId);

                using (var reader = await command.ExecuteReaderAsync())
                {
                    // Only the first row is read if the query returns more than one.
                    if (await reader.ReadAsync())
                    {
                        data.idWorkday = reader["id"].ToString();
                        // ToString on a NULL column gives an empty string, while Convert.ToInt32
                        // on a NULL column throws InvalidCastException.
                        data.startTime = reader["startTime"].ToString();
                        data.endTime = reader["endTime"].ToString();
                        data.atWorkTime = Convert.ToInt32(reader["atWorkTime"]);
                        data.desktimeTime = Convert.ToInt32(reader["desktimeTime"]);
                        data.realDesktimeTime = Convert.ToInt32(reader["realDesktimeTime"]);
                        data.realEverhourTime = Convert.ToInt32(reader["realEverhourTime"]);
                        data.lunchTime = Convert.ToInt32(reader["lunchTime"]);
                        data.pinchoTime = Convert.ToInt32(reader["pinchoTime"]);
                        data.totalOffline = Convert.ToInt32(reader["totalOffline"]);
                        data.requiredDailyTime = Convert.ToInt32(reader["requiredDailyTime"]);
                    }
                }
            }
        }
    }
}
