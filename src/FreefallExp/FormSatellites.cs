/*
 * Embedded, borderless panel that shows and edits the per-satellite display options Module1 holds
 * for configuration 0. The list view has one checkable row per satellite model that has a record.
 * The satellites array maps each row to its model index. Checking a row sets that model's visible
 * flag, and selecting a row makes that satellite the only selected one. The check boxes, size
 * list, icon menu and colour buttons are read from the selected satellites in UpdateSatPreferences
 * and written back through the ModifySelectedSats calls, each change marking the Freefall document
 * modified and redrawing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace FreefallExp
{
    public partial class FormSatellites : Form
    {
        /// <summary>
        /// Tri-state values shared by the check boxes and the ModifySelectedSatsChar calls; Fuzzy
        /// corresponds to CheckState.Indeterminate and is what a handler writes for an
        /// indeterminate box.
        /// </summary>
        private const sbyte Off = 0;
        private const sbyte On = 1;
        private const sbyte Fuzzy = 2;

        /// <summary>
        /// Option indices passed to ModifySelectedSatsChar/Int. They are not bit flags; the gaps
        /// (3, 5, 7) are the colours, set through ModifySelectedSatsColor.
        /// </summary>
        private const int SATELLITE_VISIBLE = 1;
        /// <summary>
        /// Despite the name, this option holds the icon size 1..8 chosen in puSize.
        /// </summary>
        private const int USE_LARGE_SAT_ICON = 2;
        private const int SATELLITE_COLOR = 3;
        private const int SATELLITE_HIDE_TAIL = 4;
        private const int SATELLITE_TAIL_COLOR = 5;
        private const int SATELLITE_HIDE_FOOTPRINT = 6;
        private const int SATELLITE_FOOTPRINT_COLOR = 7;
        private const int HIDE_LABEL = 8;
        private const int HIDE_SATELLITE_AXIS = 9;
        private const int HIDE_NETWORK = 10;
        private const int SATELLITE_HIDE_GROUND = 11;
        private const int SATELLITE_HIDE_SENSORS = 12;
        /// <summary>
        /// Holds an icon number taken from a menu item Tag: 0 and 1 for the two built-in items, 2
        /// upward for the files in the icons folder.
        /// </summary>
        private const int USE_SAT_ICON = 13;
        private const int SATELLITE_ORIENT_AXES = 14;

        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox sensors;
        private System.Windows.Forms.CheckBox groundlinks;
        private System.Windows.Forms.CheckBox axes;
        private System.Windows.Forms.CheckBox label;
        private System.Windows.Forms.CheckBox network;
        private System.Windows.Forms.CheckBox tail;
        private System.Windows.Forms.CheckBox footprint;
        private System.Windows.Forms.ComboBox puSize;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox show;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Button cwTail;
        private System.Windows.Forms.Button cwFootprint;
        private System.Windows.Forms.Button cwColor;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.CheckBox orient;
        private System.Windows.Forms.ToolStripMenuItem icon;
        private System.Windows.Forms.ToolStripMenuItem oneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem twoToolStripMenuItem;
        private System.Windows.Forms.Label label3;
        private System.ComponentModel.Container components;
        private Freefall freefall;
        /// <summary>
        /// Refreshed by UpdateSatGroupList, which lists groups only while it is non-null.
        /// </summary>
        private unsafe iConfig* config;
        /// <summary>
        /// Native list mapping each listView1 row to its index in the satellite model array. Rows
        /// skip models without records, so the two indices can differ: if only models 0 and 2 have
        /// records, rows 0 and 1 map to 0 and 2. It is created in the constructor and released in
        /// cleanup.
        /// </summary>
        private unsafe AEIntArray* satellites;
        /// <summary>
        /// Non-zero while code fills listView1, so the ItemChecked events raised by setting
        /// item.Checked are not written back to the models or counted as document changes.
        /// </summary>
        private int ignoreChecks;

        public unsafe FormSatellites(Freefall freefall)
        {
            this.freefall = freefall;

            try
            {
                InitializeComponent();

                // Lets the form be hosted inside another control rather than shown as its own
                // window.
                this.TopLevel = false;

                // The row-to-model array must exist before UpdateSatTable or any list handler uses
                // it.
                satellites = Module1.AEIntArrayCreate(256);

                freefall.setFormSats(this);

                // Config changes stay inhibited while the controls are filled and are released
                // before UpdateSatPreferences, which sets up its own inhibit bracket.
                freefall.inhibitConfigChanges(1);

                UpdateSatGroupList();

                config = Module1.GetConfig(0);

                // Item index is size minus one; puSize_SelectedIndexChanged and
                // UpdateSatPreferences both rely on this offset.
                puSize.Items.Add("1");
                puSize.Items.Add("2");
                puSize.Items.Add("3");
                puSize.Items.Add("4");
                puSize.Items.Add("5");
                puSize.Items.Add("6");
                puSize.Items.Add("7");
                puSize.Items.Add("8");

                initIconMenu();              

                freefall.inhibitConfigChanges(0);

                UpdateSatPreferences();

            }
            catch (System.Exception)
            {
                // The form is disposed before the exception propagates, so a half-built form does
                // not stay alive.
                base.Dispose(true);
                throw;
            }
        }

        private unsafe void cleanup()
        {
            // Frees the native array from the constructor; the list handlers dereference it and
            // must not run after this.
            Module1.AEIntArrayRelease(satellites);

            if (components != null)
            {
                components.Dispose();
            }
        }        

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSatellites));
            this.panel2 = new System.Windows.Forms.Panel();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.orient = new System.Windows.Forms.CheckBox();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.cwTail = new System.Windows.Forms.Button();
            this.cwFootprint = new System.Windows.Forms.Button();
            this.cwColor = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.sensors = new System.Windows.Forms.CheckBox();
            this.groundlinks = new System.Windows.Forms.CheckBox();
            this.axes = new System.Windows.Forms.CheckBox();
            this.label = new System.Windows.Forms.CheckBox();
            this.network = new System.Windows.Forms.CheckBox();
            this.tail = new System.Windows.Forms.CheckBox();
            this.footprint = new System.Windows.Forms.CheckBox();
            this.puSize = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.show = new System.Windows.Forms.CheckBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.icon = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.oneToolStripMenuItem = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.twoToolStripMenuItem = ((System.Windows.Forms.ToolStripMenuItem)(new System.Windows.Forms.ToolStripMenuItem()));
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.listView1);
            this.panel2.Controls.Add(this.panel1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView1_ItemChecked);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.orient);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.cwTail);
            this.panel1.Controls.Add(this.cwFootprint);
            this.panel1.Controls.Add(this.cwColor);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.sensors);
            this.panel1.Controls.Add(this.groundlinks);
            this.panel1.Controls.Add(this.axes);
            this.panel1.Controls.Add(this.label);
            this.panel1.Controls.Add(this.network);
            this.panel1.Controls.Add(this.tail);
            this.panel1.Controls.Add(this.footprint);
            this.panel1.Controls.Add(this.puSize);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.show);
            this.panel1.Controls.Add(this.menuStrip1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // orient
            // 
            resources.ApplyResources(this.orient, "orient");
            this.orient.Name = "orient";
            this.orient.UseVisualStyleBackColor = true;
            this.orient.CheckedChanged += new System.EventHandler(this.orient_CheckedChanged);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.comboBox1_KeyPress);
            // 
            // cwTail
            // 
            resources.ApplyResources(this.cwTail, "cwTail");
            this.cwTail.Name = "cwTail";
            this.cwTail.UseVisualStyleBackColor = true;
            this.cwTail.Click += new System.EventHandler(this.cwTail_Click);
            // 
            // cwFootprint
            // 
            resources.ApplyResources(this.cwFootprint, "cwFootprint");
            this.cwFootprint.Name = "cwFootprint";
            this.cwFootprint.UseVisualStyleBackColor = true;
            this.cwFootprint.Click += new System.EventHandler(this.cwFootprint_Click);
            // 
            // cwColor
            // 
            resources.ApplyResources(this.cwColor, "cwColor");
            this.cwColor.Name = "cwColor";
            this.cwColor.UseVisualStyleBackColor = true;
            this.cwColor.Click += new System.EventHandler(this.cwColor_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // sensors
            // 
            resources.ApplyResources(this.sensors, "sensors");
            this.sensors.Name = "sensors";
            this.sensors.UseVisualStyleBackColor = true;
            this.sensors.CheckStateChanged += new System.EventHandler(this.sensors_CheckStateChanged);
            // 
            // groundlinks
            // 
            resources.ApplyResources(this.groundlinks, "groundlinks");
            this.groundlinks.Name = "groundlinks";
            this.groundlinks.UseVisualStyleBackColor = true;
            this.groundlinks.CheckStateChanged += new System.EventHandler(this.groundlinks_CheckStateChanged);
            // 
            // axes
            // 
            resources.ApplyResources(this.axes, "axes");
            this.axes.Name = "axes";
            this.axes.UseVisualStyleBackColor = true;
            this.axes.CheckStateChanged += new System.EventHandler(this.axes_CheckStateChanged);
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            this.label.UseVisualStyleBackColor = true;
            this.label.CheckStateChanged += new System.EventHandler(this.label_CheckStateChanged);
            // 
            // network
            // 
            resources.ApplyResources(this.network, "network");
            this.network.Name = "network";
            this.network.UseVisualStyleBackColor = true;
            this.network.CheckStateChanged += new System.EventHandler(this.network_CheckStateChanged);
            // 
            // tail
            // 
            resources.ApplyResources(this.tail, "tail");
            this.tail.Name = "tail";
            this.tail.UseVisualStyleBackColor = true;
            this.tail.CheckStateChanged += new System.EventHandler(this.tail_CheckStateChanged);
            // 
            // footprint
            // 
            resources.ApplyResources(this.footprint, "footprint");
            this.footprint.Name = "footprint";
            this.footprint.UseVisualStyleBackColor = true;
            this.footprint.CheckStateChanged += new System.EventHandler(this.footprint_CheckStateChanged);
            // 
            // puSize
            // 
            this.puSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.puSize.FormattingEnabled = true;
            resources.ApplyResources(this.puSize, "puSize");
            this.puSize.Name = "puSize";
            this.puSize.SelectedIndexChanged += new System.EventHandler(this.puSize_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // show
            // 
            resources.ApplyResources(this.show, "show");
            this.show.Name = "show";
            this.show.UseVisualStyleBackColor = true;
            this.show.CheckStateChanged += new System.EventHandler(this.show_CheckStateChanged);
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.icon});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // icon
            // 
            this.icon.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.oneToolStripMenuItem,
            this.twoToolStripMenuItem});
            resources.ApplyResources(this.icon, "icon");
            this.icon.Name = "icon";
            this.icon.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.icon_DropDownItemClicked);
            this.icon.Click += new System.EventHandler(this.icon_Click);
            // 
            // oneToolStripMenuItem
            // 
            this.oneToolStripMenuItem.Name = "oneToolStripMenuItem";
            resources.ApplyResources(this.oneToolStripMenuItem, "oneToolStripMenuItem");
            // 
            // twoToolStripMenuItem
            // 
            this.twoToolStripMenuItem.Name = "twoToolStripMenuItem";
            resources.ApplyResources(this.twoToolStripMenuItem, "twoToolStripMenuItem");
            // 
            // FormSatellites
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormSatellites";
            this.panel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        public unsafe void UpdateSatGroupList()
        {
            // Config is fetched again on each call, so a configuration loaded after construction
            // is picked up; with none loaded the combo box stays empty.
            config = Module1.GetConfig(0);
            comboBox1.Items.Clear();

            if (config != null)
            {
                int n_groups = Module1.GetNumSatGroups(0);
                for (int j = 0; j < n_groups; j++)
                {
                    // Each group name is copied into a managed string for the combo box.
                    comboBox1.Items.Add((new string(Module1.GetSatGroupName(0, j))));

                }
            }
        }

        public unsafe void UpdateSatTable()
        {
            int j;
            iSatModel* satModels;

            // The list and the mapping array are cleared together so that row i always corresponds
            // to element i.
            listView1.Items.Clear();
            Module1.AEIntArrayRemoveAllElements(satellites);
            int n = Module1.GetNumSatellites(0);

            // With no model array, both the list and the mapping stay empty.
            satModels = Module1.GetSatModelElements(0);

            if (satModels != null)
            {
                listView1.SuspendLayout();
                ignoreChecks = 1;
                for (j = 0; j < n; j++)
                {
                    iSatModel* m = satModels + j;
                    // Models without a record get neither a row nor a mapping entry.
                    if (m->hasRecord != 0)
                    {
                        ListViewItem item = listView1.Items.Add(new string(m->modelName));
                        if (item != null)
                        {
                            // The mapping entry is added only when the row was created, which
                            // keeps the row count and the mapping count equal.
                            Module1.AEIntArrayAddElement(satellites, j);
                            // Setting Checked raises ItemChecked, which ignoreChecks suppresses
                            // here.
                            item.Checked = (m->visible != 0);
                        }
                    }
                }
                ignoreChecks = 0;
                listView1.ResumeLayout(false);

            }
        }

        public void SetOptionStateMask(CheckBox cb, sbyte s, int m)
        {
            // A zero mask forces the indeterminate state whatever s is; values of s other than
            // Off, On and Fuzzy leave the box as it was.
            if (m == 0) s = Fuzzy;

            switch (s)
            {
                case Off:
                    cb.CheckState = CheckState.Unchecked;
                    break;
                case On:
                    cb.CheckState = CheckState.Checked;
                    break;
                case Fuzzy:
                    cb.CheckState = CheckState.Indeterminate;
                    break;
            }
        }

        public sbyte GetOptionState(CheckBox cb)
        {
            // Inverse of SetOptionStateMask: Unchecked gives Off, Checked gives On, Indeterminate
            // gives Fuzzy.
            sbyte v = Off;

            if (cb.CheckState == CheckState.Checked)
            {
                v = On;
            }
            else if (cb.CheckState == CheckState.Indeterminate)
            {
                v = Fuzzy;
            }
            return v;
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void puIcon_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void show_CheckStateChanged(object sender, EventArgs e)
        {
            // Each option handler follows the same steps: read the box's tri-state value, write it
            // to the selected satellites, mark the document modified and redraw.
            sbyte n = GetOptionState(this.show);

            Module1.ModifySelectedSatsChar(0, SATELLITE_VISIBLE, n);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void footprint_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.footprint);

            // The box state is stored as it is, so for this and the other HIDE options a checked
            // box stores On (1).
            Module1.ModifySelectedSatsChar(0, SATELLITE_HIDE_FOOTPRINT, n);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void tail_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.tail);

            Module1.ModifySelectedSatsChar(0, SATELLITE_HIDE_TAIL, n);

            freefall.setModified();
            freefall.Invalidate();
        }



        private void network_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.network);

            Module1.ModifySelectedSatsChar(0, HIDE_NETWORK, n);

            // The network is rebuilt after the option changes and before the redraw.
            Module1.SetNetwork(0);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void label_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.label);

            Module1.ModifySelectedSatsChar(0, HIDE_LABEL, n);

            // Labels are rendered again so that the new hide state appears at the next redraw.
            freefall.renderLabels();

            freefall.setModified();
            freefall.Invalidate();
        }

        private void axes_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.axes);

            Module1.ModifySelectedSatsChar(0, HIDE_SATELLITE_AXIS, n);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void groundlinks_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.groundlinks);

            Module1.ModifySelectedSatsChar(0, SATELLITE_HIDE_GROUND, n);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void sensors_CheckStateChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.sensors);

            Module1.ModifySelectedSatsChar(0, SATELLITE_HIDE_SENSORS, n);

            freefall.setModified();
            freefall.Invalidate();
        }



        // c holds r, g and b in the range [0-1]
        private unsafe void SetColor(System.Windows.Forms.Button b, float* c)
        {
            int cb;
            // Each channel is scaled to 0..255, truncated and clamped. For example, 0.5 gives 127,
            // 1.2 gives 306 and clamps to 255, and -0.1 gives -25 and clamps to 0.
            int r = (int)(c[0] * 255.0);
            if (r < 0) r = 0;
            else if (r > 255) r = 255;

            int g = (int)(c[1] * 255.0);
            if (g < 0) g = 0;
            else if (g > 255) g = 255;

            cb = (int)(c[2] * 255.0);
            if (cb < 0) cb = 0;
            else if (cb > 255) cb = 255;

            b.BackColor = Color.FromArgb(r, g, cb);
        }

        private unsafe void GetColor(System.Windows.Forms.Button b, float* c)
        {
            Color co = b.BackColor;
            // Inverse of SetColor without rounding back, so a channel of 0.5 shown as 127 reads
            // back as about 0.498.
            c[0] = (float)(co.R / 255.0);
            c[1] = (float)(co.G / 255.0);
            c[2] = (float)(co.B / 255.0);
        }

        private unsafe void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

            // The group name is copied to native ANSI memory that stays valid only until the
            // FreeHGlobal below.
            IntPtr p = Marshal.StringToHGlobalAnsi(comboBox1.Text);
            sbyte* n = (sbyte*)p.ToPointer();

            // The group replaces the previous selection rather than adding to it.
            Module1.ClearSelection(0);
            Module1.SelectSatGroup(0, n);

            Marshal.FreeHGlobal(p);

            // The text is cleared so the box is empty for the next entry.
            comboBox1.Text = "";
            comboBox1.SelectedText = "";

            freefall.Invalidate();

            // The table is rebuilt and the option controls are reread for the new selection.
            UpdateSatTable();
            UpdateSatPreferences();
        }

        private void icon_Click(object sender, EventArgs e)
        {
            
        }

        private void icon_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu header shows the image of the chosen icon.
            this.icon.Image = e.ClickedItem.Image;

            // Tags are the decimal icon numbers set in initIconMenu, so a tag of "3" stores icon
            // 3.
            int v = Convert.ToInt32(((string)(e.ClickedItem.Tag)));

            Module1.ModifySelectedSatsInt(0, USE_SAT_ICON, v);

            freefall.setModified();
            freefall.Invalidate();
        }

        

        private unsafe void comboBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter with non-empty text runs a search by that text; other keys pass through
            // unhandled.
            if (e.KeyChar == '\r' && comboBox1.Text != "")
            {
                IntPtr p = Marshal.StringToHGlobalAnsi(comboBox1.Text);
                sbyte* n = (sbyte*)p.ToPointer();

                listView1.Items.Clear();
                listView1.SuspendLayout();
                Module1.AEIntArrayRemoveAllElements(satellites);
                ignoreChecks = 1;
                iSatModel* satModels = Module1.GetSatModelElements(0);
                // FindSatellite is called again with the same arguments, and each returned model
                // index becomes a row. The loop stops on a negative result or when an index is not
                // above the previous one, so results 3, 7, 3 give rows for models 3 and 7.
                int i = Module1.FindSatellite(0, n, 1, 1);
                if (i > -1)
                {
                    int last_i = -1;
                    ListViewItem item;
                    do
                    {
                        iSatModel* m = satModels + i;

                        item = listView1.Items.Add(new string(m->modelName));
                        if (item != null)
                        {
                            Module1.AEIntArrayAddElement(satellites, i);
                            if (m->visible != 0) item.Checked = true;
                            else item.Checked = false;
                        }

                        last_i = i;
                        i = Module1.FindSatellite(0, n, 1, 1);
                    }
                    while (i > last_i);
                }
                listView1.ResumeLayout(false);
                ignoreChecks = 0;

                // The native copy of the search text is freed only after the last FindSatellite
                // call.
                Marshal.FreeHGlobal(p);

                comboBox1.Text = "";

            }
        }

        private void orient_CheckedChanged(object sender, EventArgs e)
        {
            sbyte n = GetOptionState(this.orient);

            Module1.ModifySelectedSatsChar(0, SATELLITE_ORIENT_AXES, n);

            freefall.setModified();
            freefall.Invalidate();
        }

        private void puSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0..7 becomes size 1..8, so index 2 stores size 3.
            sbyte v = (sbyte)(this.puSize.SelectedIndex + 1);

            Module1.ModifySelectedSatsChar(0, USE_LARGE_SAT_ICON, v);

            freefall.setModified();
            freefall.Invalidate();
        }

        /// <summary>
        /// Each check box shows the value the selected satellites share, indeterminate where they
        /// differ or none is selected. Setting a box raises its handler, which writes the same value
        /// back (Fuzzy leaves the option unchanged).
        /// </summary>
        public unsafe void UpdateSatPreferences()
        {
            sbyte v;

            // Config changes are inhibited from here to the end of the method, while each control
            // is set from the model.
            freefall.inhibitConfigChanges(1);

            ShowOption(this.show, SATELLITE_VISIBLE);
            ShowOption(this.footprint, SATELLITE_HIDE_FOOTPRINT);
            ShowOption(this.tail, SATELLITE_HIDE_TAIL);
            ShowOption(this.network, HIDE_NETWORK);
            ShowOption(this.label, HIDE_LABEL);
            ShowOption(this.axes, HIDE_SATELLITE_AXIS);
            ShowOption(this.groundlinks, SATELLITE_HIDE_GROUND);
            ShowOption(this.sensors, SATELLITE_HIDE_SENSORS);
            ShowOption(this.orient, SATELLITE_ORIENT_AXES);

            // Size 1..8 is index 0..7; no index when the sizes differ. The handler is held off
            // meanwhile, since it would write index -1 back as size 0.
            v = Module1.GetSelectedSatsChar(0, USE_LARGE_SAT_ICON);
            this.puSize.SelectedIndexChanged -= this.puSize_SelectedIndexChanged;
            // For example, a stored size of 4 selects index 3.
            this.puSize.SelectedIndex = (v < 0) ? -1 : v - 1;
            this.puSize.SelectedIndexChanged += this.puSize_SelectedIndexChanged;

            // The colour buttons show the first selected satellite's colours.
            int n = Module1.GetNumSatellites(0);
            iSatModel* satModels = Module1.GetSatModelElements(0);
            // With no selected satellite the colour buttons keep their previous colours.
            for (int j = 0; j < n; j++)
            {
                iSatModel* m = satModels + j;
                if (m->selected != 0)
                {
                    SetColor(this.cwColor, m->color);
                    SetColor(this.cwTail, m->tailColor);
                    SetColor(this.cwFootprint, m->footprintColor);
                    break;
                }
            }

            v = Module1.GetSelectedSatsChar(0, USE_SAT_ICON);
            // The image is cleared first, so an icon number with no matching tag, such as the
            // negative value for a mixed selection, leaves the header blank.
            this.icon.Image = null;
            foreach (ToolStripItem item in this.icon.DropDownItems)
            {
                if ((string)item.Tag == v.ToString()) this.icon.Image = item.Image;
            }

            freefall.inhibitConfigChanges(0);
        }

        /// <summary>
        /// The box shows the value the selected satellites share; a zero mask makes it
        /// indeterminate when they differ or none is selected.
        /// </summary>
        private void ShowOption(CheckBox cb, int option)
        {
            sbyte v = Module1.GetSelectedSatsChar(0, option);
            SetOptionStateMask(cb, v, v < 0 ? 0 : 1);
        }

        /// <summary>
        /// The two built-in icons, then one item per imported image in the icons folder, numbered
        /// from 2 in file name order.
        /// </summary>
        public void initIconMenu()
        {
            // Clearing first lets the method run again without duplicating items; the two designer
            // items are re-added with fixed tags.
            this.icon.DropDownItems.Clear();
            this.oneToolStripMenuItem.Tag = "0";
            this.twoToolStripMenuItem.Tag = "1";
            this.icon.DropDownItems.Add(this.oneToolStripMenuItem);
            this.icon.DropDownItems.Add(this.twoToolStripMenuItem);

            string folder = Module1.IconsFolder;
            // A missing folder leaves only the two built-in icons.
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder);
                // The ordinal sort fixes the numbering, and numbers follow position. If a.png and
                // c.png get 2 and 3, adding b.png moves c.png to 4.
                Array.Sort(files, StringComparer.Ordinal);
                for (int i = 0; i < files.Length; i++)
                {
                    // Every file in the folder is offered, and the item text is its file name
                    // without extension.
                    ToolStripMenuItem item = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(files[i]), IconImport.FromFile2(files[i]));
                    item.Tag = (i + 2).ToString();
                    this.icon.DropDownItems.Add(item);
                }
            }
        }

        private unsafe void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Skipped while code is filling the list.
            if (ignoreChecks == 0)
            {
                // Row index to model index through the satellites array.
                int j = satellites->elements[e.Item.Index];
                (Module1.GetSatModelElements(0) + j)->visible = (sbyte)(e.Item.Checked ? 1 : 0);

                freefall.setModified();
                freefall.Invalidate();
            }
        }

        private unsafe void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a new selection acts; losing the selection leaves the model's selection
            // unchanged.
            if (listView1.SelectedIndices.Count > 0)
            {
                int j = satellites->elements[listView1.SelectedIndices[0]];

                // The clicked satellite becomes the only selected one, so the option controls then
                // show its values alone.
                Module1.ClearSelection(0);
                (Module1.GetSatModelElements(0) + j)->selected = 1;

                UpdateSatPreferences();
                freefall.Invalidate();
            }
        }

        private void cwColor_Click(object sender, EventArgs e)
        {
            ChooseColor(cwColor, SATELLITE_COLOR);
        }

        private void cwTail_Click(object sender, EventArgs e)
        {
            ChooseColor(cwTail, SATELLITE_TAIL_COLOR);
        }

        private void cwFootprint_Click(object sender, EventArgs e)
        {
            ChooseColor(cwFootprint, SATELLITE_FOOTPRINT_COLOR);
        }

        /// <summary>
        /// The colour chosen in the dialog goes to the button and, as the colour option given, to
        /// the selected satellites.
        /// </summary>
        private unsafe void ChooseColor(System.Windows.Forms.Button b, int option)
        {
            // The dialog opens on the button's current colour, and cancelling changes nothing.
            colorDialog1.Color = b.BackColor;
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                // Three floats for r, g and b, freed when the method returns.
                float* c = stackalloc float[3];
                b.BackColor = colorDialog1.Color;
                GetColor(b, c);

                // The colour is read back from the button through GetColor, so the model receives
                // the value the button shows; for example, 255 becomes 1.0.
                Module1.ModifySelectedSatsColor(0, option, c);

                freefall.setModified();
                freefall.Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // cleanup runs inside try so that the base disposal happens even if it throws.
                try { cleanup(); }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                // On this path the native array is not released.
                base.Dispose(disposing);
            }
        }
    }
}
