using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace LORVIVIO.Base.Net
{

    /// <summary>
    /// Active Directory lookups.
    /// </summary>
    public static class ActiveDirectory
    {
        /// <summary>
        /// Look a user up in a domain with the user's own credentials; properties receives the
        /// user's directory entry (property name to ResultPropertyValueCollection). Returns false
        /// when the user is not found; a failed bind, such as a wrong password, throws.
        /// </summary>
        public static bool TryGetUserProperties(String username, String password, String domain,
            out IDictionary<String, Object> properties)
        {
            properties = null;
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domain, username, password))
            using (DirectorySearcher searcher = new DirectorySearcher(root,
                String.Format("(&(objectCategory=person)(objectClass=user)(sAMAccountName={0}))", EscapeFilterValue(username))))
            {
                SearchResult result = searcher.FindOne();
                if (null == result)
                    return (false);

                properties = result.Properties.PropertyNames.Cast<String>().
                    ToDictionary(name => name, name => (Object)result.Properties[name]);
                return (true);
            }
        }

        /// <summary>
        /// Escape the characters that have a meaning in an LDAP search filter.
        /// </summary>
        private static String EscapeFilterValue(String value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                if ("\\*()\0".IndexOf(c) >= 0)
                    escaped.AppendFormat("\\{0:x2}", (int)c);
                else
                    escaped.Append(c);
            }
            return (escaped.ToString());
        }
    }

} // LORVIVIO.Base.Net namespace
