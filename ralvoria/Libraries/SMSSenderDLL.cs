using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ralvoria.Libraries
{
    /// <summary>
    /// Sends text messages through the university's SMS gateway.
    /// </summary>
    public static class SMSSenderDLL
    {
        public static string GatewayAddress => MobileConfig.GetWebAddress("Main Campus") + "sms_gateway.aspx";

        /// <summary>
        /// Sends message from sender to one number or a comma-separated list; returns the gateway's
        /// reply, or a text starting with "Error" when it could not be sent.
        /// </summary>
        public static async Task<string> SendSMS(string sender, string message, string phones)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("sender", sender),
                        new KeyValuePair<string, string>("message", message),
                        new KeyValuePair<string, string>("phones", phones)
                    });
                    var result = await client.PostAsync(GatewayAddress, content);
                    string reply = await result.Content.ReadAsStringAsync();
                    return result.IsSuccessStatusCode ? reply : "Error: " + reply;
                }
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }
    }
}
