using System.Web;

namespace Dorrabex.EvneNo.Web.Domain.Helpers
{
    public static class RequestExtensions
    {
        /// <summary>
        /// Client address: the first entry of X-Forwarded-For when a proxy set it, otherwise
        /// UserHostAddress.
        /// </summary>
        public static string GetIpAddress(this HttpRequestBase request)
        {
            string forwarded = request.Headers["X-Forwarded-For"];
            if (!string.IsNullOrWhiteSpace(forwarded))
            {
                string first = forwarded.Split(',')[0].Trim();
                if (first.Length > 0)
                    return first;
            }
            return request.UserHostAddress;
        }
    }
}
