// Stand-in for the Xiti analytics and local-notification bridge (Xitti), for running the game outside Unity: it records the calls.
using System.Collections.Generic;
using UnityEngine;

public static class Xitti
{
	internal static readonly List<string[]> pages = new List<string[]>();
	// Scheduled local notifications by id: delay in ms, title, text, flag. Never shown.
	internal static readonly Dictionary<int, object[]> notifications = new Dictionary<int, object[]>();

	public static void SetPage(string page) { pages.Add(new[] { page }); }
	public static void SetPage(string page, string a, string b, string c) { pages.Add(new[] { page, a, b, c }); }
	public static void SetPage(string page, string a, string b, string c, string d, string e) { pages.Add(new[] { page, a, b, c, d, e }); }

	// A screen closer to square than 3:2 (such as 4:3) is a tablet's.
	public static bool IsTablet()
	{
		return Mathf.Max(Screen.width, Screen.height) < 1.5f * Mathf.Min(Screen.width, Screen.height);
	}

	public static void ScheduleLocalNotification(int delayMs, int id, string title, string text, bool flag)
	{
		notifications[id] = new object[] { delayMs, title, text, flag };
	}

	public static void CancelLocalNotification(int id) { notifications.Remove(id); }

	// No badge is shown, so there is none to reset.
	public static void ResetBadgeNumber() { }
}
