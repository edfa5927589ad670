/*
 * Handles the login form. On a POST it checks uid and pwd against the UserMap config section. On a
 * match it issues two cookies, the user name in dbcodeu and a fresh token in dbcodep, registers
 * the token in TOKENS and redirects to Index. Other requests and failed checks just render the
 * page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Jalnevia.Db.Web
{
    public class Login : Page
    {
        private static NameValueCollection USER_MAP = ConfigurationManager.GetSection("UserMap") as NameValueCollection;
        // Keys given at login, each with its user; Index accepts only these and Logout removes its own.
        internal static readonly ConcurrentDictionary<string, string> TOKENS = new ConcurrentDictionary<string, string>();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.HttpMethod == "POST")
            {
                LoginCheck();
            }
        }

        /// <summary>
        /// SHA-256 of the UTF-8 bytes as 64 lowercase hex characters; BitConverter gives "AB-CD-…",
        /// so the dashes are removed.
        /// </summary>
        private static string HashToken(string value)
        {
            using (var sha = SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                return BitConverter.ToString(bytes).Replace("-", "").ToLower();
            }
        }

        private void LoginCheck()
        {
            string cu = (Request.Form["uid"] ?? "").Trim();
            string cp = (Request.Form["pwd"] ?? "").Trim();
            string ex = (Request.Form["expires"] ?? "").Trim();
            int ex_val = 0;
            // A missing or non-numeric expiry leaves 0, which gives session cookies; "7" makes
            // both cookies last seven days.
            int.TryParse(ex, out ex_val);

            if (cu == "" || cp == "")
            {
                return;
            }
            
            // An unknown user yields null, which never equals the non-empty cp.
            if (USER_MAP[cu] == cp)
            {
                var cktoken = new HttpCookie("dbcodeu");
                cktoken.Path = Request.ApplicationPath;
                cktoken.Value = cu;
                cktoken.HttpOnly = true;
                cktoken.Secure = Request.IsSecureConnection;
                if (ex_val > 0)
                {
                    cktoken.Expires = DateTime.Now.AddDays(ex_val);
                }

                var ckuser = new HttpCookie("dbcodep");
                ckuser.Path = Request.ApplicationPath;
                ckuser.HttpOnly = true;
                ckuser.Secure = Request.IsSecureConnection;
                // 32 random bytes make each login's token differ even for the same user and
                // password, so every login gets its own TOKENS entry.
                var salt = new byte[32];
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(salt);
                }
                ckuser.Value = HashToken(cu + cp + Convert.ToBase64String(salt));
                // The entry lasts until Logout removes it or the process restarts.
                TOKENS[ckuser.Value] = cu;
                if (ex_val > 0)
                {
                    ckuser.Expires = DateTime.Now.AddDays(ex_val);
                }

                Response.AppendCookie(cktoken);
                Response.AppendCookie(ckuser);
                // Both cookies are appended before the redirect, so they go out with it.
                Response.Redirect("Index.aspx", true);
            }
        }
    }
}
