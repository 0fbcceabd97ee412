/*
 * Plain data holder pairing a status string with a token string.
 */
namespace CAMV2.Hardware.Detect
{
    public class Message
    {
        public string Status { get; set; }

        public string Token { get; set; }
    }
}
