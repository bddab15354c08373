/*
 * Wraps two JSON POST calls to the web API, login and creation of a client together with its
 * company, behind one HttpClient that lives as long as the service. Each method serializes its
 * input with Newtonsoft.Json, posts it, and reads the reply body as a LoginResponse whatever the
 * HTTP status. No exception leaves either method: parse, request and other failures become a
 * LoginResponse with status false and a prefixed message. Callers dispose the service to release
 * the client.
 */
using Welnovel.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Welnovel.Services
{
    public class AuthService : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _loginUrl;
        private readonly string _createClientUrl;

        public AuthService(string baseApiUrl)
        {
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
            // TrimEnd strips any trailing slashes, so a base ending in "/api/" or "/api" both give
            // ".../api/User/Login".
            _loginUrl = baseApiUrl.TrimEnd('/') + "/User/Login";
            _createClientUrl = baseApiUrl.TrimEnd('/') + "/Client/CreateNewClient";
        }

        public async Task<LoginResponse> LoginAsync(string username, string password)
        {
            try
            {
                var request = new LoginRequest { Username = username, Password = password };
                string json = JsonConvert.SerializeObject(request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // The body is read and parsed whatever the status code, so a JSON error payload
                // from the server is returned as the result.
                var response = await _httpClient.PostAsync(_loginUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();

                Debug.WriteLine("Login Raw JSON: " + responseBody);

                var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseBody);
                // DeserializeObject gives null for an empty or "null" body; the fallback keeps the
                // return value non-null.
                return loginResponse ?? new LoginResponse
                {
                    status = false,
                    message = "Invalid response from server."
                };
            }
            catch (JsonException jex)
            {
                // A malformed body, such as an HTML error page, ends here because Newtonsoft.Json
                // throws JsonReaderException, a JsonException.
                return new LoginResponse
                {
                    status = false,
                    message = "JSON parse error: " + jex.Message
                };
            }
            catch (HttpRequestException ex)
            {
                return new LoginResponse
                {
                    status = false,
                    message = "Server error: " + ex.Message
                };
            }
            catch (Exception ex)
            {
                // Anything else, including the TaskCanceledException from the 30-second timeout,
                // is reported as a network error.
                return new LoginResponse
                {
                    status = false,
                    message = "Network error: " + ex.Message
                };
            }
        }

        /// <summary>
        /// The anonymous object fixes the JSON property names as Username, Password,
        /// TallyCompanyName and CompanyMasterId; the reply is read with the same LoginResponse
        /// shape as login.
        /// </summary>
        public async Task<LoginResponse> CreateCompanyAndUserAsync(string username, string password, string tallyCompanyName, int companyMasterId)
        {
            try
            {
                var requestPayload = new
                {
                    Username = username,
                    Password = password,
                    TallyCompanyName = tallyCompanyName,
                    CompanyMasterId = companyMasterId
                };

                string json = JsonConvert.SerializeObject(requestPayload);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync(_createClientUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();

                Debug.WriteLine("CreateCompanyAndUserAsync Raw: " + responseBody);

                var result = JsonConvert.DeserializeObject<LoginResponse>(responseBody);
                return result ?? new LoginResponse
                {
                    status = false,
                    message = "Invalid response from creation API."
                };
            }
            catch (JsonException jex)
            {
                return new LoginResponse
                {
                    status = false,
                    message = "JSON parse error: " + jex.Message
                };
            }
            catch (HttpRequestException ex)
            {
                return new LoginResponse
                {
                    status = false,
                    message = "Server error during creation: " + ex.Message
                };
            }
            catch (Exception ex)
            {
                return new LoginResponse
                {
                    status = false,
                    message = "Creation error: " + ex.Message
                };
            }
        }

        /// <summary>
        /// After this, both methods fail with ObjectDisposedException, which their catch-all turns
        /// into a status-false response.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
