/*
 * Tests FormMain through its private controls, read by reflection: xUnit builds a new instance per
 * test, so each test gets a fresh form, sets its combo boxes and clicks its buttons, then checks
 * the generated code text, the clipboard, saved files and the message boxes shown. MessageOf lets
 * a test click a button that opens a modal box: a timer reads and closes the box while the click
 * is still running.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jalnevia.Db.Desktop;
using Xunit;

namespace Jalnevia.Db.Tests
{
    /// <summary>
    /// Drives FormMain as a user does, under Xvfb, through its own controls.
    /// </summary>
    public class DesktopTests : IDisposable
    {
        readonly FormMain form = new FormMain();

        public DesktopTests()
        {
            TestDb.Sqlite();
            form.Show();
            // DoEvents handles the messages queued by Show, so the form's load and show events
            // have run before a test reads its controls.
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
        }

        T Control<T>(string name)
        {
            // Reads a private instance field of FormMain by name; a wrong name makes GetField
            // return null, and the call then throws NullReferenceException.
            return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        ComboBox Db { get { return Control<ComboBox>("ctrDb"); } }
        ComboBox Table { get { return Control<ComboBox>("ctrTable"); } }
        ComboBox Type { get { return Control<ComboBox>("ctrType"); } }
        TextBox Code { get { return Control<TextBox>("ctrCode"); } }

        /// <summary>
        /// Runs the action and returns the text of the message box that it shows, closing the box.
        /// </summary>
        static string MessageOf(Action action, Action<Form> onDialog = null)
        {
            string text = null;
            // A Windows Forms timer ticks on the UI thread, so it still fires while the modal
            // message box runs its own message loop inside action.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to an array first because closing a form changes
                // Application.OpenForms while the loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // The message box and the folder dialog are found by the private class names
                    // of the Windows Forms library, and the box's text is read from its private
                    // field.
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        f.Close();
                    }
                    else if (f.GetType().Name == "DialogForm" && onDialog != null)
                    {
                        onDialog(f);
                    }
                }
            };
            timer.Start();
            action();
            // If the action showed no message box, text is still null here.
            timer.Stop();
            return text;
        }

        [Fact]
        public void OpensTitledWithTheDbList()
        {
            Assert.Equal("Jalnevia Db", form.Text);
            Assert.Equal(new[] { "= DB LIST =", "sqlite", "unknown" }, Db.Items.Cast<string>().Take(3));
            // One item more than DBMAP, for the header entry at the top of the list.
            Assert.Equal(Helper.DBMAP.Count + 1, Db.Items.Count);
        }

        [Fact]
        public void ChoosingADatabaseListsItsTables()
        {
            Db.SelectedItem = "sqlite";
            // Except drops the sqlite_sequence table that SQLite adds for AUTOINCREMENT tables, so
            // the check holds with or without it, while keeping the remaining items in their
            // order.
            Assert.Equal(new[] { "= TABLE LIST =", "Users", "OrderLine" }, Table.Items.Cast<string>().Except(new[] { "sqlite_sequence" }));

            Db.SelectedItem = "unknown";
            // A map entry whose provider is not supported writes its message into the code box and
            // leaves only the header in the table list.
            Assert.Equal("No Supported sqlite ProviderName", Code.Text);
            Assert.Single(Table.Items);
        }

        [Fact]
        public void ChoosingATableShowsEntityThenLogic()
        {
            Db.SelectedItem = "sqlite";
            Table.SelectedItem = "Users";
            Assert.Contains("public class Users:IDbEntity,ICloneable", Code.Text);
            Assert.Contains("public Users(int id)", Code.Text);

            // Choosing Method in the type list replaces the entity code with the data-access
            // methods for the same table.
            Type.SelectedItem = "Method";
            foreach (var method in new[] { "int Insert(", "int Delete(int id)", "int Update(string name,int age,int id)", "Test.Entity.Users Select(int id)", "SelectList(int[] ids)" })
                Assert.Contains(method, Code.Text);
            Assert.Contains("new System.Data.SQLite.SQLiteParameter(\"?Id\", System.Data.DbType.Int32)", Code.Text);

            Table.SelectedItem = "OrderLine";
            // OrderLine has a two-column key, so its constructor takes both columns, its
            // statements match on both, and no SelectList is generated.
            Assert.Contains("public OrderLine(int orderId,int lineNo)", Code.Text);
            Type.SelectedItem = "Method";
            Assert.Contains("WHERE OrderId=?OrderId AND LineNo=?LineNo", Code.Text);
            Assert.DoesNotContain("SelectList", Code.Text);
        }

        [Fact]
        public void CopyAndSaveTheCode()
        {
            // Saving before any table is chosen fails with the empty-code message.
            Assert.Equal("Fail ,Is Empty.", MessageOf(Control<Button>("btnSave").PerformClick));

            Db.SelectedItem = "sqlite";
            Table.SelectedItem = "Users";
            Assert.Equal("COPY SUCCESS", MessageOf(Control<Button>("btnCopy").PerformClick));
            Assert.Equal(Code.Text, Clipboard.GetText());

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The callback sets the folder on the FolderBrowserDialog held in the dialog form's
            // private owner field, then accepts; the code is expected in that folder as the table
            // name plus .cs.
            var said = MessageOf(Control<Button>("btnSave").PerformClick, dialog =>
            {
                var browser = (FolderBrowserDialog)dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                browser.SelectedPath = folder;
                dialog.AcceptButton.PerformClick();
            });
            Assert.Equal("SAVE SUCCESS", said);
            Assert.Equal(Code.Text, File.ReadAllText(Path.Combine(folder, "Users.cs")));
        }

        [Fact]
        public void SearchProcedureWithoutANameClearsTheCode()
        {
            Db.SelectedItem = "sqlite";
            Table.SelectedItem = "Users";
            var search = Control<Button>("btnSearchProcedure");
            Assert.True(search.Enabled);
            search.PerformClick();
            // With no procedure name typed, searching empties the code box.
            Assert.Equal("", Code.Text);

            Table.SelectedItem = "Users";
            Control<TextBox>("txtProcedureName").Text = "  ";
            // A name made only of spaces counts as empty too.
            search.PerformClick();
            Assert.Equal("", Code.Text);
        }

        [Fact]
        public void WebsiteLinkGoesToTheOpener()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var script = Path.Combine(folder, "open.sh");
            // The script writes its first argument, the address it is given, into a file named
            // after the script plus .url.
            File.WriteAllText(script, "echo \"$1\" > \"$0.url\"\n");
            // The test expects the link handler to open the address with the command held in
            // BROWSER.
            Environment.SetEnvironmentVariable("BROWSER", "/bin/sh " + script);

            typeof(FormMain).GetMethod("btnWebSite_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, null });

            // The opener runs as a separate process, so the test waits up to 50 × 100 ms = 5 s for
            // its file to appear.
            for (int i = 0; i < 50 && !File.Exists(script + ".url"); i++) System.Threading.Thread.Sleep(100);
            Assert.StartsWith("http://", File.ReadAllText(script + ".url"));
        }
    }
}
