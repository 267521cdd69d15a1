/*
 * Supplies the database connection string from configuration, decrypting it through Hashing when
 * the ConnectionStringEncrypted app setting is "1". Each read of either property goes back to
 * ConfigurationManager, so nothing is cached.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace ElraRen.GeneralClasses
{
    /// <summary>
    /// SQL utility class
    /// </summary>
    public static class SqlUtil
    {
        /// <remarks>
        /// Made the propery to read from APP.config file
        /// </remarks>
        public static string GetConnectionString
        {
            get
            {
                // A missing ConConnectionString entry makes the indexer return null, so this line
                // throws NullReferenceException.
                string cnnString = System.Configuration.ConfigurationManager.ConnectionStrings["ConConnectionString"].ConnectionString;

                if (ConnectionStringEncrypted)
                {
                    // Runs only when the flag below is set; otherwise the configured text is
                    // returned as is.
                    cnnString = Hashing.Decrypt(Hashing.GetHashKeyBytes(), cnnString);
                }

                return cnnString;
            }
        }

        public static bool ConnectionStringEncrypted
        {
            get
            {
                bool IsEncrypted = false;

                // Only the exact string "1" counts; "true", " 1" or a missing key leave the result
                // false.
                if (System.Configuration.ConfigurationManager.AppSettings["ConnectionStringEncrypted"] != null
                    && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["ConnectionStringEncrypted"]) == "1")
                    IsEncrypted = true;

                return IsEncrypted;
            }

        }
    }
}
