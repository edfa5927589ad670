/*
 * Drives the site over HTTP the way a browser does. Cookies live in a container, and the fields
 * keep the last page, the final URL and the response headers, so each step reads what the one
 * before it left. Go sends a GET, or a form POST when a form is given, and records the response.
 * PostBack builds a WebForms postback from the current page's hidden fields and the values chosen
 * in its lists. Code pulls the generated source out of the pre block. A test has to call Go or
 * LogIn before PostBack or Code, because page and at start out null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// The site over HTTP, as the test command serves it through nginx: with AuthRequire true on
    /// port 18080 and false on 18081.
    /// </summary>
    public class WebTests
    {
        /// <summary>
        /// This port requires login. The port used in WithoutAuthIndexOpens does not.
        /// </summary>
        const string Site = "http://127.0.0.1:18080/";
        /// <summary>
        /// Tests replace this container to act as a fresh browser that holds only the cookies they
        /// pick.
        /// </summary>
        CookieContainer cookies = new CookieContainer();
        string page;
        Uri at;
        WebHeaderCollection headers;

        public WebTests()
        {
            TestDb.Sqlite();
        }

        string Go(string url, Dictionary<string, string> form = null)
        {
            // HttpWebRequest follows redirects by default, so the assertions on at see where a
            // redirect ended.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Only the values are URL-encoded. The keys go out as written.
                var body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => f.Key + "=" + WebUtility.UrlEncode(f.Value))));
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                at = response.ResponseUri;
                headers = response.Headers;
                // Storing the body in page lets PostBack, Value and Code work on the latest
                // response.
                return page = reader.ReadToEnd();
            }
        }

        static string Value(string html, string name)
        {
            // For a select, returns the selected option's value, or the first option's value when
            // none is marked, as a browser would submit. Returns null when the name matches
            // neither a select nor an input.
            var select = Regex.Match(html, "<select name=\"" + name + "\".*?</select>", RegexOptions.Singleline);
            if (select.Success)
            {
                // The pattern expects selected to come before value inside the option tag.
                var selected = Regex.Match(select.Value, "selected=\"selected\" value=\"([^\"]*)\"");
                return selected.Success ? selected.Groups[1].Value : Regex.Match(select.Value, "value=\"([^\"]*)\"").Groups[1].Value;
            }
            var input = Regex.Match(html, "<input[^>]*name=\"" + name + "\"[^>]*>");
            return input.Success ? WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value) : null;
        }

        /// <summary>
        /// Posts form1 back as the browser does when a list changes or a button is pressed.
        /// </summary>
        string PostBack(string target, params string[] changes)
        {
            var form = new Dictionary<string, string>();
            foreach (var name in new[] { "__VIEWSTATE", "__EVENTVALIDATION", "ctrDb", "ctrTable", "ctrType", "ctrProcedureReturnType", "inpProcedureName" })
            {
                var value = Value(page, name);
                // Fields missing from the page are left out of the post.
                if (value != null) form[name] = value;
            }
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = "";
            // Changes come as name, value pairs that override what was read, so ("ctrDb",
            // "sqlite") sets ctrDb to sqlite.
            for (int i = 0; i < changes.Length; i += 2) form[changes[i]] = changes[i + 1];
            // Posts back to the page's current URL, after any redirect.
            return Go(at.ToString(), form);
        }

        /// <summary>
        /// Singleline lets the match cross line breaks, and the greedy pattern runs to the last
        /// closing pre tag. The result is empty when the page has no pre block.
        /// </summary>
        string Code { get { return WebUtility.HtmlDecode(Regex.Match(page, "<pre>(.*)</pre>", RegexOptions.Singleline).Groups[1].Value); } }

        void LogIn()
        {
            Go(Site + "Login.aspx", new Dictionary<string, string> { { "uid", "admin" }, { "pwd", "admin" }, { "expires", "1" } });
        }

        [Fact]
        public void LoginGuardsIndex()
        {
            Go(Site);
            // With no cookies, the site redirects to Login with an error code.
            Assert.Equal("/Login.aspx?err=no-auth-u", at.PathAndQuery);

            Go(Site + "Login.aspx", new Dictionary<string, string> { { "uid", "admin" }, { "pwd", "wrong" } });
            Assert.Equal("/Login.aspx", at.AbsolutePath);

            LogIn();
            Assert.Equal("/Index.aspx", at.AbsolutePath);
            // The dbcodeu cookie holds the user name.
            Assert.Equal("admin", cookies.GetCookies(at)["dbcodeu"].Value);
            Assert.Contains("href=\"Logout.aspx\"", page);

            // Keeps the real user cookie but swaps in a forged dbcodep, so the site must reject
            // the key itself.
            var user = cookies.GetCookies(at)["dbcodeu"];
            cookies = new CookieContainer();
            cookies.Add(user);
            // the hash of the user and password alone is no key
            cookies.Add(new Cookie("dbcodep", "4d4167fda048ba371e8c1be21b209dabdefe748fe3d6a84d14862570c7f56f89", "/", at.Host));
            Go(Site + "Index.aspx");
            Assert.Equal("/Login.aspx?err=key-error", at.PathAndQuery);
        }

        [Fact]
        public void ListsDatabasesTablesAndCode()
        {
            LogIn();
            Assert.Contains("<option value=\"sqlserver\">sqlserver</option>", page);

            // Naming the list as the event target makes the server treat it as a change of
            // selection.
            PostBack("ctrDb", "ctrDb", "sqlite");
            Assert.Contains("<option value=\"OrderLine\">OrderLine</option>", page);

            PostBack("ctrDb", "ctrDb", "sqlserver");
            Assert.Contains("<option value=\"Account\">Account</option>", page);
            Assert.DoesNotContain("OrderLine", page);

            PostBack("ctrTable", "ctrTable", "Account");
            Assert.Contains("public class Account:IDbEntity,ICloneable", Code);
            // The raw page shows the code HTML-encoded. Code decodes it.
            Assert.Contains("reader.Get&lt;int&gt;(&quot;Id&quot;)", page);
            Assert.Contains("inpProcedureName", page);

            PostBack("ctrType", "ctrType", "Method");
            Assert.Contains("UPDATE Account SET Name=@Name,Created=@Created WHERE Id=@Id", Code);
        }

        [Fact]
        public void ProcedureSearchAndDownload()
        {
            LogIn();
            PostBack("ctrDb", "ctrDb", "sqlserver");
            PostBack("ctrTable", "ctrTable", "Account");
            // The value 4 picks the return type that yields a List<Account> wrapper, as the
            // assertion checks.
            PostBack("btnProcedure", "btnProcedure", "Search Procedure", "inpProcedureName", "CountAccounts", "ctrProcedureReturnType", "4");
            Assert.Contains("public List<Account> CountAccounts(string name,out int total)", Code);

            var code = Code;
            // Posts the page's n and c fields to Down.aspx. The file must come back named after
            // the table, and its body must equal the code that was shown.
            var download = new Dictionary<string, string> { { "n", Value(page, "n") }, { "c", Value(page, "c") } };
            Go(Site + "Down.aspx", download);
            Assert.Equal("attachment;filename=Account.cs", headers["Content-Disposition"]);
            Assert.Equal(code, page);

            Go(Site + "Index.aspx");
            PostBack("ctrDb", "ctrDb", "sqlserver");
            PostBack("ctrTable", "ctrTable", "Account");
            // An empty procedure name produces an empty code block.
            PostBack("btnProcedure", "btnProcedure", "Search Procedure", "inpProcedureName", "");
            Assert.Equal("", Code);
        }

        [Fact]
        public void LogoutClearsTheCookies()
        {
            LogIn();
            var issued = cookies.GetCookies(at);
            // The key cookie is HttpOnly.
            Assert.True(issued["dbcodep"].HttpOnly);
            Go(Site + "Logout.aspx");
            Assert.Equal("/Login.aspx?err=no-auth-u", at.PathAndQuery);
            // Logging out removes the user cookie.
            Assert.Null(cookies.GetCookies(at)["dbcodeu"]);

            // the key given before the logout no longer opens Index
            cookies = new CookieContainer();
            cookies.Add(issued);
            Go(Site + "Index.aspx");
            Assert.Equal("/Login.aspx?err=key-error", at.PathAndQuery);
        }

        [Fact]
        public void WithoutAuthIndexOpens()
        {
            // Without login on this port, the root page loads directly and shows no logout link.
            Go("http://127.0.0.1:18081/");
            Assert.Equal("/", at.AbsolutePath);
            Assert.Contains("= DB LIST =", page);
            Assert.DoesNotContain("Logout.aspx", page);
        }
    }
}
