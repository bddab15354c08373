/*
 * Fetches the list of financial years by posting an empty JSON object and returns the data.table
 * list from the reply.
 */
using Welnovel.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Welnovel.Services
{
    public class FinancialYearService
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;

        /// <summary>
        /// Paths are appended without a separator, so the base must end with a slash; requests time
        /// out after 30 seconds.
        /// </summary>
        public FinancialYearService(string baseApiUrl = "https://webapi.ledger-portal.example/api/")
        {
            _baseUrl = baseApiUrl;
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Calls the API endpoint to load the full list of financial years.
        /// </summary>
        public async Task<List<FinancialYearModel>> LoadFinancialYearsAsync()
        {
            string url = _baseUrl + "WebSettings/loadFinancialYearList";
            var content = new StringContent("{}", Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage response = await _httpClient.PostAsync(url, content);
                // A non-success status throws here and is rewrapped by the catch below.
                response.EnsureSuccessStatusCode();

                string json = await response.Content.ReadAsStringAsync();
                FinancialYearApiResponse apiResponse = JsonConvert.DeserializeObject<FinancialYearApiResponse>(json);

                if (apiResponse != null && apiResponse.status && apiResponse.data?.table != null)
                {
                    return apiResponse.data.table;
                }

                // A false status or a missing table gives an empty list rather than an error.
                return new List<FinancialYearModel>();
            }
            catch (Exception ex)
            {
                // Every failure, timeouts and parse errors included, surfaces as a plain
                // Exception; only the original message text is kept.
                throw new Exception("Failed to load financial years: " + ex.Message);
            }
        }
    }
}
