/*
 * Checks a user's credentials against an LDAP directory and, optionally, that the user belongs to
 * one of a list of allowed groups. Authenticate binds to the server with the supplied credentials
 * and searches for the account by its SAM name, which EscapeLdapFilterValue escapes first. Only
 * when that search finds a match does it call Groups, which opens a separate domain context with
 * the same credentials and collects the names of the user's authorization groups.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text;

namespace DNA.Utils {
    public static class ActiveDirectory {
        /// <summary>
        /// Returns true only when the bind and search succeed and, if groups is given, at least one
        /// name matches; otherwise authError holds the reason. An empty non-null groups list always
        /// fails, since the intersection is then empty.
        /// </summary>
        public static bool Authenticate(string Server, string Domain, string Username, string Password, out string authError, List<string> groups = null) {
            authError = "";
            string domainAndUsername;
            // With Domain "CORP" and Username "jdoe" the bind name becomes CORP\jdoe; an empty
            // Domain binds with the bare username.
            if (Domain != "")
                domainAndUsername = Domain + @"\" + Username;
            else
                domainAndUsername = Username;
            using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + Server, domainAndUsername, Password))
            using (DirectorySearcher search = new DirectorySearcher(entry))
            try {
                search.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(Username) + ")";
                search.PropertiesToLoad.Add("cn");
                // The bind happens lazily, so bad credentials typically surface here as an
                // exception caught below rather than as a null result.
                SearchResult result = search.FindOne();
                if (result == null) {

                    authError = "The Username or Password is invalid.";
                    return false;
                }
                if (groups != null) {
                    var ugroups = Groups(Server, Domain, Username, Password);
                    // Intersect uses the default case-sensitive string comparer, so allowed group
                    // names must match the directory's spelling exactly.
                    var inter = ugroups.Intersect(groups).ToList();
                    if (inter.Count > 0)
                        return true;
                    authError = "The user is not a member of an allowed group.";
                    return false;
                } else
                    return true;
            } catch (Exception ex) {
                // Any exception, including one thrown from Groups, is reported through authError
                // instead of propagating.
                authError = "Error authenticating user. " + ex.Message;
                return false;
            }
        }

        public static List<string> Groups(string Server, string Domain, string Username, string Password) {
            var groups = new List<string>();
            using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, Server, Username, Password)) {
                UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, Username);
                // GetAuthorizationGroups returns security groups, including those reached through
                // nested membership; principals that are not groups are skipped below.
                PrincipalSearchResult<Principal> principals = userPrincipal.GetAuthorizationGroups();
                foreach (Principal principal in principals) {
                    if (principal is GroupPrincipal) {
                        groups.Add((principal as GroupPrincipal).Name);
                    }
                }
            }
            return groups;
        }

        /// <summary>
        /// Replaces the characters that carry meaning in an LDAP search filter with backslash-hex
        /// escapes, so "a*b" becomes "a\2ab" and matches literally instead of as a wildcard. A null
        /// value passes through as null.
        /// </summary>
        private static string EscapeLdapFilterValue(string value) {
            if (value == null)
                return null;
            var sb = new StringBuilder();
            foreach (char c in value) {
                switch (c) {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
