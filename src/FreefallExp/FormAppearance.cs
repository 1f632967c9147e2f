/*
 * Shows a borderless, non-top-level form whose panel of check boxes, drop-down lists, colour
 * buttons and a shadow slider edits display settings held in a native iConfig structure obtained
 * from Module1.GetConfig(0). UpdateAppearance copies that structure into the controls, bracketed
 * by inhibitConfigChanges calls. Each check box, list, colour button and slider handler writes its
 * value back through the same pointer, calls the Freefall owner (setModified,
 * setReconfigureDisplay or RenderTime as the setting needs) and then Invalidate. Colours travel as
 * three floats per setting, converted to and from 0..255 by SetColor and GetColor. Every handler
 * that touches the structure first checks the pointer for null.
 */
namespace FreefallExp
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public partial class FormAppearance : Form
    {
        private Panel AppearancePanel;
        private CheckBox cbImagery;
        private ComboBox puImagery;
        private CheckBox coastlines;
        private CheckBox boundaries;
        private CheckBox cities;
        private CheckBox night;
        private CheckBox time;
        private CheckBox network;
        private CheckBox grid;
        private Button cwNetwork;
        private Button cwGrid;
        private Button cwCoastlines;
        private Button cwBoundaries;
        private Button cwCities;
        private ColorDialog colorDialog1;
        private TrackBar tbShadow;
        private CheckBox links;
        private Button cwLinks;
        private Timer timer1;
        private ComboBox puGrid;
        private IContainer components;
        /// <summary>
        /// Receives every change notification and repaint request made by the handlers below.
        /// </summary>
        private Freefall freefall;
        /// <summary>
        /// Native settings block from Module1.GetConfig(0). It may be null, in which case the lists
        /// still get their entries but every handler returns without writing. The form never frees
        /// it, because Dispose releases only components.
        /// </summary>
        private unsafe iConfig* config;

        public unsafe FormAppearance(Freefall freefall)
        {
            this.freefall = freefall;
            // Set only after every step succeeds. If InitializeComponent or a list fill throws,
            // the finally block disposes the half-built form before the exception propagates.
            bool constructed = false;
            try
            {
                this.InitializeComponent();
                // A non-top-level form can be placed inside another control's Controls collection
                // instead of opening as its own window.
                base.TopLevel = false;
                this.config = Module1.GetConfig(0);
                // The optional first entry shifts every later index by one. UpdateAppearance and
                // puImagery_SelectedIndexChanged both account for it through dayNightAvailable.
                if ((this.config != null) && (this.config->dayNightAvailable != 0))
                {
                    this.puImagery.Items.Add("Day and night");
                }
                this.puImagery.Items.Add("Night");
                this.puImagery.Items.Add("Topography");
                this.puImagery.Items.Add("Topography 2");
                // These six labels must stay in the same order as gridSpacings, because the
                // selected index is used directly as an index into that array.
                this.puGrid.Items.Add("1°");
                this.puGrid.Items.Add("2°");
                this.puGrid.Items.Add("5°");
                this.puGrid.Items.Add("10°");
                this.puGrid.Items.Add("15°");
                this.puGrid.Items.Add("30°");
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Releases the container that owns timer1, which was created with this.components.
        /// </summary>
        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        /// <summary>
        /// Copies an RGB triple of floats (c[0], c[1], c[2]) into the button's BackColor, clamping
        /// each channel to 0..255. For example 0.5 gives (int)127.5 = 127, 1.2 gives 306 and is
        /// clamped to 255, and -0.1 gives 0.
        /// </summary>
        protected unsafe void SetColor(Button b, float* c)
        {
            int red = (int) (c[0] * 255.0);
            if (red < 0)
            {
                red = 0;
            }
            else if (red > 255)
            {
                red = 255;
            }
            int green = (int) (c[1] * 255.0);
            if (green < 0)
            {
                green = 0;
            }
            else if (green > 255)
            {
                green = 255;
            }
            int blue = (int) (c[2] * 255.0);
            if (blue < 0)
            {
                blue = 0;
            }
            else if (blue > 255)
            {
                blue = 255;
            }
            b.BackColor = Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Inverse of SetColor: reads the button's BackColor back into the float triple at c and
        /// calls setModified. The round trip is not exact: 0.5 becomes 127 and returns as 127/255,
        /// about 0.498.
        /// </summary>
        protected unsafe void GetColor(Button b, float* c)
        {
            Color backColor = b.BackColor;
            c[0] = backColor.R / 255f;
            c[1] = backColor.G / 255f;
            c[2] = backColor.B / 255f;
            this.freefall.setModified();
        }

        /// <summary>
        /// Any nonzero value, including a negative one such as -1, checks the box, and only 0
        /// clears it. Setting Checked raises CheckedChanged only when the state actually changes.
        /// </summary>
        protected void SetChecked(CheckBox cb, sbyte val)
        {
            if (val != 0)
            {
                cb.Checked = true;
            }
            else
            {
                cb.Checked = false;
            }
        }

        /// <summary>
        /// Builds and wires every control. Layout and text come from the form's resources via
        /// ApplyResources, each control gets its change or click handler, and layout stays
        /// suspended until all children are added. timer1 starts here with a 10000 ms interval.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FreefallExp.FormAppearance));
            this.AppearancePanel = new System.Windows.Forms.Panel();
            this.links = new System.Windows.Forms.CheckBox();
            this.cwLinks = new System.Windows.Forms.Button();
            this.tbShadow = new System.Windows.Forms.TrackBar();
            this.cwNetwork = new System.Windows.Forms.Button();
            this.cwGrid = new System.Windows.Forms.Button();
            this.cwCoastlines = new System.Windows.Forms.Button();
            this.cwBoundaries = new System.Windows.Forms.Button();
            this.cwCities = new System.Windows.Forms.Button();
            this.puGrid = new System.Windows.Forms.ComboBox();
            this.time = new System.Windows.Forms.CheckBox();
            this.network = new System.Windows.Forms.CheckBox();
            this.grid = new System.Windows.Forms.CheckBox();
            this.coastlines = new System.Windows.Forms.CheckBox();
            this.boundaries = new System.Windows.Forms.CheckBox();
            this.cities = new System.Windows.Forms.CheckBox();
            this.night = new System.Windows.Forms.CheckBox();
            this.puImagery = new System.Windows.Forms.ComboBox();
            this.cbImagery = new System.Windows.Forms.CheckBox();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.AppearancePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) this.tbShadow).BeginInit();
            base.SuspendLayout();
            this.AppearancePanel.Controls.Add(this.links);
            this.AppearancePanel.Controls.Add(this.cwLinks);
            this.AppearancePanel.Controls.Add(this.tbShadow);
            this.AppearancePanel.Controls.Add(this.cwNetwork);
            this.AppearancePanel.Controls.Add(this.cwGrid);
            this.AppearancePanel.Controls.Add(this.cwCoastlines);
            this.AppearancePanel.Controls.Add(this.cwBoundaries);
            this.AppearancePanel.Controls.Add(this.cwCities);
            this.AppearancePanel.Controls.Add(this.puGrid);
            this.AppearancePanel.Controls.Add(this.time);
            this.AppearancePanel.Controls.Add(this.network);
            this.AppearancePanel.Controls.Add(this.grid);
            this.AppearancePanel.Controls.Add(this.coastlines);
            this.AppearancePanel.Controls.Add(this.boundaries);
            this.AppearancePanel.Controls.Add(this.cities);
            this.AppearancePanel.Controls.Add(this.night);
            this.AppearancePanel.Controls.Add(this.puImagery);
            this.AppearancePanel.Controls.Add(this.cbImagery);
            resources.ApplyResources(this.AppearancePanel, "AppearancePanel");
            this.AppearancePanel.Name = "AppearancePanel";
            this.AppearancePanel.MouseDown += new MouseEventHandler(this.AppearancePanel_MouseDown);
            resources.ApplyResources(this.links, "links");
            this.links.Name = "links";
            this.links.UseVisualStyleBackColor = true;
            this.links.CheckedChanged += new EventHandler(this.links_CheckedChanged);
            resources.ApplyResources(this.cwLinks, "cwLinks");
            this.cwLinks.Name = "cwLinks";
            this.cwLinks.UseVisualStyleBackColor = true;
            this.cwLinks.Click += new EventHandler(this.cwLinks_Click);
            resources.ApplyResources(this.tbShadow, "tbShadow");
            this.tbShadow.Maximum = 100;
            this.tbShadow.Name = "tbShadow";
            this.tbShadow.TickStyle = TickStyle.None;
            this.tbShadow.Scroll += new EventHandler(this.tbShadow_Scroll);
            resources.ApplyResources(this.cwNetwork, "cwNetwork");
            this.cwNetwork.Name = "cwNetwork";
            this.cwNetwork.UseVisualStyleBackColor = true;
            this.cwNetwork.Click += new EventHandler(this.cwNetwork_Click);
            resources.ApplyResources(this.cwGrid, "cwGrid");
            this.cwGrid.Name = "cwGrid";
            this.cwGrid.UseVisualStyleBackColor = true;
            this.cwGrid.Click += new EventHandler(this.cwGrid_Click);
            resources.ApplyResources(this.cwCoastlines, "cwCoastlines");
            this.cwCoastlines.Name = "cwCoastlines";
            this.cwCoastlines.UseVisualStyleBackColor = true;
            this.cwCoastlines.Click += new EventHandler(this.cwCoastlines_Click);
            resources.ApplyResources(this.cwBoundaries, "cwBoundaries");
            this.cwBoundaries.Name = "cwBoundaries";
            this.cwBoundaries.UseVisualStyleBackColor = true;
            this.cwBoundaries.Click += new EventHandler(this.cwBoundaries_Click);
            resources.ApplyResources(this.cwCities, "cwCities");
            this.cwCities.Name = "cwCities";
            this.cwCities.UseVisualStyleBackColor = true;
            this.cwCities.Click += new EventHandler(this.cwCities_Click);
            this.puGrid.DropDownStyle = ComboBoxStyle.DropDownList;
            this.puGrid.FormattingEnabled = true;
            resources.ApplyResources(this.puGrid, "puGrid");
            this.puGrid.Name = "puGrid";
            this.puGrid.SelectedIndexChanged += new EventHandler(this.puGrid_SelectedIndexChanged);
            resources.ApplyResources(this.time, "time");
            this.time.Name = "time";
            this.time.UseVisualStyleBackColor = true;
            this.time.CheckedChanged += new EventHandler(this.time_CheckedChanged);
            resources.ApplyResources(this.network, "network");
            this.network.Name = "network";
            this.network.UseVisualStyleBackColor = true;
            this.network.CheckedChanged += new EventHandler(this.network_CheckedChanged);
            resources.ApplyResources(this.grid, "grid");
            this.grid.Name = "grid";
            this.grid.UseVisualStyleBackColor = true;
            this.grid.CheckedChanged += new EventHandler(this.grid_CheckedChanged);
            resources.ApplyResources(this.coastlines, "coastlines");
            this.coastlines.Name = "coastlines";
            this.coastlines.UseVisualStyleBackColor = true;
            this.coastlines.CheckedChanged += new EventHandler(this.coastlines_CheckedChanged);
            resources.ApplyResources(this.boundaries, "boundaries");
            this.boundaries.Name = "boundaries";
            this.boundaries.UseVisualStyleBackColor = true;
            this.boundaries.CheckedChanged += new EventHandler(this.boundaries_CheckedChanged);
            resources.ApplyResources(this.cities, "cities");
            this.cities.Name = "cities";
            this.cities.UseVisualStyleBackColor = true;
            this.cities.CheckedChanged += new EventHandler(this.cities_CheckedChanged);
            resources.ApplyResources(this.night, "night");
            this.night.Name = "night";
            this.night.UseVisualStyleBackColor = true;
            this.night.CheckedChanged += new EventHandler(this.night_CheckedChanged);
            this.puImagery.DropDownStyle = ComboBoxStyle.DropDownList;
            this.puImagery.FormattingEnabled = true;
            resources.ApplyResources(this.puImagery, "puImagery");
            this.puImagery.Name = "puImagery";
            this.puImagery.SelectedIndexChanged += new EventHandler(this.puImagery_SelectedIndexChanged);
            resources.ApplyResources(this.cbImagery, "cbImagery");
            this.cbImagery.Name = "cbImagery";
            this.cbImagery.UseVisualStyleBackColor = true;
            this.cbImagery.CheckedChanged += new EventHandler(this.cbImagery_CheckedChanged);
            this.timer1.Enabled = true;
            this.timer1.Interval = 10000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ControlBox = false;
            base.Controls.Add(this.AppearancePanel);
            base.FormBorderStyle = FormBorderStyle.None;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormAppearance";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            this.AppearancePanel.ResumeLayout(false);
            this.AppearancePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) this.tbShadow).EndInit();
            base.ResumeLayout(false);
        }

        private void AppearancePanel_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private unsafe void cwCities_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                // Cancelling the dialog leaves both the button and the stored colour unchanged.
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    // BackColor is set first because GetColor reads the colour from the button,
                    // not from the dialog. That value then goes into config->citiesColor before
                    // the repaint.
                    this.cwCities.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwCities, this.config->citiesColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void cwBoundaries_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    // Same order as in cwCities_Click: button first, then GetColor copies it into
                    // boundariesColor.
                    this.cwBoundaries.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwBoundaries, this.config->boundariesColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void cwCoastlines_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.cwCoastlines.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwCoastlines, this.config->coastlinesColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void cwGrid_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.cwGrid.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwGrid, this.config->gridColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void cwLinks_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.cwLinks.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwLinks, this.config->linksColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void cwNetwork_Click(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                if (this.colorDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.cwNetwork.BackColor = this.colorDialog1.Color;
                    this.GetColor(this.cwNetwork, this.config->networkColor);
                    this.freefall.Invalidate();
                }
            }
        }

        private unsafe void tbShadow_Scroll(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                // The slider's 0..100 range maps to 0.0..1.0, so position 35 stores 0.35. Scroll
                // fires only on user movement, not when UpdateAppearance sets Value.
                this.config->shadow = this.tbShadow.Value / 100f;
                this.freefall.setReconfigureDisplay(1);
                this.freefall.Invalidate();
            }
        }

        /// <summary>
        /// Pushes the current contents of *config into every control. With a null config the
        /// controls keep whatever state they had.
        /// </summary>
        public unsafe void UpdateAppearance()
        {
            if (this.config != null)
            {
                // Filling the controls fires their change handlers; the inhibit keeps them from
                // marking the simulation modified.
                this.freefall.inhibitConfigChanges(1);
                this.SetChecked(this.cbImagery, this.config->showImagery);
                // Without the "Day and night" entry the list starts at kind 1.
                if (this.config->dayNightAvailable != 0)
                {
                    this.puImagery.SelectedIndex = this.config->imagery;
                }
                else
                {
                    // Worked example: imagery 2 selects index 1 here, which is "Topography" in the
                    // three-entry list. With the day-night entry present, index 2 is "Topography"
                    // as well.
                    this.puImagery.SelectedIndex = this.config->imagery - 1;
                }
                this.SetChecked(this.night, this.config->showNight);
                this.SetChecked(this.coastlines, this.config->showCoastlines);
                this.SetChecked(this.boundaries, this.config->showBoundaries);
                this.SetChecked(this.cities, this.config->showCities);
                this.SetChecked(this.time, this.config->showTime);
                this.SetChecked(this.network, this.config->showNetwork);
                this.SetChecked(this.grid, this.config->showGrid);
                // Array.IndexOf returns -1 for a spacing not in the table, such as 3.
                // SelectedIndex -1 clears the selection, and puGrid_SelectedIndexChanged ignores
                // that through its >= 0 check.
                this.puGrid.SelectedIndex = Array.IndexOf(gridSpacings, this.config->gridSpacing);
                this.SetChecked(this.links, this.config->showLinks);
                // Value accepts only 0..100 here (Maximum 100, default Minimum 0), so shadow must
                // lie in 0.0..1.0. For example, 0.347 gives 34.7, which rounds to 35.
                this.tbShadow.Value = (int) Math.Round(this.config->shadow * 100.0);
                // Colours come last, after all check boxes and lists, and before the inhibit is
                // lifted.
                this.SetColor(this.cwGrid, this.config->gridColor);
                this.SetColor(this.cwCoastlines, this.config->coastlinesColor);
                this.SetColor(this.cwBoundaries, this.config->boundariesColor);
                this.SetColor(this.cwLinks, this.config->linksColor);
                this.SetColor(this.cwNetwork, this.config->networkColor);
                this.SetColor(this.cwCities, this.config->citiesColor);
                this.freefall.inhibitConfigChanges(0);
            }
        }

        // Grid spacing in degrees for each entry of puGrid.
        private static readonly int[] gridSpacings = new int[] { 1, 2, 5, 10, 15, 30 };

        private unsafe void cbImagery_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showImagery = (sbyte) (this.cbImagery.Checked ? 1 : 0);
                this.freefall.setReconfigureDisplay(1);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void puImagery_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                int imagery = this.puImagery.SelectedIndex;
                if (this.config->dayNightAvailable == 0)
                {
                    // Without the day-night entry, index 0 ("Night") stores imagery 1, mirroring
                    // the minus one in UpdateAppearance.
                    imagery++;
                }
                this.config->imagery = imagery;
                // 2 also reloads the cloud texture for the new imagery.
                this.freefall.setReconfigureDisplay(2);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void night_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showNight = (sbyte) (this.night.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void coastlines_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showCoastlines = (sbyte) (this.coastlines.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void boundaries_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showBoundaries = (sbyte) (this.boundaries.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void cities_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showCities = (sbyte) (this.cities.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void time_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showTime = (sbyte) (this.time.Checked ? 1 : 0);
                // RenderTime is called before setModified and the repaint, so the repaint sees the
                // refreshed time rendering.
                this.freefall.RenderTime();
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void network_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showNetwork = (sbyte) (this.network.Checked ? 1 : 0);
                // The network setting is also passed on through Module1.SetNetwork(0) right after
                // the flag is stored.
                Module1.SetNetwork(0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void grid_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showGrid = (sbyte) (this.grid.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void puGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when UpdateAppearance found no matching spacing. Indexing
            // gridSpacings with -1 would throw, so that case is skipped.
            if ((this.config != null) && (this.puGrid.SelectedIndex >= 0))
            {
                // Maps the list position to degrees, so index 3 stores 10.
                this.config->gridSpacing = gridSpacings[this.puGrid.SelectedIndex];
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private unsafe void links_CheckedChanged(object sender, EventArgs e)
        {
            if (this.config != null)
            {
                this.config->showLinks = (sbyte) (this.links.Checked ? 1 : 0);
                this.freefall.setModified();
                this.freefall.Invalidate();
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer fires once after 10000 ms and then turns itself off.
            this.timer1.Enabled = false;
        }

        /// <summary>
        /// Disposing components inside try, with base.Dispose(true) in finally, releases the base
        /// form even if a component's Dispose throws. On the finalizer path (disposing false),
        /// managed components are left alone.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
