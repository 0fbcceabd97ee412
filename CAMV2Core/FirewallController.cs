/*
 * Manages Windows Firewall through its COM interfaces, which are created at runtime from a CLSID
 * or ProgID rather than constructed directly. IsFirewallEnabled reads the enabled flag of the
 * current profile through the older manager interface. AuthorizeApplication adds two inbound rules
 * to the firewall policy, TCP port 9143 and UDP port 2333, unless a rule whose name contains
 * "CAMV2 SERVER" already exists. DeAuthorizeApplication removes those same two rules by name. Both
 * methods return a bool and turn any exception raised inside their try block into false.
 */
using NetFwTypeLib;
using System;

namespace CAMV2.Core
{
    public class FirewallController
    {
        /// <summary>
        /// Class ID passed to Type.GetTypeFromCLSID to reach the firewall manager COM class.
        /// </summary>
        private const string CLSID_FIREWALL_MANAGER = "{304CE942-6E39-40D8-943A-B913C40C9CD4}";
        private const string PROGID_AUTHORIZED_APPLICATION = "HNetCfg.FwAuthorizedApplication";

        private static INetFwMgr GetFirewallManager()
        {
            // Each call creates a fresh COM instance; the as cast yields null if the object lacks
            // INetFwMgr, and callers dereference the result directly.
            Type objectType = Type.GetTypeFromCLSID(new Guid(CLSID_FIREWALL_MANAGER));
            return Activator.CreateInstance(objectType) as INetFwMgr;
        }
        public static bool IsFirewallEnabled()
        {
            INetFwMgr firewallManager = GetFirewallManager();
            // Only the currently active profile is read, so the answer can change when the machine
            // switches networks.
            return firewallManager.LocalPolicy.CurrentProfile.FirewallEnabled;
        }
        public static bool AuthorizeApplication(string title, string applicationPath, NET_FW_SCOPE_ scope, NET_FW_IP_VERSION_ ipVersion)
        {
            // This setup runs before the try block, so exceptions raised here reach the caller
            // instead of becoming false.
            Type authorizedApplicationType = Type.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);
            INetFwAuthorizedApplication auth = Activator.CreateInstance(authorizedApplicationType) as INetFwAuthorizedApplication;
            auth.Name = title;
            auth.ProcessImageFileName = applicationPath;
            auth.Scope = scope;
            auth.IpVersion = ipVersion;
            auth.Enabled = true;

            INetFwMgr firewallManager = GetFirewallManager();
            try
            {
                // PORT
                Type tipe = Type.GetTypeFromProgID("HNetCfg.FwPolicy2");
                INetFwPolicy2 fwPolicy = (INetFwPolicy2)Activator.CreateInstance(tipe);

                // Bitmask of the active profile types; assigning it to both rules limits them to
                // the profiles in effect at the time of the call.
                int CurrentProfiles = fwPolicy.CurrentProfileTypes;
                INetFwRule2 inboundRuleServer = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                inboundRuleServer.Name = "CAMV2 SERVER";
                inboundRuleServer.Enabled = true;
                // Protocol 6 is TCP in the IANA protocol numbering used by the firewall API.
                inboundRuleServer.Protocol = 6;
                inboundRuleServer.LocalPorts = "9143";
                inboundRuleServer.Profiles = CurrentProfiles;

                INetFwRule2 inboundRuleUDP = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                inboundRuleUDP.Name = "CAMV2 SERVER BOARDCASTING";
                inboundRuleUDP.Enabled = true;
                inboundRuleUDP.Protocol = 17; // UDP
                inboundRuleUDP.LocalPorts = "2333";
                inboundRuleUDP.Profiles = CurrentProfiles;

                INetFwPolicy2 policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                foreach (INetFwRule2 rule in policy.Rules)
                {
                    // Substring match: both rule names contain "CAMV2 SERVER", so finding either
                    // one skips adding both and still returns true.
                    if (rule.Name.Contains("CAMV2 SERVER"))
                    {
                        return true;
                    }
                }
                // The rules are added only after the scan, so repeated calls do not create
                // duplicates.
                policy.Rules.Add(inboundRuleServer);
                policy.Rules.Add(inboundRuleUDP);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes applicationPath but removes the two port rules that AuthorizeApplication adds (TCP
        /// 9143 and UDP 2333); any failure returns false.
        /// </summary>
        public static bool DeAuthorizeApplication(string applicationPath)
        {
            Type authorizedApplicationType = Type.GetTypeFromProgID(PROGID_AUTHORIZED_APPLICATION);
            INetFwMgr firewallManager = GetFirewallManager();
            try
            {
                INetFwPolicy2 policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                // Both removals share one try block, so if the first throws, the second is never
                // attempted.
                policy.Rules.Remove("CAMV2 SERVER");
                policy.Rules.Remove("CAMV2 SERVER BOARDCASTING");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
