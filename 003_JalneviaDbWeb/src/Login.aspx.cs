using System;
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

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.HttpMethod == "POST")
            {
                LoginCheck();
            }
        }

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
            int.TryParse(ex, out ex_val);

            if (cu == "" || cp == "")
            {
                return;
            }
            
            if (USER_MAP[cu] == cp)
            {
                var cktoken = new HttpCookie("dbcodeu");
                cktoken.Path = Request.ApplicationPath;
                cktoken.Value = cu;
                if (ex_val > 0)
                {
                    cktoken.Expires = DateTime.Now.AddDays(ex_val);
                }

                var ckuser = new HttpCookie("dbcodep");
                ckuser.Path = Request.ApplicationPath;
                ckuser.Value = HashToken(cu + cp + cu + cp + cu + cp);
                if (ex_val > 0)
                {
                    ckuser.Expires = DateTime.Now.AddDays(ex_val);
                }

                Response.AppendCookie(cktoken);
                Response.AppendCookie(ckuser);
                Response.Redirect("Index.aspx", true);
            }
        }
    }
}
