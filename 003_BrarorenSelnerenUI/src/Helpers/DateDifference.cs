using System;

namespace Braroren.Selneren.UI.Helpers
{
    /// <summary>
    /// Splits the span between two dates into years, months and days, as in a calendar.
    /// </summary>
    public class DateDifference
    {
        private int _years;
        private int _months;
        private int _days;

        /// <summary>
        /// Gets or sets years.
        /// </summary>
        public int Years
        {
            get => _years;
            set => _years = value;
        }

        /// <summary>
        /// Gets or sets months.
        /// </summary>
        public int Months
        {
            get => _months;
            set => _months = value;
        }

        /// <summary>
        /// Gets or sets days.
        /// </summary>
        public int Days
        {
            get => _days;
            set => _days = value;
        }

        /// <summary>
        /// Initializes a new instance of class with difference between date and today.
        /// </summary>
        /// <param name="date">Date</param>
        public DateDifference(DateTime date)
        {
            // Measures from the given date up to DateTime.Today, so the result depends on the day
            // it is built.
            Count(date);
        }

        /// <summary>
        /// Initializes a new instance of class with difference between two date.
        /// </summary>
        /// <param name="dateFirst">First date</param>
        /// <param name="dateSecond">Second date</param>
        public DateDifference(DateTime dateFirst, DateTime dateSecond)
        {
            Count(dateFirst, dateSecond);
        }

        /// <summary>
        /// Count difference between two date.
        /// </summary>
        /// <param name="dateFirst">First date</param>
        /// <param name="dateSecond">Second date</param>
        public void Count(DateTime dateFirst, DateTime dateSecond)
        {
            // Runs only when dateFirst is on or before dateSecond. Otherwise all three parts stay
            // 0, which is the same as for equal dates.
            if (((dateSecond.Year - dateFirst.Year > 0) ||
                (((dateSecond.Year - dateFirst.Year) == 0) &&
                ((dateFirst.Month < dateSecond.Month) ||
                ((dateFirst.Month == dateSecond.Month) && (dateFirst.Day <= dateSecond.Day))))))
            {
                // Days are counted as the rest of dateFirst's month plus dateSecond's day.
                // Example: 20 Jan to 5 Mar gives tempDays 5+(31-20)=16, so 1 month and 16 days.
                int daysInMonth = DateTime.DaysInMonth(dateFirst.Year, dateFirst.Month);
                int tempDays = dateSecond.Day + (daysInMonth - dateFirst.Day);

                if (dateSecond.Month > dateFirst.Month)
                {
                    Years = dateSecond.Year - dateFirst.Year;
                    Months = dateSecond.Month - (dateFirst.Month + 1) + Math.Abs(tempDays / daysInMonth);
                    // The double modulo keeps Days between 0 and daysInMonth-1.
                    Days = ((tempDays % daysInMonth) + daysInMonth) % daysInMonth;
                }
                else if (dateSecond.Month == dateFirst.Month)
                {
                    if (dateSecond.Day >= dateFirst.Day)
                    {
                        Years = dateSecond.Year - dateFirst.Year;
                        Months = 0;
                        Days = dateSecond.Day - dateFirst.Day;
                    }
                    else
                    {
                        // Same month but an earlier day means the year is not yet complete.
                        // Example: 15 May 2020 to 10 May 2022 gives 1 year, 11 months and 26 days.
                        Years = dateSecond.Year - 1 - dateFirst.Year;
                        Months = 12 - 1;
                        Days = DateTime.DaysInMonth(dateFirst.Year, dateFirst.Month) - (dateFirst.Day - dateSecond.Day);
                    }
                }
                else
                {
                    // dateSecond falls in an earlier month of a later year, so one year is
                    // borrowed and the months wrap around 12.
                    Years = dateSecond.Year - 1 - dateFirst.Year;
                    Months = dateSecond.Month + (12 - 1 - dateFirst.Month) + Math.Abs(tempDays / daysInMonth);
                    Days = ((tempDays % daysInMonth) + daysInMonth) % daysInMonth;
                }
            }
        }

        /// <summary>
        /// Count difference between two date.
        /// </summary>
        /// <param name="date">Date</param>
        public void Count(DateTime date)
        {
            Count(date, DateTime.Today);
        }
    }
}
