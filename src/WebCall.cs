/*
 * Builds a URL from a base endpoint and a function name, sends a GET request, and turns the JSON
 * reply into a music return model.
 */
using MMLibD;
using MMLibW;
using Newtonsoft.Json;
using System;

namespace MineVia
{
    public class WebCall
    {
        /// <summary>
        /// Returns true only on success, and only then replaces outModel; on any failure the
        /// caller's value stays.
        /// </summary>
        public bool MusicService(string function, ref WebServiceMusicReturnModel outModel)
        {
            try
            {
                WebServiceRestClient client = new WebServiceRestClient();
                // For example, function "Play" gives the base endpoint followed by "/Music/Play".
                client.endPoint = MMLibW.Constants.webEndpoint + "/Music/" + function;
                string strResponse = client.GetRequest("", "", out bool isError, out string errorMessage);
                // An empty body counts as failure.
                if (isError || strResponse == "")
                {
                    return false;
                }
                outModel = JsonConvert.DeserializeObject<WebServiceMusicReturnModel>(strResponse);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
