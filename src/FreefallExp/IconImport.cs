/*
 * A dialog that manages the image files in Module1.IconsFolder. It lists them as 48×48 large
 * icons, imports new images from the Add button or by drag and drop, and deletes the selected one
 * from disk and from the list. Each item's Name holds its file path and its image index points
 * into one shared ImageList. Every import goes through addImage, which copies the file into the
 * folder and returns -1 for unreadable images; callers collect these failures and show a single
 * message per batch. Images are loaded through FromFile2, so no listed file is held open by its
 * bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace FreefallExp
{    
    public partial class IconImport : Form
    {
        private ListView listView1;
        private Panel panel1;
        private ComboBox comboBox1;
        private Button btAdd;
        private Button btRemove;
        private Button button1;
        private OpenFileDialog openFileDialog1;
        private IContainer components;        

        public IconImport()
        {
            bool constructed = false;
            try {
                InitializeComponent();
                // The first of comboBox1's five resource entries is preselected.
                comboBox1.SelectedIndex = 0;
                // Stays off until listView1_SelectedIndexChanged sees a selection.
                btRemove.Enabled = false;
                InitIcons();
                openFileDialog1.Filter = "Image files(*.bmp;*.jpg;*.png;*.tif;*.gif)|*.bmp;*.jpg;*.png;*.tif;*.gif|All files (*.*)|*.*";
                openFileDialog1.FilterIndex = 0;
                openFileDialog1.Multiselect = true;
                constructed = true;
            } finally {
                // Any failure, including an unreadable image met by InitIcons, disposes the
                // half-built form before the exception propagates.
                if (!constructed) {
                    base.Dispose(true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                try {
                    DisposeComponents();
                } finally {
                    // Base disposal runs even if disposing the components throws.
                    base.Dispose(true);
                }
            } else {
                base.Dispose(false);
            }
        }

        private void DisposeComponents()
        {
            // InitializeComponent never assigns `components`, so it can be null.
            if (components != null) {
                components.Dispose();
            }
        }

        /// <summary>
        /// The OK DialogResult on button1 lets it close the dialog with OK when the dialog is shown
        /// modally.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IconImport));
            listView1 = new ListView();
            panel1 = new Panel();
            comboBox1 = new ComboBox();
            btAdd = new Button();
            btRemove = new Button();
            button1 = new Button();
            openFileDialog1 = new OpenFileDialog();
            panel1.SuspendLayout();
            SuspendLayout();
            listView1.AllowDrop = true;
            resources.ApplyResources(listView1, "listView1");
            listView1.Name = "listView1";
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.DragEnter += new DragEventHandler(listView1_DragEnter);
            listView1.DragDrop += new DragEventHandler(listView1_DragDrop);
            listView1.DragOver += new DragEventHandler(listView1_DragOver);
            listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);
            listView1.DragLeave += new EventHandler(listView1_DragLeave);
            panel1.Controls.Add(comboBox1);
            panel1.Controls.Add(btAdd);
            panel1.Controls.Add(btRemove);
            panel1.Controls.Add(button1);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Items.AddRange(new object[] { resources.GetString("comboBox1.Items"), resources.GetString("comboBox1.Items1"), resources.GetString("comboBox1.Items2"), resources.GetString("comboBox1.Items3"), resources.GetString("comboBox1.Items4") });
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            resources.ApplyResources(btAdd, "btAdd");
            btAdd.Name = "btAdd";
            btAdd.UseVisualStyleBackColor = true;
            btAdd.Click += new EventHandler(btAdd_Click);
            resources.ApplyResources(btRemove, "btRemove");
            btRemove.Name = "btRemove";
            btRemove.UseVisualStyleBackColor = true;
            btRemove.Click += new EventHandler(btRemove_Click);
            resources.ApplyResources(button1, "button1");
            button1.DialogResult = DialogResult.OK;            
            button1.Name = "button1";
            button1.UseVisualStyleBackColor = true;
            openFileDialog1.FileName = "openFileDialog1";
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(listView1);
            Name = "IconImport";
            ShowInTaskbar = false;
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Lists the images in the icons folder as large icons; each item's Name is its file path.
        /// </summary>
        private void InitIcons()
        {
            ImageList images = new ImageList();
            // Every image is drawn into a 32-bit 48×48 slot, whatever its own size.
            images.ColorDepth = ColorDepth.Depth32Bit;
            images.ImageSize = new Size(48, 48);
            listView1.LargeImageList = images;
            string folder = Module1.IconsFolder;
            if (Directory.Exists(folder)) {
                string[] files = Directory.GetFiles(folder);
                // Ordinal sorting gives the same order on every culture.
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files) {
                    // There is no try here, unlike in addImage, so a file FromFile2 cannot read
                    // throws out of InitIcons.
                    images.Images.Add(FromFile2(file));
                    // The key argument makes the full path the item's Name, which btRemove_Click
                    // later deletes. The image index is the image just added.
                    listView1.Items.Add(file, Path.GetFileNameWithoutExtension(file), images.Images.Count - 1);
                }
            }
        }

        /// <summary>
        /// Copies the image into the icons folder and lists it. Returns the item's index, or -1 when
        /// the file cannot be read as an image.
        /// </summary>
        private unsafe int addImage(sbyte* path)
        {
            string file = new string(path);
            Image image;
            try {
                // The image is read before anything is copied, so an unreadable file leaves the
                // folder unchanged.
                image = FromFile2(file);
            } catch (Exception) {
                return -1;
            }
            string folder = Module1.IconsFolder;
            Directory.CreateDirectory(folder);
            string copy = Path.Combine(folder, Path.GetFileName(file));
            // A file with the same name in the folder is overwritten, and a new item is still
            // added next to any existing one. Example: importing a.png from another folder writes
            // IconsFolder\a.png.
            File.Copy(file, copy, true);
            listView1.LargeImageList.Images.Add(image);
            return listView1.Items.Add(copy, Path.GetFileNameWithoutExtension(copy), listView1.LargeImageList.Images.Count - 1).Index;
        }

        /// <summary>
        /// Deletes the selected icon's file from the icons folder and its item from the list.
        /// </summary>
        private void btRemove_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0) {
                ListViewItem item = listView1.SelectedItems[0];
                // The item's Name is the icon's path in the icons folder.
                File.Delete(item.Name);
                listView1.Items.Remove(item);
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private unsafe void listView1_DragDrop(object sender, DragEventArgs e)
        {
            int i, addFail = 0;
            // BeginUpdate and EndUpdate redraw the list once for the whole batch. addFail records
            // whether any file failed.
            e.Effect = DragDropEffects.Copy;
            listView1.BeginUpdate();
            if (e.Data.GetDataPresent("FileDrop")) {
                string[] files = (string[]) e.Data.GetData("FileDrop");
                for (i = 0; i < files.Length; i++) {
                    IntPtr path = Marshal.StringToHGlobalAnsi(files[i]);
                    if (addImage((sbyte*) path.ToPointer()) < 0) {
                        addFail = 1;
                    }
                    Marshal.FreeHGlobal(path);
                }
            } else if (e.Data.GetDataPresent("FileName")) {
                IntPtr path = Marshal.StringToHGlobalAnsi((string)e.Data.GetData("FileName"));
                if (addImage((sbyte*) path.ToPointer()) < 0) {
                    addFail = 1;
                }
                Marshal.FreeHGlobal(path);
            }
            listView1.EndUpdate();
            if (addFail != 0) {
                MessageBox.Show(this, "Some images could not be imported.  They may be in an usupported file format.", "Image Import Error");
            }
        }

        /// <summary>
        /// Copies the loaded bitmap into a new one with the same size and pixel format, then
        /// disposes the original. The returned image therefore does not hold the file open.
        /// Graphics.FromImage throws for indexed pixel formats; both bitmaps are disposed first.
        /// </summary>
        public static Image FromFile2(string filename)
        {
            Graphics graphics;
            Bitmap temp = new Bitmap(filename);
            // Same width, height and pixel format as the loaded image.
            Bitmap result = new Bitmap(temp.Width, temp.Height, temp.PixelFormat);
            try {
                graphics = Graphics.FromImage(result);
            } catch (Exception) {
                result.Dispose();
                temp.Dispose();
                throw;
            }
            // Giving the size explicitly draws at the bitmap's pixel size, whatever resolution the
            // source file records.
            graphics.DrawImage(temp, 0, 0, temp.Width, temp.Height);
            if (graphics != null) {
                graphics.Dispose();
            }
            if (temp != null) {
                temp.Dispose();
            }
            return result;
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {          
            // Only file drops are offered as Copy here.
            if (e.Data.GetDataPresent("FileDrop")) {
                e.Effect = DragDropEffects.Copy;
            } else if (e.Data.GetDataPresent("FileName")) {
                e.Effect = DragDropEffects.Copy;
            } else {
                e.Effect = DragDropEffects.None;
            }         
        }

        private void listView1_DragLeave(object sender, EventArgs e)
        {
        }

        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            // Set to Copy on every move, for any data.
            e.Effect = DragDropEffects.Copy;
        }

        private unsafe void btAdd_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                int i;
                string[] files = openFileDialog1.FileNames; 
                int addFail = 0;
                // Each path goes through addImage as ANSI. A failure only sets the flag, so the
                // remaining files are still imported.
                for (i = 0; i < files.Length; i++) {
                    IntPtr path = Marshal.StringToHGlobalAnsi(files[i]);
                    if (addImage((sbyte*) path.ToPointer()) < 0) {
                        addFail = 1;
                    }
                    Marshal.FreeHGlobal(path);
                }
                if (addFail != 0) {
                    MessageBox.Show(this, "Some images could not be imported.  They may be in an usupported file format.", "Image Import Error");
                }
            }
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedIndices.Count < 1) {
                btRemove.Enabled = false;
            } else {
                btRemove.Enabled = true;
            }
        }

    }
}
