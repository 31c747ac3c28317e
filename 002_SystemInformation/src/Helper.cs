/*
 * Lists local accounts by combining two sources. One is the members of the built-in Users and
 * Administrators groups, read through NetLocalGroupGetMembers. The other is a WMI query of enabled
 * Win32_UserAccount rows, each tagged with an administrator flag. Group members are kept only when
 * their domain part starts with "AzureAD" or the host name. GetLocalAccounts merges both sources
 * into one list of non-administrator accounts with no repeated SID. GetAllLocalAccountSids returns
 * the SIDs of both groups.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SystemInformation
{
    public static class Helper
    {
        private static readonly string LocalDomainName = Dns.GetHostName();
        private const string AzureAdName = "AzureAD";

        /// <summary>
        /// Runs the WMI query again on every access. IsAdmin is true or false by membership in
        /// BUILTIN\Administrators, or null when no principal matches the row's SID.
        /// </summary>
        public static dynamic[] Users => Wmi.Query("SELECT * FROM Win32_UserAccount WHERE Disabled = 0")
                  .Select(d =>
                  {
                      using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
                      {
                          using (Principal user = Principal.FindByIdentity(pc, d.SID))
                              d.IsAdmin = user?.GetGroups().Any(i => i.Sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid));
                          return d;
                      }
                  }).ToArray();

        public static List<string> GetAllLocalAccountSids()
        {
            IEnumerable<string> users = GetLocalGroupAzureAccounts(LocalGroup.UsersGroup).Select(u => u.Sid);
            IEnumerable<string> administrators = GetLocalGroupAzureAccounts(LocalGroup.AdminsGroup).Select(a => a.Sid);
            // Concat keeps duplicates, so a SID in both groups appears twice.
            return users.Concat(administrators).ToList();
        }

        public static List<LocalAccount> GetLocalAccounts()
        {
            var azureUserAccounts = GetLocalUserGroupAccounts();
            var LocalUserAccounts = new List<LocalAccount>();

            foreach (var a in azureUserAccounts)
            {
                using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
                {
                    using (Principal user = Principal.FindByIdentity(pc, a.Sid))
                    {
                        // Keeps a Users-group member unless it belongs to Administrators. A member
                        // with no matching principal is also kept, because the null result becomes
                        // false.
                        if (!(user?.GetGroups().Any(i => i.Sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)) ?? false))
                            LocalUserAccounts.Add(a);
                    }
                }
            }

            foreach (var user in Users.Where(u => !u.IsAdmin))
            {
                // Skips WMI accounts whose SID was already added from the group list.
                if (LocalUserAccounts.FirstOrDefault(n => n.Sid == user.SID) == null)
                {
                    LocalAccount u = new LocalAccount()
                    {
                        Sid = user.SID,
                        Name = user.Name
                    };
                    // Drops accounts whose name contains "defaultuser" in any letter case.
                    if (!u.Name.ToLower().Contains("defaultuser"))
                        LocalUserAccounts.Add(u);
                }
            }
            return LocalUserAccounts;
        }

        public static List<LocalAccount> GetLocalUserGroupAccounts()
        {
            return GetLocalGroupAzureAccounts(LocalGroup.UsersGroup);
        }

        private static List<LocalAccount> GetLocalGroupAzureAccounts(string localGroup)
        {
            string groupName = null;
            switch (localGroup)
            {
                case LocalGroup.AdminsGroup:
                    // Translates the well-known SID to the group's name on this machine, because
                    // the API takes a name. Split keeps only the part after the backslash, e.g.
                    // "BUILTIN\Administrators" becomes "Administrators".
                    groupName = new SecurityIdentifier(LocalGroup.AdminsGroupSid).Translate(typeof(NTAccount)).ToString().Split('\\').Last();
                    break;
                case LocalGroup.UsersGroup:
                    groupName = new SecurityIdentifier(LocalGroup.UsersGroupSid).Translate(typeof(NTAccount)).ToString().Split('\\').Last();
                    break;
            }

            uint retVal;
            IntPtr bufPtr;
            int entriesRead;
            int totalEntries;
            IntPtr resHandle;

            // A null server means the local machine. Level 2 returns LOCALGROUP_MEMBERS_INFO_2
            // entries. The -1 is MAX_PREFERRED_LENGTH, so all members come back in one buffer.
            retVal = NetworkApi.NetLocalGroupGetMembers(null, groupName, 2, out bufPtr, -1, out entriesRead, out totalEntries, out resHandle);

            if (retVal != 0)
            {
                if (retVal == 5)
                    Console.WriteLine("Access denied");
                else if (retVal == 234)
                    Console.WriteLine("ERROR_MORE_DATA");
                else if (retVal == 1376)
                    Console.WriteLine("Group not found");
                else if (retVal == 2351)
                    Console.WriteLine("Invalid computer name");
                else if (retVal == 2220)
                    Console.WriteLine("Group not found");
                else if (retVal == 1722)
                    Console.WriteLine("Server unavailable");
                // This line is printed for every nonzero status, after any specific message above.
                // The caller then gets an empty list.
                Console.WriteLine("Unexpected NET_API_STATUS: " + retVal.ToString());
                return new List<LocalAccount>();
            }
            else if (retVal == 0 && entriesRead > 0)
            {
                var accounts = new List<LocalAccount>();

                NetworkApi.LOCALGROUP_MEMBERS_INFO_2[] memberInfo = new NetworkApi.LOCALGROUP_MEMBERS_INFO_2[entriesRead];
                IntPtr tempBufPtr = bufPtr;
                try
                {
                    for (int i = 0; i < entriesRead; i++)
                    {
                        memberInfo[i] = (NetworkApi.LOCALGROUP_MEMBERS_INFO_2)Marshal.PtrToStructure(tempBufPtr, typeof(NetworkApi.LOCALGROUP_MEMBERS_INFO_2));
                        // The entries lie back to back in the buffer, so the pointer advances by
                        // one structure size per entry.
                        tempBufPtr += Marshal.SizeOf(typeof(NetworkApi.LOCALGROUP_MEMBERS_INFO_2));
                        // The entry is "DOMAIN\name". Lowercasing both sides makes the prefix
                        // match case-insensitive.
                        if (memberInfo[i].lgrmi2_domainandname.ToLower().StartsWith(AzureAdName.ToLower()) ||
                            memberInfo[i].lgrmi2_domainandname.ToLower().StartsWith(LocalDomainName.ToLower()))
                        {
                            // Resolves the SID from the account name. The stored Name is the part
                            // after the backslash.
                            SecurityIdentifier sid = (SecurityIdentifier)(new NTAccount(memberInfo[i].lgrmi2_domainandname)).Translate(typeof(SecurityIdentifier));
                            LocalAccount account = new LocalAccount
                            {
                                Name = memberInfo[i].lgrmi2_domainandname.Split('\\').Last(),
                                Sid = sid.ToString()
                            };
                            accounts.Add(account);
                        }
                    }
                }
                finally
                {
                    // The buffer is released even if a name translation throws partway through.
                    NetworkApi.NetApiBufferFree(bufPtr);
                }
                return accounts;
            }
            // A successful call that returned no members also gives an empty list.
            return new List<LocalAccount>();
        }
    }
}
