/*
 * Plain container of one day's times; Desktime_API.GetUserTimes zeroes and refills its Desktime
 * counters, and shownAlert stops its error dialog from repeating.
 */
using System.Collections.Generic;

namespace Prirarix.Classes
{
	public class DayData
	{
		public string idWorkday = "";
		public int totalOffline = 0;
		public int atWorkTime = 0;
		public int desktimeTime = 0;
		/// <summary>
		/// Set to atWorkTime minus totalOffline.
		/// </summary>
		public int realDesktimeTime = 0;

		public bool shownAlert = false;

		public string startTime = "";
		public string endTime = "";
		public int lunchTime = 0;
		public int pinchoTime = 0;
		public int currentTaskDuration = 0;
		public int realEverhourTime = 0;
		public int requiredDailyTime = 29400;
		public string duration;
		public string todayDuration;
		public Dictionary<string, int> tasks = new Dictionary<string, int>();
		public string currentUserDate;
	}
}
