/*
 * Holds the server, port, credentials and domain for a network proxy.
 */
namespace TaxonomyReader
{
    public class ProxySettings
    {
        public string Server { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }
}
