using System.Net;

namespace RALDAVIK.Common
{
    public static class WebHelper
    {
        /// <summary>
        /// The status the server answers to a GET of url, an error status included.
        /// ServiceUnavailable when no server answers.
        /// </summary>
        public static HttpStatusCode CheckWebsite(string url)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                using (HttpWebResponse response = ex.Response as HttpWebResponse)
                {
                    return response == null ? HttpStatusCode.ServiceUnavailable : response.StatusCode;
                }
            }
        }
    }
}
