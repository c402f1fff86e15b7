using Newtonsoft.Json;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace Dorrabex.EvneNo.Web.Models
{
    /// <summary>
    /// Sends a push notification to one device. The push service address comes from the
    /// "PushServiceUrl" appSettings key of Web.config.
    /// </summary>
    public class Notification
    {
        public string serverKey { get; set; }
        public string senderId { get; set; }

        /// <summary>
        /// Returns the service's response text, or the exception message when the request
        /// cannot be made or fails.
        /// </summary>
        public string SendNotification(string deviceToken, string title, string body)
        {
            try
            {
                string url = ConfigurationManager.AppSettings["PushServiceUrl"];
                if (string.IsNullOrWhiteSpace(url))
                    throw new InvalidOperationException("The PushServiceUrl setting is missing from Web.config appSettings.");

                string json = JsonConvert.SerializeObject(new
                {
                    to = deviceToken,
                    notification = new
                    {
                        title = title,
                        body = body
                    }
                });
                byte[] data = Encoding.UTF8.GetBytes(json);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "key=" + serverKey);
                request.Headers.Add("Sender", "id=" + senderId);
                request.ContentLength = data.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
