/*
 * Shows the simulation clock and, when exactly one satellite is selected, that satellite's name,
 * group, latitude, longitude and altitude. The constructor builds six caption-and-value rows,
 * registers the panel with freefall and fills it once. Each UpdateInfo call reads the engine's
 * shared simulation and satellite state through Module1 pointers, so the text always reflects the
 * latest propagation. The labels must exist before UpdateInfo runs, so InitializeComponent comes
 * first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FreefallExp
{
    /// <summary>
    /// Side panel showing the one selected satellite and the simulation time. The render view
    /// refreshes it while it is showing and exactly one satellite is selected.
    /// </summary>
    public class FormInfo : Form
    {
        private System.Windows.Forms.Label stName;
        private System.Windows.Forms.Label stGroup;
        private System.Windows.Forms.Label stLatitude;
        private System.Windows.Forms.Label stLongitude;
        private System.Windows.Forms.Label stAltitude;
        private System.Windows.Forms.Label stTime;
        private Freefall freefall;

        public FormInfo(Freefall freefall)
        {
            this.freefall = freefall;

            try
            {
                InitializeComponent();

                this.TopLevel = false;

                // Registration happens after the labels exist, so any refresh that reaches this
                // panel finds them.
                freefall.setFormInfo(this);

                // Fills the panel at once, so it shows the time before the first refresh.
                UpdateInfo();
            }
            catch (System.Exception)
            {
                base.Dispose(true);
                throw;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.stName = AddRow("Name:", 0);
            this.stGroup = AddRow("Group:", 1);
            this.stLatitude = AddRow("Latitude:", 2);
            this.stLongitude = AddRow("Longitude:", 3);
            this.stAltitude = AddRow("Altitude:", 4);
            this.stTime = AddRow("Time:", 5);
            this.ClientSize = new System.Drawing.Size(240, 180);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormInfo";
            this.Text = "Info";
            this.ResumeLayout(false);
        }

        // A caption on the left and the label that shows its value on the right, one row each.
        private System.Windows.Forms.Label AddRow(string caption, int row)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Text = caption;
            // Rows are 24 pixels apart from y 12: row 5 sits at 132 and ends at 152, inside the
            // 180-pixel client height.
            label.Location = new System.Drawing.Point(8, 12 + row * 24);
            label.Size = new System.Drawing.Size(70, 20);
            this.Controls.Add(label);

            System.Windows.Forms.Label value = new System.Windows.Forms.Label();
            value.Location = new System.Drawing.Point(80, 12 + row * 24);
            value.Size = new System.Drawing.Size(152, 20);
            // Long values such as satellite names are cut with an ellipsis to fit the 152-pixel
            // width.
            value.AutoEllipsis = true;
            this.Controls.Add(value);
            return value;
        }

        /// <summary>
        /// Unsafe because it reads the engine's structs through raw pointers.
        /// </summary>
        public unsafe void UpdateInfo()
        {
            // The clock counts seconds since 1970; the time shows even when no satellite is
            // selected.
            stTime.Text = Module1.TimeText(Module1.GetSimulation(0)->surrogateClock);

            iSatModel* sat = null;
            // With none or several selected, sat stays null and every satellite field is blanked;
            // with one, the first selected entry found is that one.
            if (Module1.GetNumSelectedSatellites(0) == 1)
            {
                iSatModel* satModels = Module1.GetSatModelElements(0);
                int n = Module1.GetNumSatellites(0);
                for (int j = 0; j < n; j++)
                {
                    if ((satModels + j)->selected != 0)
                    {
                        sat = satModels + j;
                        break;
                    }
                }
            }

            if (sat == null)
            {
                stName.Text = "";
                stGroup.Text = "";
                stLatitude.Text = "";
                stLongitude.Text = "";
                stAltitude.Text = "";
                return;
            }

            // modelName is a zero-ended ANSI buffer, and the string runs up to its first zero
            // byte.
            stName.Text = new string(sat->modelName);
            stGroup.Text = new string(Module1.GetSatGroupName(0, sat->group));
            stLatitude.Text = sat->latitude.ToString("0.00") + "°";
            stLongitude.Text = sat->longitude.ToString("0.00") + "°";
            // Altitude is in kilometres above the Earth's radius, with one decimal, so 408.24
            // becomes "408.2 km".
            stAltitude.Text = sat->altitude.ToString("0.0") + " km";
        }
    }
}
