using System;
using System.Linq;
using P4API;

namespace LORVIVIO.SourceControl.Perforce
{

    /// <summary>
    /// Perforce connection with password login and the settings of "p4 set".
    /// </summary>
    public class P4 : P4Connection
    {
        /// <summary>
        /// Connect to Port and log User in with the password.
        /// </summary>
        public void Connect(String password)
        {
            this.Connect();
            this.Login(password);
        }

        /// <summary>
        /// Return a Perforce setting; null when it is not set.
        /// </summary>
        public String Run_Set(String name)
        {
            P4Record record = this.Run("set").FirstOrDefault(r =>
                String.Equals(r["var"], name, StringComparison.OrdinalIgnoreCase));
            return ((null == record) ? null : record["value"]);
        }

        /// <summary>
        /// Set a Perforce setting; an empty value clears it.
        /// </summary>
        public void Run_Set(String name, String value)
        {
            this.Run("set", String.Format("{0}={1}", name, value));
        }
    }

} // LORVIVIO.SourceControl.Perforce namespace
