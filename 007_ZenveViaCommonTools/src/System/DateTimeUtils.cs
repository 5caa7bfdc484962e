/*
 * Finds the Nth occurrence of a weekday in a month, such as the second Tuesday. It starts from the
 * month of the given date and moves to the next month when that day is already past.
 */
namespace System
{
    public static class DateTimeUtils
    {
        public static DateTime FindNextDayOfWeekFromDate(DateTime date, DayOfWeek dayOfWeek, int dayOfWeekNumberInMonth)
        {
            DateTime firstDayOfMonth = new DateTime(date.Year, date.Month, 1);
            var day = FindNextDayOfWeekInMonth(firstDayOfMonth, dayOfWeek, dayOfWeekNumberInMonth);
            // The comparison includes the time of day. If date is 10:00 on the target day, the
            // midnight result counts as earlier, so next month's occurrence is returned.
            if (day < date)
            {
                return FindNextDayOfWeekInMonth(firstDayOfMonth.AddMonths(1), dayOfWeek, dayOfWeekNumberInMonth);
            }
            else
            {
                return day;
            }
        }

        private static DateTime FindNextDayOfWeekInMonth(DateTime firstDayOfMonth, DayOfWeek dayOfWeek, int dayOfWeekNumberInMonth)
        {
            DateTime day = firstDayOfMonth;
            int currentCount = 0;
            while (true)
            {
                if (day.DayOfWeek == dayOfWeek)
                {
                    currentCount++;
                    // Counts matching weekdays from the first of the month. An N of zero or less
                    // returns the first match. An N of 5 in a month with only four such weekdays
                    // runs on into the following month.
                    if (currentCount >= dayOfWeekNumberInMonth)
                    {
                        break;
                    }
                }
                day = day.AddDays(1);
            }

            return day;
        }
    }
}
