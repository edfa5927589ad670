/*
 * Serves posted code as a file download. It reads form fields "n" (a name) and "c" (base64 text),
 * the same names as the hidden fields that Index fills. It appends ".cs" to the name, decodes the
 * text as UTF-8, writes it as an attachment and ends the request.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Jalnevia.Db.Web
{
    public class Down : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string n = Request.Form["n"] ?? "";
            string c = Request.Form["c"] ?? "";
            // A blank name still gives ".cs"; " Users " becomes "Users.cs".
            n = n.Trim() + ".cs";
            c = c.Trim();

            // Invalid base64 throws here, before any header is written.
            var cb = Convert.FromBase64String(c);
            string encode_c = UTF8Encoding.UTF8.GetString(cb);

            Response.Clear();
            Response.ClearContent();
            Response.ClearHeaders();
            Response.Buffer = true;
            Response.AddHeader("Content-Disposition", "attachment;filename=" + Server.UrlEncode(n));
            Response.AddHeader("Content-Length", cb.Length.ToString());
            Response.AddHeader("Content-Transfer-Encoding", "binary");
            Response.ContentType = "application/octet-stream";
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            Response.Write(encode_c);
            Response.Flush();
            Response.End();
        }
    }
}
