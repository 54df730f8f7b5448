/*
 * Polls the Everhour timer and time-record endpoints alongside Desktime_API and pushes the results
 * to the main window and to the MySQL workday store. GetCurrentTaskTimeAsync loops forever: every
 * 9 seconds it checks Desktime, starts GetUserRecordsAsync, reads the running timer, formats
 * durations and updates the recent-task list. GetUserRecordsAsync fills the shared DayData with
 * today's records and writes the day total through mainWindow.mysql. GetProfile stores the user id
 * that the records URL embeds, GetProjects and GetProjectTasks fill the project and task lists,
 * and ContinueCurrentTime and StopCurrentTime start or delete the timer.
 */
namespace Prirarix
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Threading.Tasks;
    using Prirarix.Classes;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public static class Everhour_API
    {
        /// <summary>
        /// Starts as "0", which is not empty, so the emptiness check in GetUserRecordsAsync passes
        /// even before GetProfile has stored a real id.
        /// </summary>
        public static string everhour_userId = "0";
        /// <summary>
        /// Set true after a successful poll or resume and false after a successful stop. When a
        /// poll fails while this is true, the cached task id is cleared.
        /// </summary>
        public static bool timeRunning = false;
        public static bool manuallyPause = false;
        public static Task_Asana currentAsanaTask;
        /// <summary>
        /// Id of the task seen on the previous successful poll. A differing id is what triggers the
        /// recent-task list update.
        /// </summary>
        public static string lastTaskId;
        /// <summary>
        /// Holds the first project id listed on the running timer's task.
        /// </summary>
        public static string currentProjectId;
        /// <summary>
        /// Shared by both polling methods. GetUserRecordsAsync replaces it with today's entry from
        /// mainWindow.dayDatas, and GetCurrentTaskTimeAsync writes the current durations into
        /// whichever instance it holds at that moment.
        /// </summary>
        private static DayData data = new DayData();
        public static List<Project> projects = new List<Project>();
        /// <summary>
        /// Must be assigned before any method here runs, because every method dereferences it
        /// without a null check.
        /// </summary>
        public static MainWindow mainWindow;

        /// <summary>
        /// Never returns. Each pass ends with a 9-second delay, or a 5-second delay when Desktime
        /// failed, so callers should start it without awaiting its completion.
        /// </summary>
        public static async Task GetCurrentTaskTimeAsync()
        {
            currentAsanaTask = new Task_Asana();
            while (true)
            {
                await Desktime_API.GetUserTimes(DateTime.Now, data);
                // A desktimeId of -1 marks a failed Desktime lookup. The loop then shows a
                // connecting state and retries after 5 seconds without contacting Everhour.
                if (Desktime_API.desktimeId == -1)
                {
                    Console.WriteLine("Id de Desktime incorrecta");
                    mainWindow.SetTaskName("Conectando...", "");
                    mainWindow.SetTaskTime("00h 00m (00h 00m)");
                    mainWindow.SetIcon(false, "Problema conectando con Desktime");
                    await Task.Delay(5000);
                    continue;
                }
                else
                {
                    try
                    {
                        // With no Everhour key, the else branch runs a Desktime-only mode and
                        // skips every Everhour request.
                        if (!string.IsNullOrEmpty(Config.self.api_key))
                        {
                            // The call is not awaited, so today's records and their 6-second delay
                            // run concurrently with the rest of this pass.
                            GetUserRecordsAsync();

                            if (mainWindow.mysql.connected)
                                mainWindow.SetIcon(true, "Sistemas correctos");

                            string html = string.Empty;
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/timers/current");

                            request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                            using (Stream stream = response.GetResponseStream())
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                html = reader.ReadToEnd();
                            }

                            JObject json = JObject.Parse(html);

                            var todayDuration = 0;
                            var currentTaskDuration = 0;

                            try
                            {
                                if (json != null)
                                {
                                    JToken jtoken;

                                    // Each field is parsed only if present. A non-numeric value
                                    // throws, and the inner catch logs it, leaving the unparsed
                                    // durations at 0.
                                    if (json.TryGetValue("duration", out jtoken))
                                        currentTaskDuration = int.Parse(json["duration"].ToString());
                                    if (json.TryGetValue("today", out jtoken))
                                        todayDuration = int.Parse(json["today"].ToString());
                                }
                            }
                            catch (Exception e)
                            {
                                Utils.WriteLine("No se pudo cuadrar el tiempo de la tarea " + e.ToString());
                            }

                            // The timer's "today" plus "duration" gives the displayed seconds. For
                            // example, 3000 + 600 = 3600, which falls into the hours branch below.
                            var duration = todayDuration + currentTaskDuration;
                            data.currentTaskDuration = currentTaskDuration;
                            data.duration = duration.ToString();

                            // If the response has no "task" token, the Newtonsoft indexer returns
                            // null and this line throws NullReferenceException. The outer catch
                            // then shows the "no task" state without logging it.
                            var myName = json["task"]["name"].ToString();
                            currentAsanaTask.id = json["task"]["id"].ToString();
                            var fullName = myName;
                            data.currentUserDate = json["userDate"].ToString();
                            currentProjectId = json["task"]["projects"][0].ToString();

                            // Names longer than 28 characters are cut to 28 and suffixed with
                            // "...". The untruncated name is still passed to SetTaskName as its
                            // second argument.
                            if (myName.Length > 28)
                            {
                                myName = myName.Substring(0, 28);
                                myName += "...";
                            }

                            mainWindow.SetTaskName(myName, fullName);

                            // Under an hour, integer division truncates. For example, 1500 seconds
                            // gives "25 min", and 59 seconds gives "0 min".
                            if (duration < 3600)
                                data.duration = (duration / 60).ToString() + " min";
                            else
                            {
                                // Minutes are rounded up before the split. For example, 3725
                                // seconds gives t = ceil(62.08) = 63, so hours = 1, minutes = 3,
                                // and the text is "1h 3m".
                                var t = Math.Ceiling((double)duration / 60);
                                var hours = (int)Math.Floor(t / 60);
                                var minutes = (int)(t - (hours * 60));
                                data.duration = hours.ToString() + "h " + minutes.ToString() + "m";
                            }


                            if (!string.IsNullOrEmpty(currentAsanaTask.id))
                            {
                                mainWindow.SetRenaudarTemporizadorToolStripMenuItem(true);
                                mainWindow.SetDetenerTemporizadorToolStripMenuItem(true);
                            }

                            mainWindow.ShowLoading(false);
                            manuallyPause = false;
                            timeRunning = true;

                            // The setting is compared as the literal string "true". todayDuration
                            // is the bracketed day total that GetUserRecordsAsync produced.
                            if (Config.self.showTotalTime == "true")
                                mainWindow.SetTaskTime(data.duration + " " + data.todayDuration);
                            else
                                mainWindow.SetTaskTime(data.duration);


                            // The recent-task list changes only when the polled task differs from
                            // the previous poll, so repeated polls of the same task write nothing.
                            if (currentAsanaTask.id != lastTaskId)
                            {
                                lastTaskId = currentAsanaTask.id;
                                currentAsanaTask.name = myName;
                                currentAsanaTask.id = lastTaskId;

                                Task_Asana recentAsanaTask = new Task_Asana()
                                {
                                    name = myName,
                                    id = lastTaskId
                                };

                                // The task's existing entry is removed first, so re-adding it
                                // moves it to the end without creating a duplicate.
                                var taskIndex = MainWindow.selfReference.recentTasks.taskList.FindIndex(f => f.id == recentAsanaTask.id);
                                if (taskIndex != -1)
                                    MainWindow.selfReference.recentTasks.taskList.RemoveAt(taskIndex);

                                // The oldest entry, at index 0, is evicted when the list is full.
                                // With maxTasks "8", a list of 8 drops one entry and gains one,
                                // staying at 8. A non-numeric maxTasks throws here, and the outer
                                // catch handles it.
                                if (MainWindow.selfReference.recentTasks.taskList.Count >= int.Parse(Config.self.maxTasks))
                                    MainWindow.selfReference.recentTasks.taskList.RemoveAt(0);

                                MainWindow.selfReference.recentTasks.taskList.Add(recentAsanaTask);

                                MainWindow.selfReference.SaveRecentTasks();
                            }
                        }
                        else
                        {
                            mainWindow.ShowLoading(false);
                            mainWindow.SetTaskTime("");

                            if (mainWindow.mysql != null && mainWindow.mysql.connected)
                            {
                                mainWindow.SetTaskName("Modo solo Desktime", "No hay API Key de Everhour");

                                if (mainWindow.mysql.connected)
                                    mainWindow.SetIcon(true, "Sistemas correctos");
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Exception texts containing "NullReference" or "400" are not logged,
                        // which covers the usual case of no running timer.
                        if (!e.ToString().Contains("NullReference") && !e.ToString().Contains("400"))
                            Utils.WriteLine("No se pudo sincronizar la tarea - " + e?.ToString(), LogType.warning);

                        mainWindow.ShowLoading(false);
                        mainWindow.SetTaskTime("");

                        if (mainWindow.mysql != null && mainWindow.mysql.connected)
                            mainWindow.SetTaskName("Sin tarea", "Selecciona una tarea para iniciar el temporizador");

                        // Only the cached id is cleared here. timeRunning keeps its value until a
                        // later poll or stop changes it.
                        if (timeRunning)
                            currentAsanaTask.id = String.Empty;
                    }
                }


                await Task.Delay(9000);
            }
        }

        /// <summary>
        /// Reads today's Everhour time records for everhour_userId, rebuilds data.tasks, formats
        /// the day total and pushes it to MySQL. Any failure is logged, and the method always ends
        /// with a 6-second delay.
        /// </summary>
        public static async Task GetUserRecordsAsync()
        {
            try
            {
                // On a day change, a fresh DayData is stored under today's date, and data is then
                // re-read from the dictionary, so later writes go to today's entry.
                if (DateTime.Today != mainWindow.currentDay)
                {
                    mainWindow.dayDatas.Add(DateTime.Today, new DayData());
                    mainWindow.currentDay = DateTime.Today;
                }

                mainWindow.dayDatas.TryGetValue(DateTime.Today, out data);

                string html = string.Empty;
                // from, to and date all use today's date in yyyy-MM-dd form, which limits the
                // query to a single day.
                var today = DateTime.Now.ToString("yyyy-MM-dd");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/users/"+ everhour_userId +"/time" + "?from=" + today + "&to=" + today + "&date=" + today);

                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                JArray jarray = JArray.Parse(html);

                var totalTime = 0f;

                // Cleared first so task ids missing from today's records do not survive. Within
                // the loop, a later history entry with the same id overwrites the earlier value.
                data.tasks.Clear();
                foreach (JToken tok in jarray)
                {
                    

                    try
                    {
                        // Records whose task name is exactly "Pincho" are left out of the total.
                        // Records lacking a name or time are skipped silently by the empty catch.
                        if (tok["task"]["name"].ToString() != "Pincho")
                            totalTime += int.Parse(tok["time"].ToString());
                    }
                    catch (Exception e) { }

                    foreach (var stok in tok["history"])
                    {
                        try
                        {
                            if (data.tasks.ContainsKey(stok["id"].ToString()))
                                data.tasks[stok["id"].ToString()] = int.Parse(stok["time"].ToString());
                            else
                                data.tasks.Add(stok["id"].ToString(), int.Parse(stok["time"].ToString()));
                        }
                        catch (Exception e) {}
                    }

                    // This is recomputed after each record, so the last pass reflects every
                    // record. An empty array leaves todayDuration unchanged. For example,
                    // currentTaskDuration 600 and totalTime 4500 give 85 minutes, which displays
                    // as "(1h 25m)".
                    var totalMinutes = (data.currentTaskDuration + totalTime) / 60;
                    double hours = Math.Floor(totalMinutes / 60);
                    double restMinutes = Math.Round(totalMinutes % 60);

                    data.todayDuration = "(" + hours.ToString() + "h " + restMinutes.ToString() + "m)";

                    if (Config.self.showTotalTime == "true")
                        mainWindow.SetTaskTime(data.duration + " " + data.todayDuration);

                    // Converts back to whole seconds. In the example above, 85 minutes gives 5100.
                    data.realEverhourTime = (int)Math.Round(totalMinutes * 60);
                    while (mainWindow.mysql == null) await Task.Delay(100);
                    // The workday is written only when MySQL is connected, a user id is set and
                    // Desktime returned a valid id. Otherwise the icon reports whichever service
                    // failed, and the Everhour message is set last when both fail.
                    if (mainWindow.mysql.connected && !(String.IsNullOrEmpty(everhour_userId)) && Desktime_API.desktimeId > -1)
                    {
                        await mainWindow.mysql.UpdateWorkday(DateTime.Now, data);
                        mainWindow.SetIcon(true, "Sistemas correctos");
                    }
                    else
                    {

                        if (Desktime_API.desktimeId == -1)
                            mainWindow.SetIcon(false, "Problema conectando con Desktime");

                        if (String.IsNullOrEmpty(everhour_userId))
                            mainWindow.SetIcon(false, "Problema conectando con Everhour");
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLine("No se pudo recuperar el listado de tiempos: " + e);
            }

            await Task.Delay(6000);
        }

        /// <summary>
        /// Restarts the timer on currentAsanaTask.id with a POST to /timers. It shows the loading
        /// state, which the next successful poll turns off. The flags change only if the request
        /// succeeds.
        /// </summary>
        public static void ContinueCurrentTime()
        {
            try
            {
                mainWindow.SetTaskName("","");
                mainWindow.ShowLoading(true);
                Utils.WriteLine("Renaudando el temporizador", LogType.log);
                string html = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/timers");

                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                request.Method = "POST";
                request.ContentType = "application/json";

                // The JSON body is built by string concatenation and encoded as ASCII.
                // ContentLength must be set from the byte count before the request stream is
                // opened.
                string postString = "{\"task\": \"" + currentAsanaTask.id + "\"}";

                var data = System.Text.Encoding.ASCII.GetBytes(postString);

                request.ContentLength = data.Length;

                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                manuallyPause = false;
                timeRunning = true;
            }
            catch (Exception e)
            {
                if (!e.ToString().Contains("NullReference") && !e.ToString().Contains("400"))
                    Utils.WriteLine("No se pudo renaudar el temporizador. No hubo API key o fallo la peticion al servidor " + e, LogType.log);
            }
        }

        /// <summary>
        /// Deletes the running timer. timeRunning is cleared only after the server responds
        /// successfully. As with resuming, the next poll restores the task name and hides the
        /// loading state.
        /// </summary>
        public static void StopCurrentTime()
        {
            try
            {
                mainWindow.SetTaskName("","");
                mainWindow.ShowLoading(true);
                Utils.WriteLine("Deteniendo el temporizador", LogType.log);
                string html = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/timers/current");

                request.Method = "DELETE";
                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                timeRunning = false;

                JObject json = JObject.Parse(html);
            }
            catch (Exception e)
            {
                if (!e.ToString().Contains("NullReference") && !e.ToString().Contains("400"))
                    Utils.WriteLine("No se pudo detener el temporizador. No hubo API key o fallo la peticion al servidor " + e, LogType.log);
            }

        }

        /// <summary>
        /// Fetches /users/me and stores its "id" in everhour_userId for use in the records URL. The
        /// method then waits 9 seconds whether or not the fetch succeeded.
        /// </summary>
        public static async Task GetProfile()
        {
            try
            {
                Utils.WriteLine("Obteniendo el perfil del usuario", LogType.log);
                string html = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/users/me");

                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                request.Method = "GET";
                request.ContentType = "application/json";
     
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }
              
                JObject json = JObject.Parse(html);


                everhour_userId = json["id"].ToString();
                Utils.WriteLine("Everhour User Id: " + everhour_userId, LogType.log);
            }
            catch (Exception e)
            {
                if (!e.ToString().Contains("NullReference") && !e.ToString().Contains("400"))
                    Utils.WriteLine("No se pudo obtener el perfil del usuario - " + e?.ToString(), LogType.warning);
            }

            await Task.Delay(9000);
        }

        /// <summary>
        /// Replaces the projects list with every element of the /projects array, each deserialized
        /// into a Project.
        /// </summary>
        public static async Task GetProjects()
        {
            // The list is cleared before the request, so a failed request leaves it empty rather
            // than stale.
            projects.Clear();

            try
            {
                Utils.WriteLine("Obteniendo los proyectos disponibles", LogType.log);

                string html = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/projects");

                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                request.Method = "GET";
                request.ContentType = "application/json";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                await Task.Delay(500);

                JArray jArray = JArray.Parse(html);

                foreach (var tok in jArray.Children())
                {
                    Project project = JsonConvert.DeserializeObject<Project>(tok.ToString());
                    projects.Add(project);
                }
            }
            catch (Exception e)
            {
                Utils.WriteLine("No se pudieron obtener los proyectos " + e?.ToString(), LogType.warning);
            }
        }

        /// <summary>
        /// Replaces project.tasks with the tasks returned for the project's id. The method logs the
        /// resulting count.
        /// </summary>
        public static async Task GetProjectTasks(Project project)
        {
            try
            {
                Utils.WriteLine("Obteniendo las tareas del proyecto " + project.name, LogType.log);

                string html = string.Empty;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["everhour_url"] + "/projects/" + project.id + "/tasks");

                request.Headers.Add("X-Api-Key", MainWindow.config.api_key);

                request.Method = "GET";
                request.ContentType = "application/json";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                {
                    html = reader.ReadToEnd();
                }

                await Task.Delay(500);

                // Clearing happens only after a successful response, so a failed request keeps the
                // project's previous tasks. A parse or deserialize failure partway through can
                // leave the list partly filled.
                project.tasks.Clear();

                JArray jArray = JArray.Parse(html);

                foreach (var tok in jArray.Children())
                {
                    project.tasks.Add(JsonConvert.DeserializeObject<Task_Asana>(tok.ToString()));
                }

                Utils.WriteLine(project.name + " - numero de tareas " + project.tasks.Count.ToString(), LogType.log);
            }
            catch (Exception e)
            {
                Utils.WriteLine("No se pudieron obtener las tareas del proyecto " + e?.ToString(), LogType.warning);
            }
        }

    }
}
