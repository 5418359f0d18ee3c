using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Common.Dtos;
using Newtonsoft.Json;

namespace CapPerformer.Services
{
    internal class ConnectWithWebsiteService
    {
        private const string AuthenticateUrl = "Authentication/Authenticate";
        private const string CollectionGetAllCapsUrl = "Collection/GetAllCaps";
        private const string AddOrUpdateCapUrl = "Collection/AddOrUpdateCap";
        private const string DeleteCapUrl = "Collection/DeleteCap";
        private const string UpdateCatalogsUrl = "Collection/UpdateCatalogs";
        private const string UpdateWebsiteInformationUrl = "Collection/UpdateWebsiteInformation";

        private string _token;
        private string _websiteAddress;
        private readonly string _apiVersion;

        public ConnectWithWebsiteService(string apiVersion, string websiteAddress)
        {
            _apiVersion = apiVersion;
            _websiteAddress = websiteAddress;
        }

        /// <summary>
        /// For example "site/" with version "v1" gives "site/api/v1". Trimming the slash avoids a
        /// doubled separator.
        /// </summary>
        private string WebsiteRoot => _websiteAddress.TrimEnd('/') + "/api/" + _apiVersion;

        /// <summary>
        /// Returns false on a non-success status. On success the token is kept for every later
        /// request.
        /// </summary>
        public async Task<bool> Authenticate(string username, SecureString passwordSecure)
        {
            var client = new HttpClient();
            var valuePtr = IntPtr.Zero;

            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(passwordSecure);
                var password = Marshal.PtrToStringUni(valuePtr);
                var userDto = new UserDto { Username = username, Password = password };
                var content = new StringContent(JsonConvert.SerializeObject(userDto), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(WebsiteRoot + $"/{AuthenticateUrl}", content);
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }
                var user = await response.Content.ReadAsAsync<UserDto>();
                _token = user.Token;
                return true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Returns the response body whatever the status code, so callers receive error text as an
        /// ordinary string.
        /// </summary>
        public async Task<string> DeleteCap(CollectionCapDto cap)
        {
            var client = GetClient();
            var content = new StringContent(JsonConvert.SerializeObject(cap), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(WebsiteRoot + $"/{DeleteCapUrl}", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<List<CollectionCapDto>> GetAllCaps()
        {
            var client = GetClient();
            var response = await client.GetAsync(WebsiteRoot + $"/{CollectionGetAllCapsUrl}");
            // Unlike the posting methods, this one throws when the status is not success.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<List<CollectionCapDto>>();
        }

        public async Task<string> SendNewOrUpdatedCap(CollectionCapDto cap)
        {
            var client = GetClient();
            var content = new StringContent(JsonConvert.SerializeObject(cap), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(WebsiteRoot + $"/{AddOrUpdateCapUrl}", content);
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> UpdateCatalogsInformation(CollectionMenuEntryDto catalogsModel)
        {
            var client = GetClient();
            var content = new StringContent(JsonConvert.SerializeObject(catalogsModel), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(WebsiteRoot + $"/{UpdateCatalogsUrl}", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Takes effect on the next request, because WebsiteRoot is built on each call.
        /// </summary>
        public void UpdateWebsiteAddress(string websiteAddress)
        {
            _websiteAddress = websiteAddress;
        }

        public async Task<string> UpdateWebsiteInformation(WebsiteInformationDto websiteInformation)
        {
            var client = GetClient();
            var content = new StringContent(JsonConvert.SerializeObject(websiteInformation), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(WebsiteRoot + $"/{UpdateWebsiteInformationUrl}", content);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// A new client is created per call with the current token. It is null until Authenticate
        /// succeeds. The 600 second timeout allows for long uploads.
        /// </summary>
        private HttpClient GetClient()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(600),
                DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", _token) }
            };
        }
    }
}
