/*
 * Describes a financial year record and the response that carries it. FinancialYearApiResponse
 * holds a status flag, a message, an untyped error code and a FinancialYearData whose table list
 * contains the FinancialYearModel entries.
 */
using System;

namespace Welnovel.Models
{
    public class FinancialYearModel
    {
        public int financialyearid { get; set; }
        public string yearname { get; set; }
        public string yearkey { get; set; }
        public string yearvalue { get; set; }
        public bool isactive { get; set; }
        public DateTime createdon { get; set; }
        public int createdbyid { get; set; }
        /// <summary>
        /// Only the modification fields are nullable, so a record that was never modified can leave
        /// both null while creation data stays required.
        /// </summary>
        public DateTime? modifiedon { get; set; }
        public int? modifiedbyid { get; set; }
        public bool iscurrentyear { get; set; }
        public DateTime startdate { get; set; }
        public DateTime enddate { get; set; }
    }
    public class FinancialYearApiResponse
    {
        public bool status { get; set; }
        public string message { get; set; }
        public FinancialYearData data { get; set; }
        public object errorCode { get; set; }
    }
}
