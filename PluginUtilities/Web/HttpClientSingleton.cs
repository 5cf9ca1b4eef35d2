/*
 * Lazily creates one HttpClient under a lock and hands every caller that same shared instance for
 * as long as the process runs.
 */
using System.Net.Http;

namespace PluginUtilities.Web {
    public static class HttpClientSingleton {
        private static HttpClient? client;
        private static readonly object clientLock = new();

        public static HttpClient Client {
            get {
                lock (clientLock) {
                    if (client == null) {
                        client = new HttpClient();
                    }
                }

                return client;
            }
        }
    }
}
