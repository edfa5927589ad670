/*
 * Ends a session: it drops the dbcodep token from Login.TOKENS, overwrites both cookies with empty
 * values expired a year ago so the browser deletes them, and redirects to Index.
 */
using System;
using System.Web;
using System.Web.UI;


namespace Jalnevia.Db.Web
{
    public class Logout : Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            HttpCookie old = Request.Cookies["dbcodep"];
            string user;
            if (old != null)
            {
                // Trimmed to match the key Index looks up; an unknown token is a no-op.
                Login.TOKENS.TryRemove(old.Value.Trim(), out user);
            }

            HttpCookie cktoken = new System.Web.HttpCookie("dbcodeu");
            // The path must match the one Login set, or the browser would keep the original
            // cookies.
            cktoken.Path = Request.ApplicationPath;
            cktoken.Value = null;
            cktoken.Expires = DateTime.Now.AddDays(-365);

            HttpCookie ckuser = new System.Web.HttpCookie("dbcodep");
            ckuser.Path = Request.ApplicationPath;
            ckuser.Value = null;
            ckuser.Expires = DateTime.Now.AddDays(-365);

            Response.AppendCookie(cktoken);
            Response.AppendCookie(ckuser);

            Response.Redirect("Index.aspx", true);
        }
    }
}
