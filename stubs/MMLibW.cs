// Stand-in for the maker's MMLibW library (web service client), which no registry serves.
// It holds only the members this project calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MMLibW
{
    public static class Constants
    {
        /// <summary>
        /// Base address of the publisher's web service.
        /// </summary>
        public static string webEndpoint = "https://dalrador.com";
    }

    public static class Variables
    {
        public static bool WebConnectionChecked = false;
        public static bool WebToLocalTimeMismatch = false;
        public static bool WebConnectionSlow = false;
        public static string WebToLocalMessage = "";
        public static string WebToLocalMessage2 = "";
        public static string executableName = "";
        public static DateTime WebUTCDateTime = DateTime.MinValue;
        public static DateTime LocalUTCDateTime = DateTime.MinValue;
    }

    public class WebServiceRestClient
    {
        private static readonly HttpClient httpClient = new HttpClient();

        public string endPoint = "";

        /// <summary>
        /// HTTP GET of endPoint; returns the body, or "" with isError and the message on failure.
        /// </summary>
        public string GetRequest(string parameters, string token, out bool isError, out string errorMessage)
        {
            isError = false;
            errorMessage = "";
            try
            {
                string url = parameters == "" ? endPoint : endPoint + "?" + parameters;
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    if (token != "")
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }
                    using (HttpResponseMessage response = httpClient.Send(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            isError = true;
                            errorMessage = (int)response.StatusCode + " " + response.ReasonPhrase;
                            return "";
                        }
                        using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isError = true;
                errorMessage = ex.Message;
                return "";
            }
        }
    }

    public class WebFunctions
    {
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Reaches the web service and compares its clock (the Date header) with this machine's.
        /// Returns true when a date was read; the Variables say whether all is well.
        /// </summary>
        public bool CompareUTCDateTime()
        {
            try
            {
                Stopwatch timer = Stopwatch.StartNew();
                using (HttpResponseMessage response = httpClient.Send(new HttpRequestMessage(HttpMethod.Get, Constants.webEndpoint)))
                {
                    timer.Stop();
                    Variables.LocalUTCDateTime = DateTime.UtcNow;
                    Variables.WebConnectionChecked = true;
                    Variables.WebConnectionSlow = timer.Elapsed > TimeSpan.FromSeconds(5);
                    Variables.WebToLocalMessage = "";
                    Variables.WebToLocalMessage2 = "";
                    if (response.Headers.Date == null)
                    {
                        Variables.WebToLocalTimeMismatch = false;
                        Variables.WebToLocalMessage = "The web service did not give its time";
                        return false;
                    }
                    Variables.WebUTCDateTime = response.Headers.Date.Value.UtcDateTime;
                    Variables.WebToLocalTimeMismatch = (Variables.WebUTCDateTime - Variables.LocalUTCDateTime).Duration() > TimeSpan.FromSeconds(60);
                    if (Variables.WebToLocalTimeMismatch)
                    {
                        Variables.WebToLocalMessage = "Your machine time does not match the internet time";
                    }
                    if (Variables.WebConnectionSlow)
                    {
                        Variables.WebToLocalMessage2 = "Internet connection is slow";
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Variables.WebConnectionChecked = false;
                Variables.WebToLocalMessage = "Internet connection is not available";
                Variables.WebToLocalMessage2 = ex.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// What the web service's Music function answers; this project reads none of its members.
    /// </summary>
    public class WebServiceMusicReturnModel
    {
    }
}
