/*
 * Groups an Id and Email with host and network details as plain string properties; no values are
 * checked or parsed here.
 */
namespace CAMV2.Hardware.Detect
{
    public class AccountPcData
    {
       
        public string Id { get; set; }
        public string Email { get; set; }
        public string HostName { get; set; }
        public string Ips { get; set; }
        public string MacAddress { get; set; }
        public string SubnetMask { get; set; }
        public string LinkStatus { get; set; }
        public string HostNickname { get; set; }
    }
}
