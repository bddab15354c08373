/*
 * Holds one client's balance sheet record: client and year ids, with the year id zero when not
 * set, plus a document string and tmonth.
 */
namespace Welnovel.Models
{
    public class BalanceSheetData
    {
        public long ClientMasterId { get; set; }
        public long FinancialYearId { get; set; } = 0;
        public string JsonDocument { get; set; }
        public string tmonth { get; set; }
    }
}
