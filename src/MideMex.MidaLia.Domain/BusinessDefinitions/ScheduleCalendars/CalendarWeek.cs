/*
 * Holds one week's Calendar rows, filled Sunday first with seven days.
 */
using System.Collections.Generic;



namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarWeek
{
    public List<Calendar> Days { get; set; } = new(7);
}
