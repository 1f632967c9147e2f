/*
 * Embedded, borderless panel listing the scenes (observations) that Module1 holds for
 * configuration 0, with buttons to insert, remove and apply scenes and two track bars for the
 * transition timing. UpdateScenes rebuilds the list from Module1 and copies the delay and duration
 * from the shared config, and the track bars write straight back into that config. Selecting a row
 * shows that scene through setDisplay and enables remove and apply, and renaming a row passes the
 * new name to Module1. Each edit marks the Freefall document modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace FreefallExp
{
    public partial class FormScenes : Form
    {
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TrackBar delay;
        private System.Windows.Forms.Label stDelay;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TrackBar duration;
        private System.Windows.Forms.Label stDuration;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Button insert;
        private System.Windows.Forms.Button remove;
        private System.Windows.Forms.Button apply;
        private System.ComponentModel.Container components;
        private Freefall freefall;
        /// <summary>
        /// Shared configuration whose delay and duration fields the track bars read and write.
        /// </summary>
        private unsafe iConfig* config;
        /// <summary>
        /// Delays disabling the buttons after the selection empties. ListView raises a
        /// zero-selection change between deselecting one row and selecting another, and a new
        /// selection stops the timer before it fires.
        /// </summary>
        private System.Windows.Forms.Timer tmr;

        public unsafe FormScenes(Freefall freefall)
        {
            this.freefall = freefall;

            try
            {
                InitializeComponent();

                config = Module1.GetConfig(0);
                // Hosts the form inside another control rather than as its own window.
                this.TopLevel = false;

                // UpdateScenes dereferences config, so it must run after config is set.
                UpdateScenes();

                // The timer is owned by components, which cleanup disposes.
                components = new System.ComponentModel.Container();
                tmr = new Timer(components);
                tmr.Tick += new EventHandler(DisableButtons);
                tmr.Interval = 25; // msec
            }
            catch (System.Exception)
            {
                base.Dispose(true);
                throw;
            }
        }

        private void cleanup()
        {           
            if (components != null)
            {
                components.Dispose();
            }
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormScenes));
            this.panel2 = new System.Windows.Forms.Panel();
            this.apply = new System.Windows.Forms.Button();
            this.insert = new System.Windows.Forms.Button();
            this.remove = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.stDuration = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.delay = new System.Windows.Forms.TrackBar();
            this.stDelay = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.duration = new System.Windows.Forms.TrackBar();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.delay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.duration)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.apply);
            this.panel2.Controls.Add(this.insert);
            this.panel2.Controls.Add(this.remove);
            this.panel2.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // apply
            // 
            resources.ApplyResources(this.apply, "apply");
            this.apply.Name = "apply";
            this.apply.UseVisualStyleBackColor = true;
            this.apply.Click += new System.EventHandler(this.apply_Click);
            // 
            // insert
            // 
            resources.ApplyResources(this.insert, "insert");
            this.insert.Name = "insert";
            this.insert.UseVisualStyleBackColor = true;
            this.insert.Click += new System.EventHandler(this.btinsert_Click);
            // 
            // remove
            // 
            resources.ApplyResources(this.remove, "remove");
            this.remove.Name = "remove";
            this.remove.UseVisualStyleBackColor = true;
            this.remove.Click += new System.EventHandler(this.btremove_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.stDuration);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.delay);
            this.groupBox1.Controls.Add(this.stDelay);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.duration);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // stDuration
            // 
            resources.ApplyResources(this.stDuration, "stDuration");
            this.stDuration.Name = "stDuration";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // delay
            // 
            resources.ApplyResources(this.delay, "delay");
            this.delay.Maximum = 120;
            this.delay.Minimum = 2;
            this.delay.Name = "delay";
            this.delay.TickStyle = System.Windows.Forms.TickStyle.None;
            this.delay.Value = 2;
            this.delay.Scroll += new System.EventHandler(this.delay_Scroll);
            // 
            // stDelay
            // 
            resources.ApplyResources(this.stDelay, "stDelay");
            this.stDelay.Name = "stDelay";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // duration
            // 
            resources.ApplyResources(this.duration, "duration");
            this.duration.Maximum = 200;
            this.duration.Minimum = 1;
            this.duration.Name = "duration";
            this.duration.TickStyle = System.Windows.Forms.TickStyle.None;
            this.duration.Value = 1;
            this.duration.Scroll += new System.EventHandler(this.duration_Scroll);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.LabelEdit = true;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // FormScenes
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormScenes";
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.delay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.duration)).EndInit();
            this.ResumeLayout(false);

        }


        public unsafe void UpdateScenes()
        {
            // The button state follows the selection as it stands before the list is rebuilt.
            if (listView1.SelectedIndices.Count < 1)
            {
                remove.Enabled = false;
                apply.Enabled = false;
            }
            else
            {
                remove.Enabled = true;
                apply.Enabled = true;
            }

            int n_obs = Module1.GetNumObservations(0);

            listView1.Items.Clear();

            for (int i = 0; i < n_obs; i++)
            {
                listView1.Items.Add(new string(Module1.GetObservationName(0, i)));
            }

            // TrackBar throws if a value lies outside its range (2..120 for delay, 1..200 for
            // duration). Setting Value from code raises no Scroll, so nothing is written back.
            delay.Value = (int)(config->delayBetweenObservations);
            duration.Value = config->durationBetweenObservations;

            updateTransitionText();
        }



        private void btinsert_Click(object sender, EventArgs e)
        {
            // The current view becomes a new scene after the selected one, or at the end.
            ListView.SelectedIndexCollection v = listView1.SelectedIndices;
            int i = -1;
            if (v.Count >= 1)
            {
                // A selected row 2 inserts at 3; -1 is passed when nothing is selected.
                i = v[0] + 1;
            }

            Module1.InsertObservation(0, i);

            freefall.setModified();

            UpdateScenes();
        }

        private unsafe void updateTransitionText()
        {
            // The delay is in seconds, the duration in tenths of a second.
            stDelay.Text = config->delayBetweenObservations.ToString() + " sec";
            // For example, a duration of 15 shows as 1.5 sec, formatted in the current culture.
            stDuration.Text = (config->durationBetweenObservations / 10.0).ToString() + " sec";
        }

        private unsafe void btremove_Click(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection v = listView1.SelectedIndices;

            if (v.Count >= 1)
            {
                int i = v[0];

                // The list is rebuilt afterwards so that rows keep matching observation indices.
                Module1.RemoveObservation(0, i);

                freefall.setModified();

                UpdateScenes();
            }
        }

        private void apply_Click(object sender, EventArgs e)
        {
            // Acts only while a scene is selected, though the selected index itself is not passed.
            if (listView1.SelectedIndices.Count >= 1)
            {
                freefall.setModified();
                Module1.SaveCurrentObservation(0);
            }
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection v = listView1.SelectedIndices;

            if (v.Count < 1)
            {
                tmr.Start();
            }
            else
            {
                tmr.Stop();
                remove.Enabled = true;
                apply.Enabled = true;
                // The row index serves as the observation index, which holds because UpdateScenes
                // lists observations in index order.
                freefall.setDisplay(v[0]);
            }
        }

        

        private unsafe void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // A cancelled edit gives a null label, which StringToHGlobalAnsi turns into a zero
            // pointer, so no rename is made and nothing needs freeing.
            IntPtr p = Marshal.StringToHGlobalAnsi(e.Label);
            sbyte* n = (sbyte*)p.ToPointer();
            if (n != null)
            {
                Module1.SetObservationName(0, e.Item, n);

                Marshal.FreeHGlobal(p);
            }

            // The document is marked modified even when the edit was cancelled.
            freefall.setModified();
            
        }

        

        private unsafe void duration_Scroll(object sender, EventArgs e)
        {
            // Stored in tenths of a second, so the track bar's 1..200 covers 0.1 to 20 sec.
            config->durationBetweenObservations = duration.Value;
            freefall.setModified();

            updateTransitionText();
            
        }

        private unsafe void delay_Scroll(object sender, EventArgs e)
        {
            // Stored in whole seconds, from 2 to 120.
            config->delayBetweenObservations = delay.Value;
            freefall.setModified();

            updateTransitionText();
        }


        private void DisableButtons(Object obj, EventArgs args)
        {
            // The timer is not stopped here, so it keeps ticking until the next selection stops
            // it; each tick only disables the two buttons again.
            remove.Enabled = false;
            apply.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // cleanup runs inside try so that base disposal still happens if it throws.
                try { cleanup(); }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }     
    }
}
