namespace CAMV2.Core.XMLRecord
{
    /// <summary>
    /// One saved sign-in of Accounts.xml; the newest account is the first record.
    /// </summary>
    public class LoginAccountXmlStructure
    {
        /// <summary>
        /// Mail address of the account; an empty string marks a signed-out record.
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// Whether this PC is linked to the account.
        /// </summary>
        public bool IfThisPcLinked { get; set; }
    }
}
