/*
 * A Windows Forms dialog edits an AttributePickList in one of two modes: a fixed list of text
 * values, or a query run against a named connection. The caller assigns PickList, and when the
 * form is shown it copies the list's name, the active map's connection names, and either the query
 * or the items into the controls. The type combo box switches which controls are enabled. Save
 * writes the controls back into the same pickList object, while Cancel closes without writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
#pragma warning disable 1591

namespace FDOAddIn.Common
{
    public class FrmEditPickList : System.Windows.Forms.Form
    {
        /// <summary>
        /// Save writes into this without a null check, so it has to be assigned before the user can
        /// press Save.
        /// </summary>
        private AttributePickList pickList;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBox_Query;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_TestQuery;
        private System.Windows.Forms.ComboBox comboBox_Connection;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox comboBox_PickListType;
        private System.Windows.Forms.Button button_AddItem;
        private System.Windows.Forms.Button button_RemoveItem;
        private System.Windows.Forms.Button button_Save;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.TextBox textBox_PickListName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListView listView_PickList;
        private System.Windows.Forms.ColumnHeader columnValue;

        public AttributePickList PickList
        {
            get { return pickList; }
            set { pickList = value; }
        }



        public FrmEditPickList()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Loads the controls once the form appears, so PickList can be set after construction but
        /// before showing.
        /// </summary>
        private void FrmEditPickList_Shown(object sender, EventArgs e)
        {

            if (pickList == null) return;

            this.textBox_PickListName.Text = pickList.Name;

            for (int i = 0; i < Globals.ActiveMap.Connections.Count; i++){
                ConnectionInfo conn = Globals.ActiveMap.Connections.ElementAt(i).Value;
                this.comboBox_Connection.Items.Add(conn.Name);
            }

            // A null or empty Query selects Text (0), otherwise Query (1). Setting this fires
            // SelectedIndexChanged, which in Query mode selects the first connection. That is why
            // the connections are added first and the stored connection name is applied after this
            // line.
            this.comboBox_PickListType.SelectedIndex = 
                (pickList.Query == null || pickList.Query.Length == 0) ? 0 : 1;

            this.listView_PickList.Items.Clear();


            if (pickList.Query != null && pickList.Query.Length > 0)
            {
               this.textBox_Query.Text = pickList.Query;
               this.comboBox_Connection.Text = pickList.ConnectionName;
            }
            else
            {
                // Only each item's Value becomes a row; the numeric values are not shown and are
                // renumbered on Save.
                foreach (AttributePickListItem item in pickList)
                {
                    ListViewItem lvItem = new ListViewItem(item.Value);
                    this.listView_PickList.Items.Add(lvItem);
                }
            }
        }

        private void button_AddItem_Click(object sender, EventArgs e)
        {
            ListViewItem lvItem = new ListViewItem("New Item");
            this.listView_PickList.Items.Add(lvItem);
        }

        private void button_RemoveItem_Click(object sender, EventArgs e)
        {
            // Only the first selected row is removed, even when several are selected.
            if (this.listView_PickList.SelectedItems.Count == 0) return;

            int nIndex = this.listView_PickList.SelectedItems[0].Index;

            if (this.listView_PickList.Items.Count > 0 && nIndex >= 0)
                this.listView_PickList.Items.RemoveAt(nIndex);
        }

        /// <summary>
        /// Index 0 (Text) enables manual add/remove and disables the query controls. Index 1
        /// (Query) does the reverse and preselects the first connection when any exist.
        /// </summary>
        private void comboBox_PickListType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comboBox_PickListType.SelectedIndex==0){
                this.comboBox_Connection.Enabled = false;
                this.textBox_Query.Enabled = false;
                this.button_TestQuery.Enabled = false;

                this.button_AddItem.Enabled = true;
                this.button_RemoveItem.Enabled = true;
            } else {
                this.comboBox_Connection.Enabled = true;
                if (this.comboBox_Connection.Items.Count > 0)
                    this.comboBox_Connection.SelectedIndex = 0;
                this.button_TestQuery.Enabled = true;
                this.textBox_Query.Enabled = true;

                this.button_AddItem.Enabled = false;
                this.button_RemoveItem.Enabled = false;
            }
        }

        /// <summary>
        /// The query runs only when a connection name is present. Its result rows replace the list
        /// view contents, a null result is reported as a failure, and any exception's message is
        /// shown.
        /// </summary>
        private void button_TestQuery_Click(object sender, EventArgs e)
        {
            if (this.comboBox_Connection.Text == null || this.comboBox_Connection.Text.Length < 1){
                MS32.DgnHelper.ShowMessage(MessagePriority.Error, "No Connection selected",
                        string.Empty, MessageAlert.Dialog);
                return;
            }


            try
            {
                List<string> list = Reader.SQLQuery(this.comboBox_Connection.Text,
                    this.textBox_Query.Text);

                if (list != null)
                {

                    this.listView_PickList.Items.Clear();

                    for (int i = 0; i < list.Count; i++){

                        string item = list[i];

                        // Empty results are skipped. Trim removes every leading and trailing
                        // single quote, so "'Oak'" shows as Oak.
                        if (item.Length > 0){
                            this.listView_PickList.Items.Add(item.Trim('\''));
                        }
                    }
                }
                else
                {
                    MS32.DgnHelper.ShowMessage(MessagePriority.Error, "TestQuery: Could not run query", "",
                        MessageAlert.None);
                }
            }
            catch (Exception ex)
            {
                MS32.DgnHelper.ShowMessage(MessagePriority.Error, "TestQuery: ", ex.Message, 
                    MessageAlert.None);
            }

        }

        /// <summary>
        /// In Text mode, the query and connection are cleared and the items are rebuilt from the
        /// rows in display order, numbered from 0. For example, three rows get values 0, 1, 2. In
        /// Query mode, only the query text and connection are stored, and the existing items and
        /// the previewed rows are left as they are.
        /// </summary>
        private void button_Save_Click(object sender, EventArgs e)
        {
            pickList.Name = this.textBox_PickListName.Text;

            if (this.comboBox_PickListType.SelectedIndex == 0)
            {
                pickList.Query = null;
                pickList.ConnectionName = null;

                pickList.Clear();

                uint value = 0;

                foreach (ListViewItem lvItem in this.listView_PickList.Items)
                    pickList.Add(new AttributePickListItem(lvItem.Text, value++));
            }
            else
            {
                pickList.Query = this.textBox_Query.Text;
                pickList.ConnectionName = this.comboBox_Connection.Text;
            }

            this.Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The type combo lists "Text" then "Query", matching the indices 0 and 1 tested elsewhere.
        /// LabelEdit on the list view is how users rename rows such as "New Item" in place.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmEditPickList));
            this.textBox_Query = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_TestQuery = new System.Windows.Forms.Button();
            this.comboBox_Connection = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox_PickListType = new System.Windows.Forms.ComboBox();
            this.button_AddItem = new System.Windows.Forms.Button();
            this.button_RemoveItem = new System.Windows.Forms.Button();
            this.button_Save = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.textBox_PickListName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.listView_PickList = new System.Windows.Forms.ListView();
            this.columnValue = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // textBox_Query
            // 
            this.textBox_Query.Location = new System.Drawing.Point(15, 160);
            this.textBox_Query.Name = "textBox_Query";
            this.textBox_Query.Size = new System.Drawing.Size(420, 22);
            this.textBox_Query.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 140);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "Query:";
            // 
            // button_TestQuery
            // 
            this.button_TestQuery.Location = new System.Drawing.Point(341, 188);
            this.button_TestQuery.Name = "button_TestQuery";
            this.button_TestQuery.Size = new System.Drawing.Size(94, 37);
            this.button_TestQuery.TabIndex = 5;
            this.button_TestQuery.Text = "Test Query";
            this.button_TestQuery.UseVisualStyleBackColor = true;
            this.button_TestQuery.Click += new System.EventHandler(this.button_TestQuery_Click);
            // 
            // comboBox_Connection
            // 
            this.comboBox_Connection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Connection.FormattingEnabled = true;
            this.comboBox_Connection.Location = new System.Drawing.Point(12, 113);
            this.comboBox_Connection.Name = "comboBox_Connection";
            this.comboBox_Connection.Size = new System.Drawing.Size(266, 24);
            this.comboBox_Connection.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 93);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 17);
            this.label2.TabIndex = 7;
            this.label2.Text = "Connection:";
            // 
            // comboBox_PickListType
            // 
            this.comboBox_PickListType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_PickListType.FormattingEnabled = true;
            this.comboBox_PickListType.Items.AddRange(new object[] {
            "Text",
            "Query"});
            this.comboBox_PickListType.Location = new System.Drawing.Point(12, 66);
            this.comboBox_PickListType.Name = "comboBox_PickListType";
            this.comboBox_PickListType.Size = new System.Drawing.Size(131, 24);
            this.comboBox_PickListType.TabIndex = 9;
            this.comboBox_PickListType.SelectedIndexChanged += new System.EventHandler(this.comboBox_PickListType_SelectedIndexChanged);
            // 
            // button_AddItem
            // 
            this.button_AddItem.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_AddItem.BackgroundImage")));
            this.button_AddItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.button_AddItem.Location = new System.Drawing.Point(217, 188);
            this.button_AddItem.Name = "button_AddItem";
            this.button_AddItem.Size = new System.Drawing.Size(33, 31);
            this.button_AddItem.TabIndex = 10;
            this.button_AddItem.UseVisualStyleBackColor = true;
            this.button_AddItem.Click += new System.EventHandler(this.button_AddItem_Click);
            // 
            // button_RemoveItem
            // 
            this.button_RemoveItem.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button_RemoveItem.BackgroundImage")));
            this.button_RemoveItem.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.button_RemoveItem.Location = new System.Drawing.Point(217, 225);
            this.button_RemoveItem.Name = "button_RemoveItem";
            this.button_RemoveItem.Size = new System.Drawing.Size(33, 31);
            this.button_RemoveItem.TabIndex = 11;
            this.button_RemoveItem.UseVisualStyleBackColor = true;
            this.button_RemoveItem.Click += new System.EventHandler(this.button_RemoveItem_Click);
            // 
            // button_Save
            // 
            this.button_Save.Location = new System.Drawing.Point(341, 393);
            this.button_Save.Name = "button_Save";
            this.button_Save.Size = new System.Drawing.Size(94, 39);
            this.button_Save.TabIndex = 12;
            this.button_Save.Text = "Save";
            this.button_Save.UseVisualStyleBackColor = true;
            this.button_Save.Click += new System.EventHandler(this.button_Save_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(241, 393);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(94, 39);
            this.button_Cancel.TabIndex = 13;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // textBox_PickListName
            // 
            this.textBox_PickListName.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_PickListName.Location = new System.Drawing.Point(12, 13);
            this.textBox_PickListName.Name = "textBox_PickListName";
            this.textBox_PickListName.Size = new System.Drawing.Size(423, 27);
            this.textBox_PickListName.TabIndex = 14;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 43);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 17);
            this.label3.TabIndex = 15;
            this.label3.Text = "List Type:";
            // 
            // listView_PickList
            // 
            this.listView_PickList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnValue});
            this.listView_PickList.FullRowSelect = true;
            this.listView_PickList.GridLines = true;
            this.listView_PickList.LabelEdit = true;
            this.listView_PickList.Location = new System.Drawing.Point(15, 188);
            this.listView_PickList.Name = "listView_PickList";
            this.listView_PickList.Size = new System.Drawing.Size(196, 244);
            this.listView_PickList.TabIndex = 16;
            this.listView_PickList.UseCompatibleStateImageBehavior = false;
            this.listView_PickList.View = System.Windows.Forms.View.Details;
            // 
            // columnValue
            // 
            this.columnValue.Text = "Value";
            this.columnValue.Width = 200;
            // 
            // FrmEditPickList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 444);
            this.Controls.Add(this.listView_PickList);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox_PickListName);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Save);
            this.Controls.Add(this.button_RemoveItem);
            this.Controls.Add(this.button_AddItem);
            this.Controls.Add(this.comboBox_PickListType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox_Connection);
            this.Controls.Add(this.button_TestQuery);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox_Query);
            this.Name = "FrmEditPickList";
            this.Text = "FrmEditPickList";
            this.Shown += new System.EventHandler(this.FrmEditPickList_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
