using System.Net.Http;

namespace PluginUtilities.Web {
    public static class HttpClientSingleton {
        private static HttpClient? client;

        public static HttpClient Client {
            get {
                if (client == null) {
                    client = new HttpClient();
                }

                return client;
            }
        }
    }
}
