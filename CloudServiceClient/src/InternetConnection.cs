/*
 * Decides whether the service or the internet is reachable by trying probes in order and stopping
 * at the first success. The first probe is an HTTP GET of the service API endpoint, followed by
 * ICMP pings to a status host and then to a public host. Each probe catches its own exceptions and
 * reports them as false, and short timeouts bound every attempt. IsUrlAvailable offers a separate
 * HEAD-based check that IsAvaillable does not call.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace CloudServiceClient
{
    public static class InternetConnection
    {
        public static bool IsAvaillable()
        {
            // The pings only run when the API request fails, for example when the endpoint is down
            // but ICMP still gets through.
            if (IsAPIAvailable("https://cloud-api.example/api/home")) return true;
            if (Ping("www.cloud-status.example")) return true;
            if (Ping("www.google.com")) return true;
            return false;
        }
        
        public static bool Ping(string url)
        {
            try
            {
                var ping = new Ping();  // create a new pinger
                var result = ping.Send(url, 500);   // ping the specified url, wait for 500ms for a reply
                return result.Status == IPStatus.Success;  // return true if we get success reply
            }
            catch
            {
                // Any exception, such as a host name that does not resolve, counts as unreachable.
                return false;
            }
        }
        
        public static bool IsUrlAvailable(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = 2000;
                // HEAD fetches only headers; only a 200 status counts, and error statuses throw a
                // WebException that ends as false.
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    response.Close();
                    return (response.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        public static bool IsAPIAvailable(string url)
        {
            try
            {
                var client = new MyWebClient();
                var htmlCode = client.DownloadString(url);
                // Any non-blank body counts as available, whatever its content; error status codes
                // make DownloadString throw, which returns false.
                return !string.IsNullOrWhiteSpace(htmlCode);
            }
            catch
            {
                return false;
            }
        }

        internal class MyWebClient : WebClient
        {
            internal int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri Address)
            {
                var result = base.GetWebRequest(Address);
                // Every request made through this client gets a fixed 1000 ms timeout.
                result.Timeout = 1000; //milliseconds
                return result;
            }
        }
    }
}
