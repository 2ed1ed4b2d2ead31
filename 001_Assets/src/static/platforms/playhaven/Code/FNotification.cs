using System;
using System.Collections.Generic;

// Local notifications and the app icon's badge. Nothing is shown on this machine: the scheduled notifications
// are kept in a list until they are cleared.
public class FNotification
{
    protected class Entry
    {
        public string Text;
        public DateTime FireTime;
        public int BadgeNumber;
    }

    protected static List<Entry> mScheduled = new List<Entry>();
    protected static int mBadgeNumber;

    // Schedules the text to show in that many seconds, setting the badge to badgeNumber.
    public static void Create(string text, int seconds, int badgeNumber)
    {
        mScheduled.Add(new Entry { Text = text, FireTime = DateTime.UtcNow.AddSeconds(seconds), BadgeNumber = badgeNumber });
    }

    public static void ClearAll()
    {
        mScheduled.Clear();
    }

    public static void SetBadgeNumber(int badgeNumber)
    {
        mBadgeNumber = badgeNumber;
    }
}
