/*
 * Queries the web API for one company's data through a single HttpClient shared by every instance.
 * Both methods post {"CompanyMasterId": id} to a path under the configured ApiBaseUrl and read the
 * reply as an HttpResultViewModel. The limit check reduces everything, failures included, to a
 * bool, while the client list logs and rethrows so the caller sees the error.
 */
using Welnovel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Welnovel.Services
{
    public class CompanyService
    {
        /// <summary>
        /// Read from settings on each call; paths are appended without a separator, so the base
        /// must end with a slash.
        /// </summary>
        private static string BaseUrl => Properties.Settings.Default.ApiBaseUrl;
        /// <summary>
        /// Static, so all instances share one connection pool; no timeout is set, so the HttpClient
        /// default of 100 seconds applies.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task<bool> CheckCompanyClientLimitAsync(int companyMasterId)
        {
            try
            {
                string url = BaseUrl + "Company/CheckCompanyClientLimit/";

                var requestBody = new { CompanyMasterId = companyMasterId };
                string json = JsonConvert.SerializeObject(requestBody);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(url, content);
                string responseBody = await response.Content.ReadAsStringAsync();

                LogService.Log("CheckCompanyClientLimit response: " + responseBody);

                var result = JsonConvert.DeserializeObject<HttpResultViewModel>(responseBody);
                // A null result, an exception and a false status all return false, so the caller
                // cannot tell a failed call from the server's answer.
                if (result == null) return false;

                // result.status is a bool -> return it
                return result.status;
            }
            catch (Exception ex)
            {
                LogService.Log("CheckCompanyClientLimit error: " + ex.Message);
                return false;
            }
        }

        public async Task<List<ClientModel>> LoadCompanyListAsync(int companyMasterId)
        {
            try
            {
                string url = BaseUrl + "Client/LoadClientNameByCompanyId/";

                var requestBody = new { CompanyMasterId = companyMasterId };
                string json = JsonConvert.SerializeObject(requestBody);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(url, content);
                string responseBody = await response.Content.ReadAsStringAsync();

                var result = JsonConvert.DeserializeObject<HttpResultViewModel>(responseBody);
                if (result == null || !result.status)
                    throw new Exception(result?.message ?? "API error or null");

                // The cast yields null unless data holds a JObject; clients are read from its
                // "table" array, so {"table":[{...},{...}]} becomes a two-item list.
                var dataObj = result.data as JObject;
                if (dataObj?["table"] is JArray tableArray)
                {
                    return tableArray.ToObject<List<ClientModel>>() ?? new List<ClientModel>();
                }

                throw new Exception("Unexpected data format: " + responseBody);
            }
            catch (Exception ex)
            {
                LogService.Log("CompanyService error: " + ex.Message);
                // throw; keeps the original stack trace; the API's message or the format error has
                // already been logged.
                throw;
            }
        }
    }
}
