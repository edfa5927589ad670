/*
 * Generates C# code from database schemas and shows it on a page. Each request first runs
 * CheckSecret, which redirects to Login when authentication is on and the cookies fail. On first
 * load the database and procedure-return-type lists are filled. On postback Page_Load looks up
 * mapitem from the selected database before the control events run, and the event handlers connect
 * with it. Each handler writes HTML-encoded code into ctrCode and puts the table name and base64
 * code into hidden fields n and c, which Down reads.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Jalnevia.Db.Code;

namespace Jalnevia.Db.Web
{
    public class Index : Page
    {
        /// <summary>
        /// Read once from the "UserMap" config section; the as cast leaves it null if the section
        /// is of another type.
        /// </summary>
        private static NameValueCollection USER_MAP = ConfigurationManager.GetSection("UserMap") as NameValueCollection;
        private static Type PROCEDURE_RETURN_TYPE = typeof (ProcedureReturnType);

        protected HtmlInputHidden n;
        protected HtmlInputHidden c;

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected DropDownList ctrDb;
        protected DropDownList ctrTable;
        protected DropDownList ctrType;

        protected PlaceHolder placeSearchProcedure;
        protected System.Web.UI.WebControls.TextBox inpProcedureName;
        protected DropDownList ctrProcedureReturnType;
        protected Button btnProcedure;

        protected HyperLink btnLogout;
        protected Literal txtLiteral;

        protected Literal ctrCode;

        /// <summary>
        /// Set only on postback with a database selected; otherwise it stays null and is passed as
        /// is to Helper.Connection.
        /// </summary>
        private Jalnevia.Db.Code.MapItem mapitem;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Hidden by default; CheckSecret shows it only when authentication is on.
            btnLogout.Visible = false;
            CheckSecret();

            // The title and version label come from the executing assembly's file info; product
            // version 2.3 shows as "2.3".
            var fileVerInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Title = fileVerInfo.ProductName;
            txtLiteral.Text = fileVerInfo.ProductMajorPart + "." + fileVerInfo.ProductMinorPart;

            if (!IsPostBack)
            {
                // Both init methods leave a single placeholder item with an empty value, which the
                // handlers test as "nothing selected".
                ctrTableInit();
                CtrServerInit();

                foreach (var kv in Helper.DBMAP)
                {
                    // The key is both text and value, so SelectedValue indexes straight back into
                    // DBMAP on postback.
                    ctrDb.Items.Add(new ListItem(kv.Key, kv.Key));
                }

                foreach (ProcedureReturnType r in Enum.GetValues(PROCEDURE_RETURN_TYPE))
                {
                    // The value is the enum's number, which btnProcedure_Click converts back with
                    // Convert.ToInt32.
                    ctrProcedureReturnType.Items.Add(new ListItem(r.ToString(), ((int)r).ToString()));
                }

                ctrProcedureReturnType.SelectedIndex = 0;
            }
            else
            {
                if (ctrDb.SelectedValue != string.Empty)
                {
                    mapitem = Helper.DBMAP[ctrDb.SelectedValue];
                }

                // Cleared before the events run, so a handler that returns early leaves empty
                // output rather than the previous code.
                ctrCode.Text = string.Empty;
                // The procedure search shows only once a table is chosen; btnProcedure_Click
                // checks this again.
                placeSearchProcedure.Visible = ctrTable.SelectedValue != string.Empty;
            }
        }

        private void CheckSecret()
        {
            // Only a case-insensitive "true" turns the checks on; a missing or other value skips
            // them.
            bool auth_require = "true".Equals(ConfigurationManager.AppSettings["AuthRequire"], StringComparison.OrdinalIgnoreCase);

            if (!auth_require)
            {
                return;
            }

            btnLogout.Visible = true;
            btnLogout.NavigateUrl = "Logout.aspx";

            // dbcodeu carries the user name and dbcodep the token, as Login sets them.
            HttpCookie cktoken = Request.Cookies["dbcodeu"];
            if (cktoken == null || cktoken.Value.Trim() == "")
            {
                // Redirect with true ends the response, so the return after it is not reached in
                // normal flow.
                Response.Redirect("Login.aspx?err=no-auth-u", true);
                return;
            }

            HttpCookie ckuser = Request.Cookies["dbcodep"];
            if (ckuser == null || ckuser.Value.Trim() == "")
            {
                Response.Redirect("Login.aspx?err=no-auth-p", true);
                return;
            }

            string cu = cktoken.Value.Trim();
            string cp = ckuser.Value.Trim();

            // The user must still be in UserMap, so removing a user from config rejects their
            // existing cookies.
            if (USER_MAP[cu] == null)
            {
                Response.Redirect("Login.aspx?err=no-user", true);
                return;
            }

            string tokenUser;

            // The token must be in the in-memory TOKENS and belong to the same user as dbcodeu; an
            // app restart empties TOKENS and forces a new login.
            if (!Login.TOKENS.TryGetValue(cp, out tokenUser) || tokenUser != cu)
            {
                Response.Redirect("Login.aspx?err=key-error", true);
            }
        }

        private void ctrTableInit()
        {
            ctrTable.Items.Clear();
            ctrTable.Items.Add(new ListItem("= TABLE LIST =", ""));
            ctrType.SelectedIndex = 0;
        }

        /// <summary>
        /// 初始化服务器列表
        /// </summary>
        private void CtrServerInit()
        {
            ctrDb.Items.Clear();
            ctrDb.Items.Add(new ListItem("= DB LIST =", ""));
            ctrType.SelectedIndex = 0;
        }

        #region wdigets event
        protected void ctrDb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctrDb.SelectedValue == string.Empty)
            {
                ctrTableInit();
                ctrCode.Text = string.Empty;
                return;
            }

            // Reset before connecting, so a failed connection leaves only the placeholder in the
            // table list.
            ctrTableInit();
            string error = string.Empty;

            // A null result means failure, and the message put into error is shown in place of
            // code.
            IObject db = Helper.Connection(mapitem, ref error);

            if (null == db)
            {
                ctrCode.Text = error;
                return;
            }

            var tables = db.GetTables();
            if (tables != null)
            {
                foreach (string t in tables)
                {
                    // Add(string) uses the table name as both text and value.
                    ctrTable.Items.Add(t);
                }
            }
        }

        /// <summary>
        /// Regenerates code for the current table: "Method" uses BuildExecute, "Entity" uses
        /// BuildEntity, and any other value throws.
        /// </summary>
        protected void ctrType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctrTable.SelectedValue == string.Empty)
            {
                ctrTableInit();
                ctrCode.Text = string.Empty;
                return;
            }

            string error = string.Empty;
            IObject db = Helper.Connection(mapitem, ref error);

            if (null == db)
            {
                ctrCode.Text = error;
                return;
            }
            string code = "";
            switch (ctrType.SelectedValue)
            {
                case "Method":
                    code = Helper.BuildExecute(db, ctrTable.SelectedValue);
                    break;
                case "Entity":
                    code = Helper.BuildEntity(db, ctrTable.SelectedValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The display is HTML-encoded, while c holds the raw code as base64 of its UTF-8
            // bytes, which Down decodes back; table "Users" downloads as "Users.cs".
            ctrCode.Text = HttpUtility.HtmlEncode(code);
            n.Value = ctrTable.SelectedValue;
            c.Value = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(code));
        }

        protected void ctrTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctrTable.SelectedValue == string.Empty)
            {
                ctrCode.Text = string.Empty;
                return;
            }

            string error = string.Empty;
            IObject db = Helper.Connection(mapitem, ref error);

            if (null == db)
            {
                ctrCode.Text = error;
                return;
            }

            string code = Helper.BuildEntity(db, ctrTable.SelectedValue);

            ctrCode.Text = HttpUtility.HtmlEncode(code);
            // A table change always builds entity code, so the type list is set to match.
            ctrType.SelectedValue = "Entity";
            n.Value = ctrTable.SelectedValue;
            c.Value = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(code));
        }

        protected void btnProcedure_Click(object sender, EventArgs e)
        {
            string inputProcedureName = inpProcedureName.Text.Trim();
            // Input equal to the hint text counts as empty.
            if (string.IsNullOrEmpty(inputProcedureName) || inputProcedureName == "Enter Procedure Name Start Search")
            {
                ctrCode.Text = string.Empty;
                return;
            }

            if (ctrTable.SelectedValue == string.Empty)
            {
                ctrCode.Text = string.Empty;
                return;
            }
            
            string error = string.Empty;
            IObject db = Helper.Connection(mapitem, ref error);

            if (null == db)
            {
                ctrCode.Text = error;
                return;
            }

            // Turns the stored number back into the enum; a non-numeric value would throw here.
            var retType = (ProcedureReturnType)Convert.ToInt32(ctrProcedureReturnType.SelectedValue);

            string code = Helper.BuildProcedure(db, inputProcedureName, ctrTable.SelectedValue, retType);

            ctrCode.Text = HttpUtility.HtmlEncode(code);
            n.Value = ctrTable.SelectedValue;
            c.Value = Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(code));
        }
        #endregion
    }
}
