/*
 * Sends report and client records to the web API as JSON, with one public method per endpoint
 * under the configured base URL. Each method builds its URL and hands the model to one private
 * helper that serializes it, posts it with a static HttpClient, and writes the status and body to
 * the console. Results are reduced to a bool: true only for a 2xx reply, false for any exception.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welnovel.Models;

namespace Welnovel.Services
{
    public class LanberoApiService
    {
        /// <summary>
        /// Public and mutable, so a caller can change the base before calling; it must end with a
        /// slash because paths are appended directly.
        /// </summary>
        public string baseurl = Properties.Settings.Default.ApiBaseUrl;

        public async Task<bool> CreateNewBalancesheetAsync(BalanceSheetData model)
        {
            string apiUrl = baseurl + "Job/CreateNewBalancesheet";
            return await PostJsonAsync(apiUrl, model);
        }
        public async Task<bool> CreateProfitLossAsync(ProfitLossData model)
        {
            string apiUrl = baseurl + "Job/CreateNewProfitLoss";
            return await PostJsonAsync(apiUrl, model);
        }

        public async Task<bool> CreateRatioAnalysisAsync(TallyRatioViewModel model)
        {
            string apiUrl = baseurl + "Job/CreateRatioAnalysis";
            return await PostJsonAsync(apiUrl, model);
        }


        public async Task<bool> CreateLedgerAsync(LedgerData model)
        {
            string apiUrl = baseurl + "Job/CreateNewLedger";
            return await PostJsonAsync(apiUrl, model);
        }

        public async Task<bool> CreateNewClientAsync(ClientModel model)
        {
            string apiUrl = baseurl + "Client/CreateNewClient";
            return await PostJsonAsync(apiUrl, model);
        }

        /// <summary>
        /// Shared by all instances and never disposed; no timeout is set, so the HttpClient default
        /// applies.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private async Task<bool> PostJsonAsync<T>(string url, T data)
        {
            try
            {
                string json = JsonConvert.SerializeObject(data);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync(url, content);

                string responseBody = await response.Content.ReadAsStringAsync();

                Console.WriteLine($"Status: {response.StatusCode}");
                Console.WriteLine("Response: " + responseBody);

                // The body is printed before this check so an error reply's text still reaches the
                // console; a non-2xx status then throws HttpRequestException and the method
                // returns false.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("HTTP error: " + ex.Message);
                if (ex.InnerException != null)
                    Console.WriteLine("Inner: " + ex.InnerException.Message);
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Other error: " + ex.Message);
                return false;
            }
        }
    }
}
