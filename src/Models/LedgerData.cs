/*
 * Holds a client and year id, a parentkey, a document string and tmonth. It also holds a
 * profitLossItems flag that stays false unless set.
 */
namespace Welnovel.Models
{
    public class LedgerData
    {
        public long ClientMasterId { get; set; }
        public long FinancialYearId { get; set; } = 0;
        public string parentkey { get; set; }
        public string JsonDocument { get; set; }
        public string tmonth { get; set; }
        public bool profitLossItems { get; set; } = false;
    }
}
