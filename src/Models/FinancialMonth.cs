/*
 * Describes one month by number and name, with the month's own and the year's start and end dates
 * kept as strings.
 */
namespace Welnovel.Models
{


    public class FinancialMonth
    {
        public int MonthNumber { get; set; }
        public string MonthName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string YearStartDate { get; set; }
        public string YearEndDate { get; set; }
    }
}
