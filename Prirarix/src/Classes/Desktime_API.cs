/*
 * Fetches one day's Desktime app data for the configured API key and folds it into a DayData.
 * GetUserTimes reads the day totals and the arrival and leave strings, then sums offline entries
 * whose lowercased name exactly matches a word list, as break time or lunch time. The employee id,
 * name and email go into static fields shared by every caller, and a desktimeId of -1 marks a
 * failed fetch.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;


namespace Prirarix.Classes
{
	public static class Desktime_API
	{
		/// <summary>
		/// Matched by whole-string equality after lowercasing, so "Café" counts but "café rápido"
		/// does not.
		/// </summary>
		public static List<string> excludedOffline_pincho = new List<string>() { "pincho", "cafe", "café", "pinchar", "pinchando", "almuerzo", "pinxo", "pinchu", "pinxu", "almorzar", "baño", "personal", "dientes", "pinchaco", "pinchin", "cafetín", "cafetin" };
		public static List<string> excludedOffline_comida = new List<string>() { "comida", "comer", "comiendo"};

		public static async Task GetUserTimes(DateTime date, DayData dayData)
		{
			// Zeroed first so repeated calls for the same DayData don't accumulate; they stay zero
			// if the request fails.
			dayData.totalOffline = 0;
			dayData.pinchoTime = 0;
			dayData.lunchTime = 0;

			string html = string.Empty;

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["desktime_url"] + "/api/v2/json/employee/apps?apiKey=" + Config.self.api_key_desktime + "&date=" + date.ToString("yyyy-MM-dd"));
				request.Method = "GET";
				request.ContentType = "application/json";

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (Stream stream = response.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							html = reader.ReadToEnd();
						}
					}
				}

				JObject json = JObject.Parse(html);
				dayData.desktimeTime = int.Parse(json["desktimeTime"].ToString());
				dayData.atWorkTime = int.Parse(json["atWorkTime"].ToString());
				// Overwrites the shared static fields on every successful call.
				desktimeId = int.Parse(json["id"].ToString());
				userName = json["name"].ToString();
				email = json["email"].ToString();

				dayData.startTime = json["arrived"].ToString();
				dayData.endTime = json["left"].ToString();

				foreach (var jToken in json["apps"])
				{
					foreach (var section in jToken)
					{
							foreach (var app in section)
							{
								// An unparsable entry abandons only the remaining items of this
								// app; sums already added stay.
								try
								{
									// Offline sections are recognised by searching the token's
									// serialized JSON text, not a specific property.
									if(app.ToString().Contains("(offline time)"))
									{
										foreach (var item in app)
										{
											var offlineName = item.Value<string>("name").ToLower();

											if (excludedOffline_pincho.Contains(offlineName))
											{
												var time = int.Parse(item.Value<string>("duration"));
												dayData.totalOffline += time;
												dayData.pinchoTime += time;
											}
											else if (excludedOffline_comida.Contains(offlineName))
											{
												var time = int.Parse(item.Value<string>("duration"));
												dayData.totalOffline += time;
												dayData.lunchTime += time;
											}
										}
									}
								}
								catch (System.Exception e)
								{
									Utils.WriteLine("No se pudo deserializar el json de la App de Desktime: " + e?.ToString(), LogType.log);
								}
							}
					}
				}

				// For example, atWorkTime 30000 and totalOffline 3600 give 26400.
				dayData.realDesktimeTime = dayData.atWorkTime - dayData.totalOffline;
				await Task.Delay(500);
			}
			catch (System.Exception e)
			{
				Utils.WriteLine("Exception producida Desktime");
				// The dialog appears once per DayData, since shownAlert is set after the first
				// failure.
				if(!dayData.shownAlert)
					MessageBox.Show("IMPORTANTE. No se ha podido recuperar información desde Desktime. Revisa el API Key en la configuración.", "Prirarix - Error Desktime", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				desktimeId = -1;
				dayData.shownAlert = true;
			}
		}

		public static string userName = "";
		public static string email = "";
		public static int desktimeId = -1;
	}

	public class Desktime_App
	{
		public string app = "";
		public string name = "";
		string type = "";
		string category_id = "";
		public int duration = 0;
	}
}
