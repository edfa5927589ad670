/*
 * A form that lets the user pick a database key from Helper.DBMAP, list that database's tables,
 * and generate C# text for the chosen table into the code box, either as an entity, as methods, or
 * for a named procedure with a chosen return type. Each handler opens a fresh connection through
 * Helper.Connection using the selected database item, and it puts the returned error text in the
 * code box when no object comes back. Index 0 of the database list and of the table list holds a
 * marker item, and the handlers treat that item as "nothing selected". The generated text can then
 * be copied to the clipboard or written to a .cs file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Jalnevia.Db.Code;

namespace Jalnevia.Db.Desktop
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// Marker item for the table list, and a marker item for the database list; handlers
        /// compare the selected item against these to detect that no real choice is made.
        /// </summary>
        private const string TABLE_LIST = "= TABLE LIST =";
        private const string DB_LIST = "= DB LIST =";

        /// <summary>
        /// Enum type whose values fill the return-type list, in the order Enum.GetValues returns
        /// them.
        /// </summary>
        private static Type PROCEDURE_RETURN_TYPE = typeof (ProcedureReturnType);

        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            var v = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            btnWebSite.Text = string.Format("{0} ,Version {1}.{2}", v.ProductName, v.ProductMajorPart, v.ProductMinorPart);
            Text = v.ProductName;

            // The designer's database items are cleared here and replaced by the marker plus the
            // DBMAP keys. Setting each SelectedIndex to 0 raises the matching SelectedIndexChanged
            // handler, which stops early on the marker item.
            CtrServerInit();
            ctrTableInit();

            foreach (var item in Helper.DBMAP)
            {
                ctrDb.Items.Add(item.Key);
            }

            foreach (ProcedureReturnType v1 in Enum.GetValues(PROCEDURE_RETURN_TYPE))
            {
                ctrReturnType.Items.Add(v1);
            }

            // This index needs at least one enum value, or the assignment throws.
            ctrReturnType.SelectedIndex = 0;

            ctrType.Items.Add("Entity");
            ctrType.Items.Add("Method");
            // This raises ctrType_SelectedIndexChanged, which returns at once because the table
            // list still shows its marker.
            ctrType.SelectedIndex = 0;
        }

        private void ctrTableInit()
        {
            ctrTable.Items.Clear();
            ctrTable.Items.Add(TABLE_LIST);
            ctrTable.SelectedIndex = 0;
        }

        private void CtrServerInit()
        {
            ctrDb.Items.Clear();
            ctrDb.Items.Add(DB_LIST);
            ctrDb.SelectedIndex = 0;
        }

        protected void ctrDb_SelectedIndexChanged(object sender, EventArgs e)
        {
            ctrCode.Text = string.Empty;

            if (ctrDb.SelectedItem.Equals(DB_LIST))
            {
                ctrTableInit();
                return;
            }

            // The table list is reset before reconnecting, so tables from the previously chosen
            // database never remain after a switch or after a failed connection.
            ctrTableInit();
            string error = string.Empty;
            IObject obj =
                Helper.Connection((string)ctrDb.SelectedItem, ref error);

            if (obj == null)
            {
                ctrCode.Text = error;
                return;
            }
            var tables = obj.GetTables();

            if (tables != null)
            {
                foreach (var table in tables)
                {
                    ctrTable.Items.Add(table);
                }
            }
        }

        protected void ctrTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            ctrCode.Text = string.Empty;
            // The procedure controls are disabled first and turned back on only after entity code
            // is built, so they are usable only while a real table is loaded.
            btnSearchProcedure.Enabled = false;
            txtProcedureName.Enabled = false;
            ctrReturnType.Enabled = false;

            if (ctrTable.SelectedItem.Equals(TABLE_LIST))
            {
                return;
            }

            string error = string.Empty;
            IObject obj =
                Helper.Connection((string)ctrDb.SelectedItem, ref error);

            if (obj == null)
            {
                ctrCode.Text = error;
                return;
            }

            ctrCode.Text = Helper.BuildEntity(obj, ctrTable.SelectedItem.ToString());
            // If "Method" was selected, this index change fires ctrType_SelectedIndexChanged,
            // which builds the entity again; if "Entity" was already selected, nothing further
            // runs.
            ctrType.SelectedIndex = 0;
            btnSearchProcedure.Enabled = true;
            txtProcedureName.Enabled = true;
            ctrReturnType.Enabled = true;
        }

        private void ctrType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ctrCode.Text = string.Empty;

            if (ctrTable.SelectedItem.Equals(TABLE_LIST))
            {
                return;
            }

            string error = string.Empty;
            IObject obj =
                Helper.Connection((string)ctrDb.SelectedItem, ref error);

            if (obj == null)
            {
                ctrCode.Text = error;
                return;
            }

            // The selected item is matched against the two strings added in FormMain_Load; any
            // other value gets a fixed message.
            switch ((string)ctrType.SelectedItem)
            {
                case "Method":
                    ctrCode.Text = Helper.BuildExecute(obj, ctrTable.SelectedItem.ToString());
                    break;

                case "Entity":
                    ctrCode.Text = Helper.BuildEntity(obj, ctrTable.SelectedItem.ToString());
                    break;

                default:
                    ctrCode.Text = "Not Support Type";
                    break;
            }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            ctrCode.SelectAll();
            ctrCode.Copy();
            MessageBox.Show("COPY SUCCESS");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ctrCode.Text.Trim()))
            {
                MessageBox.Show(this, "Fail ,Is Empty.");
                return;
            }

            var path = new FolderBrowserDialog();
            path.ShowDialog(this);

            // An empty SelectedPath means the dialog gave no folder, so nothing is written.
            if (string.IsNullOrEmpty(path.SelectedPath))
            {
                return;
            }

            // The file name is the selected table name plus ".cs". A file with that name is
            // overwritten, because append is false, and the text is written as UTF-8.
            using (var sw = new StreamWriter(System.IO.Path.Combine(path.SelectedPath, ctrTable.SelectedItem + ".cs"), false, Encoding.UTF8))
            {
                sw.Write(ctrCode.Text);
            }

            MessageBox.Show(this, "SAVE SUCCESS");
        }

        private void btnWebSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            const string url = "http://www.syronor.org/jalnevia/db/";
            // Mono's shell execute no longer opens a URL, so on Unix the desktop's opener gets it.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", url);
            else
                Process.Start(url);
        }

        private void txtProcedureName_Enter(object sender, EventArgs e)
        {
            // The text box starts with a prompt; entering it clears the prompt only when the
            // prompt is still unchanged.
            if (txtProcedureName.Text == "Enter Procedure Name Start Search")
            {
                txtProcedureName.Text = "";
            }
        }

        private void btnSearchProcedure_Click(object sender, EventArgs e)
        {
            var name = txtProcedureName.Text.Trim();
            // Procedure search stops on an empty name or on the untouched prompt text, so the
            // prompt itself is never searched for.
            if (string.IsNullOrEmpty(name) || name == "Enter Procedure Name Start Search")
            {
                ctrCode.Text = string.Empty;
                return;
            }

            if (ctrTable.SelectedItem.Equals(TABLE_LIST))
            {
                ctrCode.Text = string.Empty;
                return;
            }

            string error = string.Empty;
            IObject obj =
                Helper.Connection((string)ctrDb.SelectedItem, ref error);

            if (obj == null)
            {
                ctrCode.Text = error;
                return;
            }

            // This cast works because FormMain_Load filled the list with the enum values
            // themselves, not their names.
            var prt = (ProcedureReturnType)ctrReturnType.SelectedItem;

            ctrCode.Text = Helper.BuildProcedure(obj, name, ctrTable.SelectedItem.ToString(), prt);
        }
    }
}
