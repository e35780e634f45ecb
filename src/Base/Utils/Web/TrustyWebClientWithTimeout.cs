/*
 * A WebClient subclass that applies a configurable timeout to each HTTP request it creates.
 */
using System;
using System.Net;

namespace Base.Utils.Web
{
    public class TrustyWebClientWithTimeout : WebClient 
    {
        /// <summary>
        /// Ten seconds unless the creator sets another value.
        /// </summary>
        public int TimeoutMilliseconds = 10000;
        
        protected override WebRequest GetWebRequest(Uri address)
        {
            var client = base.GetWebRequest(address) as HttpWebRequest;
            // Requests that are not HTTP come back as null instead of being passed on.
            if (client == null)
                return null;
            
            client.Timeout = TimeoutMilliseconds;
            return client;
        }
    }
}
