namespace RALDAVIK.Common.Net
{
    /// <summary>
    /// The framework's WebClient, under the name the setup downloads its update feeds with.
    /// </summary>
    public class WebClient : System.Net.WebClient
    {
    }
}
