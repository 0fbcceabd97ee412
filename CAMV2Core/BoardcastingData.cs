/*
 * Holds the host name and IPv4 address that each broadcast serializes to JSON.
 */
namespace CAMV2.Core
{
    public class BoardcastingData
    {
        private string _hostName;
        public string HostName { get => _hostName; set => _hostName = value; }

        private string _iP;
        public string IP { get => _iP; set => _iP = value; }

    }
}
