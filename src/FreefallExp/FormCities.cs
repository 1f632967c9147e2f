/*
 * Reads cities.txt from the program folder into a three-column list that fills a borderless child
 * form. Each valid line becomes one row with its name and its latitude and longitude. Comment
 * lines and short lines are skipped. A malformed number throws, and the constructor frees the form
 * before passing the exception on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace FreefallExp
{
    /// <summary>
    /// Side panel listing the cities shipped in cities.txt beside the program: one city a line,
    /// "latitude longitude name" in degrees (north and east positive); lines starting with # are
    /// comments.
    /// </summary>
    public class FormCities : Form
    {
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private Freefall freefall;

        public FormCities(Freefall freefall)
        {
            this.freefall = freefall;

            try
            {
                InitializeComponent();

                // A form must not be top-level before it can be added as a child control of
                // another form or panel.
                this.TopLevel = false;

                foreach (string line in File.ReadAllLines(Path.Combine(Module1.ProgramFolder, "cities.txt")))
                {
                    // A count of 3 keeps spaces inside the name: "40.71 -74.01 New York" gives
                    // "40.71", "-74.01" and "New York".
                    string[] fields = line.Trim().Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    // Blank lines also land here, since they split into no fields.
                    if (fields.Length < 3 || fields[0].StartsWith("#"))
                    {
                        continue;
                    }
                    // Parsed in the invariant culture so "." is the decimal point in any locale; a
                    // bad number throws FormatException into the catch below.
                    double latitude = double.Parse(fields[0], CultureInfo.InvariantCulture);
                    double longitude = double.Parse(fields[1], CultureInfo.InvariantCulture);
                    // With a split count, the last field can keep leading separators, so it is
                    // trimmed.
                    ListViewItem item = new ListViewItem(fields[2].Trim());
                    // Shown with two decimals in the current culture, so 40.7128 becomes "40.71°".
                    item.SubItems.Add(latitude.ToString("0.00") + "°");
                    item.SubItems.Add(longitude.ToString("0.00") + "°");
                    listView1.Items.Add(item);
                }
            }
            catch (System.Exception)
            {
                // Frees the partly built form before the exception reaches the caller.
                base.Dispose(true);
                throw;
            }
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            this.columnHeader1.Text = "City";
            this.columnHeader1.Width = 96;
            this.columnHeader2.Text = "Latitude";
            this.columnHeader2.Width = 60;
            this.columnHeader3.Text = "Longitude";
            this.columnHeader3.Width = 66;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.ClientSize = new System.Drawing.Size(240, 500);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormCities";
            this.Text = "Cities";
            this.ResumeLayout(false);
        }
    }
}
