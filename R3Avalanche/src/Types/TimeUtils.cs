/*
 * Formats DateTime and TimeSpan values as display, speech, compact and relative strings, and
 * rounds them to hours, seconds or milliseconds. Methods that pass
 * LanguageHub.ClientLanguage.CurrentUICulture follow the client's chosen culture. Those that call
 * ToShortTimeString, ToLongDateString or ToLongTimeString follow the thread's current culture
 * instead. GetSpeechString and GetScenarioTimeString build on GetDayDisplayString and
 * GetDateDisplayString, the double overloads convert seconds to a TimeSpan first, and
 * TimeSpanToReadableString uses UnitsToString for each unit. Relative descriptions measure against
 * DateTime.UtcNow, so their inputs are compared as UTC times.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public static class TimeUtils
    {
        public static DateTime RoundUpToNextHour(DateTime dateTime)
        {
            // Adds one hour, then subtracts the original minutes and seconds, so 10:25:40 becomes
            // 11:25:40 and then 11:00:00; a time already on the hour, such as 10:00:00, still
            // moves to 11:00:00.
            DateTime nextHours = dateTime.AddHours(1);
            nextHours = nextHours.AddMinutes(-dateTime.Minute);
            nextHours = nextHours.AddSeconds(-dateTime.Second);
            return nextHours;
        }
        public static string GetDayDisplayString(DateTime dateTime)
        {
            // The custom "dddd" format gives the full weekday name in the client UI culture, for
            // example "Friday" in English.
            return dateTime.ToString("dddd", LanguageHub.ClientLanguage.CurrentUICulture);
        }
        public static string GetMonthDisplayString(DateTime dateTime)
        {
            // A format string of exactly "MMMM" is read as a custom format and yields only the
            // full month name.
            return dateTime.ToString("MMMM", LanguageHub.ClientLanguage.CurrentUICulture);
        }
        public static string GetTimeDisplayString(DateTime new_scenario_time)
        {
            // "t" is the standard short time pattern, so the hour style and any AM/PM markers
            // follow the client UI culture.
            return new_scenario_time.ToString("t", LanguageHub.ClientLanguage.CurrentUICulture);
        }
        public static string GetSpeechString(DateTime dateTime)
        {
            // ToShortTimeString follows the thread's current culture, not the client culture used
            // for the day name. Uppercasing first lets lowercase markers match too, so "3:05 pm"
            // becomes "3:05 P.M." and the result reads like "Friday, 3:05 P.M."; cultures without
            // AM/PM markers pass through unchanged.
            string timeString = dateTime.ToShortTimeString().ToUpper();
            timeString = timeString.Replace("AM", "A.M.");
            timeString = timeString.Replace("PM", "P.M.");
            return GetDayDisplayString(dateTime) + ", " + timeString;
        }
        public static string GetReadableString(DateTime dateTime)
        {
            // Both parts use the thread's current culture and are joined by a single space.
            return String.Format("{0} {1}", dateTime.ToLongDateString(), dateTime.ToShortTimeString());
        }
        public static string GetDateDisplayString(DateTime dateTime)
        {
            var culture = LanguageHub.ClientLanguage.CurrentUICulture;
            // Starts from the culture's long date pattern and strips the weekday token together
            // with its neighbouring comma or space, so the en-US pattern "dddd, MMMM d, yyyy"
            // becomes "MMMM d, yyyy". The comma forms are replaced before the space-only forms so
            // that no stray comma is left behind.
            string pattern = culture.DateTimeFormat.LongDatePattern;
            pattern = pattern.Replace("dddd, ", "");
            pattern = pattern.Replace("dddd ", "");//In case the format used for Japanese is like: dddd, 年 M 月 d 日
            pattern = pattern.Replace(", dddd", "");
            pattern = pattern.Replace(" dddd", "");//In case the format used for Japanese is like: yyyy年M月d日 dddd,
            return dateTime.ToString(pattern, culture);
        }
        public static string GetScenarioTimeString(DateTime dateTime)
        {
            // Joins weekday, date and long time with ", ". The date comes from
            // GetDateDisplayString, which has its weekday removed so the day is not printed twice,
            // and the time part uses the thread's current culture.
            return GetDayDisplayString(dateTime) + ", " + GetDateDisplayString(dateTime) + ", " + dateTime.ToLongTimeString();
        }
        public static string SessionTimeToString(this TimeSpan time)
        {
            // Hours, Minutes and Seconds are components, not totals, so whole days are dropped:
            // 3725 seconds gives "01:02:05", while 1 day 2 hours gives "02:00:00".
            int hours = time.Hours;
            int minutes = time.Minutes;
            int seconds = time.Seconds;
            return String.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
        }

        public static string SessionTimeToString(double seconds)
        {
            return SessionTimeToString(TimeSpan.FromSeconds(seconds));
        }

        public static string SessionTimeToCompactString(double seconds)
        {
            return SessionTimeToCompactString(TimeSpan.FromSeconds(seconds));
        }
        public static string SessionTimeToCompactString(TimeSpan time)
        {
            int hours = time.Hours;
            int minutes = time.Minutes;
            int seconds = time.Seconds;
            // TimeSpan.MaxValue acts as the unlimited marker and is checked before any unit
            // formatting.
            if (time == TimeSpan.MaxValue) return "Forever";
            // Leading zero units are left out but inner ones are kept: 5 s gives "5s", 125 s gives
            // "2m5s" and 3605 s gives "1h0m5s". Days beyond the Hours component are not shown.
            if (hours == 0 && minutes == 0)
                return String.Format("{0}s", seconds);
            if (hours == 0)
                return String.Format("{0}m{1}s", minutes, seconds);
            return String.Format("{0}h{1}m{2}s", hours, minutes, seconds);
        }

        public static string TimeSpanToReadableString(TimeSpan time, bool lowercase)
        {
            return TimeSpanToReadableString(time, lowercase, true);
        }
        
        public static string TimeSpanToReadableString(TimeSpan time, bool lowercase, bool dropZeroQuantityUnits)
        {
            // Days come from TotalDays truncated, so everything above 24 hours goes into the day
            // count, while the smaller units are components.
            int days = (int)time.TotalDays;
            int hours = time.Hours;
            int minutes = time.Minutes;
            int seconds = time.Seconds;
            
            // Builds the string from seconds upward, putting each larger unit in front with a
            // space. With zero units dropped, 1 day 2 hours 5 seconds gives "1 Day 2 Hours 5
            // Seconds"; without dropping, 90 seconds gives "0 Days 0 Hours 1 Minute 30 Seconds".
            string echoString = "";
            // A zero span would otherwise give an empty string, so in that case the seconds are
            // printed as "0 Seconds".
            bool hasZeroTime = days == 0 && hours == 0 && minutes == 0 && seconds == 0;
            if (seconds != 0 || !dropZeroQuantityUnits || hasZeroTime)
                echoString = UnitsToString(seconds, "Second");
            
            if (minutes != 0 || !dropZeroQuantityUnits)
                echoString = String.Format("{0} {1}", UnitsToString(minutes, "Minute"), echoString);
            
            if (hours != 0 || !dropZeroQuantityUnits)
                echoString = String.Format("{0} {1}", UnitsToString(hours, "Hour"), echoString);
            
            if (days != 0 || !dropZeroQuantityUnits)
                echoString = String.Format("{0} {1}", UnitsToString(days, "Day"), echoString);
            
            // Trim runs only in this branch, so when the seconds part is dropped, the space left
            // after the last prepended unit remains in non-lowercase results.
            if (lowercase)
                echoString = echoString.ToLower().Trim();
            return echoString;
        }
        
        public static string UnitsToString(int quantity, string unitName)
        {
            // U+00A0 is a non-breaking space, which keeps the number and the unit on one line.
            // Every quantity other than 1 gets the plural "s", including 0 ("0 Seconds").
            return String.Format("{0}\u00A0{1}{2}", quantity, unitName, quantity==1?"":"s");
        }
        
        public static string TimeSpanToEstimateString(TimeSpan time, bool lowercase)
        {
            // Hours come from TotalHours truncated, so days are counted as hours, while minutes
            // and seconds are components. Under a minute shows the exact seconds, whole minutes
            // and whole hours show exactly, and hours with extra minutes or seconds read "Over N
            // Hours", so 2h10m gives "Over 2 Hours".
            int hours = (int)time.TotalHours;
            int minutes = time.Minutes;
            int seconds = time.Seconds;
            string estimate;
            if (hours == 0 && minutes == 0)
                estimate = String.Format("{0} Second{1}", seconds,seconds==1?"":"s");
            else if (hours == 0 && seconds == 0 && minutes !=0)
                estimate = String.Format("{0} Minute{1}", minutes,minutes==1?"":"s");
            else if (hours == 0)
            {
                float approxMinutes;
                // Minutes mixed with seconds are approximated to half minutes: 4m55s gives "About
                // 5 Minutes", 4m05s gives "About 4 Minutes" and 4m30s gives "About 4.5 Minutes".
                // The float uses the current culture's decimal separator.
                if (seconds > 50)
                    approxMinutes = minutes+1;
                else if (seconds < 10)
                    approxMinutes = minutes;
                else
                    approxMinutes = minutes+0.5f;
                estimate = String.Format("About {0} Minute{1}", approxMinutes,approxMinutes==1?"":"s");
            }
            else if (hours > 0 && minutes == 0 && seconds == 0)
                estimate = String.Format("{0} Hour{1}", hours, hours == 1 ? "" : "s");
            else
                estimate = String.Format("Over {0} Hour{1}", hours, hours==1?"":"s");

            // Lowercasing covers the whole text, including the "About" and "Over" prefixes.
            if (lowercase) estimate = estimate.ToLower();
            return estimate;
        }

        public static TimeSpan RoundUpToNearestSecond(this TimeSpan span)
        {
            // Math.Ceiling moves toward positive infinity: 1.2 s becomes 2 s and -1.2 s becomes -1
            // s.
            return  TimeSpan.FromSeconds(Math.Ceiling(span.TotalSeconds));
        }
        public static TimeSpan RoundDownToNearestSecond(this TimeSpan span)
        {
            // Math.Floor moves toward negative infinity: 1.8 s becomes 1 s and -1.2 s becomes -2
            // s.
            return  TimeSpan.FromSeconds(Math.Floor(span.TotalSeconds));
        }
        public static TimeSpan RoundUpToNearestMillisecond(this TimeSpan span)
        {
            return  TimeSpan.FromMilliseconds(Math.Ceiling(span.TotalMilliseconds));
        }
        public static TimeSpan RoundDownToNearestMillisecond(this TimeSpan span)
        {
            return  TimeSpan.FromMilliseconds(Math.Floor(span.TotalMilliseconds));
        }


        public static string GetTimeReadoutRelativeToNow(DateTime time)
        {
            // Times are compared with UtcNow, so callers pass UTC values. The same-date test comes
            // first, so a later time today still reads "Today" rather than falling into the future
            // branch.
            DateTime now = DateTime.UtcNow;
            if (time.Date == now.Date)
                return string.Format("{0}, {1}  (Today)", time.ToShortDateString(), time.ToShortTimeString());
            if (time > now)
                return string.Format("{0}, {1}", time.ToShortDateString(), time.ToShortTimeString());
            // now.Date minus one day is midnight at the start of yesterday, so anything from then
            // until the start of today counts as yesterday.
            if (time >= now.Date - TimeSpan.FromDays(1))
                return string.Format("{0} {1}  (Yesterday)  at {1}", time.ToShortDateString(), time.ToShortTimeString());
            int daysAgo;
            // Counts whole calendar days between the two dates and ignores the time of day.
            daysAgo = (int) (now.Date - time.Date).TotalDays;
            if (daysAgo < 21)
                return string.Format("{0} {1}  ({2} days ago)", time.ToShortDateString(), time.ToShortTimeString(), daysAgo);
            // Weeks are truncated, and when the days are not an exact multiple of seven a range is
            // shown: 24 days gives "3 to 4 weeks ago" and 28 days gives "4 weeks ago".
            float weeksAgo = (int) (daysAgo/7.0f);
            return string.Format("{0} {1}  ({2:0}{3} weeks ago)", time.ToShortDateString(), time.ToShortTimeString(), weeksAgo, 7*weeksAgo==daysAgo ? "" : string.Format(" to {0:0}", weeksAgo+1));
        }

        // e.g. "(13 minutes ago)"
        public static string GetRelativeTimeShortDescriptionToNow(DateTime pastTime)
        {
            // Each unit is truncated from the total difference and the largest non-zero unit wins,
            // so 90 minutes reads "(1 hour ago)". A year counts as 52 weeks, so 364 days already
            // reads "(1 year ago)". Differences under a minute, or times in the future, give an
            // empty string.
            TimeSpan diff = DateTime.UtcNow - pastTime;
            int daysAgo = (int) diff.TotalDays;
            int weeksAgo = daysAgo/7;
            int yearsAgo = weeksAgo/52;
            int hoursAgo = (int) diff.TotalHours;
            int minutesAgo = (int) diff.TotalMinutes;
            if (yearsAgo > 0)
                return string.Format("({0} year{1} ago)", yearsAgo, yearsAgo>1 ? "s" : "");
            if (weeksAgo > 0)
                return string.Format("({0} week{1} ago)", weeksAgo, weeksAgo>1 ? "s" : "");
            if (daysAgo > 0)
                return string.Format("({0} day{1} ago)", daysAgo, daysAgo>1 ? "s" : "");
            if (hoursAgo > 0)
                return string.Format("({0} hour{1} ago)", hoursAgo, hoursAgo>1 ? "s" : "");
            if (minutesAgo > 0)
                return string.Format("({0} minute{1} ago)", minutesAgo, minutesAgo>1 ? "s" : "");
            return "";
        }

        public static string ToFileSystemFriendly(DateTime now)
        {
            // Formats the current UTC date as zero-padded year, month and day joined by
            // underscores, so names built from it sort by date.
            return DateTime.UtcNow.ToString("yyyy_MM_dd");
        }

        public static DateTime EndOfDay(this DateTime time)
        {
            // Midnight of the next day minus one tick is the last representable instant of the
            // same day, 23:59:59.9999999.
            return time.Date.AddDays(1).AddTicks(-1);
        }
    }







}
