/*
 * Edits the music settings in the shared native config record from Module1.GetConfig(0) and keeps
 * a native array of track pointers, `tracks`, in step with listView1's rows: row i always shows
 * `tracks->elements[i]`. The form is embedded in a parent rather than shown on its own. comboBox1
 * chooses the background mode. Mode 1 enables the interrupt and playlist boxes, and the playlist
 * box switches between library playlists in comboBox2 and the form's own tracks. Each user change
 * writes to config or `tracks` and then calls `freefall.setModified`. After a load, `postLoad`
 * rebuilds the controls and rows from config and MPGetTracks; `prepSave` hands `tracks` to
 * MPPrepSave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Media;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FreefallExp
{
    public partial class FormMusic : Form
    {
        private ListView listView1;
        private Panel panel1;
        private ComboBox comboBox2;
        private CheckBox playlist;
        private CheckBox interrupt;
        private ComboBox comboBox1;
        private ColumnHeader columnHeader1;
        private Button play;
        private Button btRemove;
        private Button btAdd;
        private OpenFileDialog openFileDialog1;
        private IContainer components;
        /// <summary>
        /// Owner form; every change calls its setModified, and bulk updates of the controls are
        /// bracketed by its inhibitConfigChanges(1) and (0).
        /// </summary>
        private Freefall freefall;
        /// <summary>
        /// Created with capacity 64 in the constructor; play_Click, btRemove_Click, DragDrop and
        /// AfterLabelEdit all index it by listView1 row, so each add, remove or move is applied to
        /// both at the same position.
        /// </summary>
        private unsafe AEArray* tracks;

        /// <summary>
        /// Embedded panel: TopLevel is false, so the parent hosts it as a control. If any step
        /// throws, the finally block lifts the config-change inhibit and disposes the half-built
        /// form before the exception propagates.
        /// </summary>
        public unsafe FormMusic(Freefall freefall)
        {
            this.freefall = freefall;
            // Stays false until every step has run, so the finally block can tell success from an
            // exception.
            bool constructed = false;
            try {
                this.InitializeComponent();
                openFileDialog1.Multiselect = true;
                TopLevel = false;
                tracks = Module1.AEArrayCreate(64);
                iConfig* config = Module1.GetConfig(0);
                // Setting SelectedIndex and CheckState below fires the handlers, which write the
                // same values back into config and call setModified.
                freefall.inhibitConfigChanges(1);
                if (config != null) {
                    comboBox1.SelectedIndex = config->backgroundMode;
                    int i = config->backgroundMode;
                    if (i == 1) {
                        play.Enabled = true;
                        interrupt.Enabled = true;
                        if (config->interruptPlaylist != 0) {
                            interrupt.CheckState = CheckState.Checked;
                        } else {
                            interrupt.CheckState = CheckState.Unchecked;
                        }
                        playlist.Enabled = true;
                        // While this is the only entry, comboBox2_SelectedIndexChanged returns
                        // early, so selecting it on the next line leaves config->playlistName
                        // untouched.
                        comboBox2.Items.Add("Freefall Simulator");
                        comboBox2.SelectedIndex = 0;
                        if (config->usePlaylist != 0) {
                            playlist.CheckState = CheckState.Checked;
                            comboBox2.Enabled = true;
                            listView1.Enabled = false;
                            AddPlaylists();
                        } else {
                            playlist.CheckState = CheckState.Unchecked;
                            comboBox2.Enabled = false;
                            listView1.Enabled = true;
                        }
                    } else {
                        // Mode 0 has nothing to play, so the play button is off; any other mode
                        // except 1 only enables play.
                        if (i == 0) {
                            play.Enabled = false;
                        } else {
                            play.Enabled = true;                            
                        }
                        interrupt.Enabled = false;
                        playlist.Enabled = false;
                        comboBox2.Enabled = false;                        
                        listView1.Enabled = true;
                    }
                    // Runs only when config exists; with no config the controls keep their
                    // designer defaults and the track list stays empty.
                    postLoad();
                }
                freefall.inhibitConfigChanges(0);
                constructed = true;
            } finally {
                if (!constructed) {
                    freefall.inhibitConfigChanges(0);
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Passes the form's track array, in list order, to MPPrepSave.
        /// </summary>
        public unsafe void prepSave()
        {
            Module1.MPPrepSave(tracks);
        }

        protected override void Dispose(bool disposing)
        {
            // When disposing is true, the finally block makes the base disposal run even if
            // disposing the components throws. The finalizer path (false) touches only the base.
            if (disposing) {
                try {
                    DisposeComponents();
                } finally {
                    base.Dispose(true);
                }
            } else {
                base.Dispose(false);
            }
        }

        private void DisposeComponents()
        {
            // InitializeComponent never assigns `components`, so it can be null here.
            if (components != null) {
                components.Dispose();
            }
        }

        /// <summary>
        /// Texts and layout come from the form's resources. comboBox1 gets three entries, so its
        /// SelectedIndex, stored as backgroundMode, ranges from 0 to 2. The list's check boxes feed
        /// play_Click and label editing feeds AfterLabelEdit.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMusic));
            listView1 = new ListView();
            columnHeader1 = new ColumnHeader();
            panel1 = new Panel();
            play = new Button();
            btRemove = new Button();
            btAdd = new Button();
            comboBox2 = new ComboBox();
            playlist = new CheckBox();
            interrupt = new CheckBox();
            comboBox1 = new ComboBox();
            openFileDialog1 = new OpenFileDialog();
            panel1.SuspendLayout();
            SuspendLayout();
            listView1.AllowDrop = true;
            listView1.CheckBoxes = true;
            listView1.Columns.AddRange(new ColumnHeader[] { columnHeader1 });
            resources.ApplyResources(listView1, "listView1");
            listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listView1.LabelEdit = true;
            listView1.MultiSelect = false;
            listView1.Name = "listView1";
            listView1.UseCompatibleStateImageBehavior = false;
            listView1.View = View.Details;
            listView1.DragEnter += new DragEventHandler(listView1_DragEnter);
            listView1.DragDrop += new DragEventHandler(listView1_DragDrop);
            listView1.DragOver += new DragEventHandler(listView1_DragOver);
            listView1.DragLeave += new EventHandler(listView1_DragLeave);
            listView1.AfterLabelEdit += new LabelEditEventHandler(listView1_AfterLabelEdit);
            listView1.ItemDrag += new ItemDragEventHandler(listView1_ItemDrag);
            resources.ApplyResources(columnHeader1, "columnHeader1");
            panel1.Controls.Add(play);
            panel1.Controls.Add(btRemove);
            panel1.Controls.Add(btAdd);
            panel1.Controls.Add(comboBox2);
            panel1.Controls.Add(playlist);
            panel1.Controls.Add(interrupt);
            panel1.Controls.Add(comboBox1);            
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            resources.ApplyResources(play, "play");
            play.Name = "play";
            play.UseVisualStyleBackColor = true;
            play.Click += new EventHandler(play_Click);
            resources.ApplyResources(btRemove, "btRemove");
            btRemove.Name = "btRemove";
            btRemove.UseVisualStyleBackColor = true;
            btRemove.Click += new EventHandler(btRemove_Click);
            resources.ApplyResources(btAdd, "btAdd");
            btAdd.Name = "btAdd";
            btAdd.UseVisualStyleBackColor = true;
            btAdd.Click += new EventHandler(btAdd_Click);
            comboBox2.FormattingEnabled = true;
            resources.ApplyResources(comboBox2, "comboBox2");
            comboBox2.Name = "comboBox2";
            comboBox2.SelectedIndexChanged += new EventHandler(comboBox2_SelectedIndexChanged);
            resources.ApplyResources(playlist, "playlist");
            playlist.Name = "playlist";
            playlist.UseVisualStyleBackColor = true;
            playlist.CheckedChanged += new EventHandler(playlist_CheckedChanged);
            resources.ApplyResources(interrupt, "interrupt");
            interrupt.Name = "interrupt";
            interrupt.UseVisualStyleBackColor = true;
            interrupt.CheckedChanged += new EventHandler(interrupt_CheckedChanged);
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Items.AddRange(new object[] { resources.GetString("comboBox1.Items"), resources.GetString("comboBox1.Items1"), resources.GetString("comboBox1.Items2") });
            resources.ApplyResources(comboBox1, "comboBox1");
            comboBox1.Name = "comboBox1";
            comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
            openFileDialog1.FileName = "openFileDialog1";
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel1);
            Controls.Add(listView1);
            FormBorderStyle = FormBorderStyle.None;
            Name = "FormMusic";
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);

        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            // External file and library formats are offered as Copy. Of the formats accepted here,
            // DragDrop acts on FileDrop and ListViewItem.
            if (e.Data.GetDataPresent("FileDrop")) {
                e.Effect = DragDropEffects.Copy;
            } else if (e.Data.GetDataPresent("FileName")) {
                e.Effect = DragDropEffects.Copy;
            } else if (e.Data.GetDataPresent("iTunesObjectList")) {
                e.Effect = DragDropEffects.Copy;
            } else if (e.Data.GetDataPresent("iTunesObjectListName")) {
                e.Effect = DragDropEffects.Copy;
            }else if (sender == listView1 && e.Data.GetDataPresent("System.Windows.Forms.ListViewItem")) {
                e.Effect = DragDropEffects.Move;
            }else {  
                e.Effect = DragDropEffects.None;
            }
        }
        

        private unsafe void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i;
            iConfig* config = Module1.GetConfig(0);
            if (config != null) {
                i = comboBox1.SelectedIndex;
                // The index is stored as chosen; the branches below only adjust which controls are
                // enabled.
                config->backgroundMode = i;
                if (i == 1) {
                    interrupt.Enabled = true;
                    playlist.Enabled = true;
                    play.Enabled = true;
                    if (config->usePlaylist != 0) {
                        comboBox2.Enabled = true;
                        listView1.Enabled = false;
                    } else {
                        comboBox2.Enabled = false;
                        listView1.Enabled = true;
                    }
                } else {
                    if (i == 0) {
                        // Leaving for mode 0 stops playback and resets the button text, so the
                        // button cannot stay on "Stop music" while disabled.
                        Module1.MPStop();                        
                        play.Text = "Play selected music";
                        play.Enabled = false;
                    } else {
                        play.Enabled = true;
                    }
                    interrupt.Enabled = false;
                    playlist.Enabled = false;
                    comboBox2.Enabled = false;
                    listView1.Enabled = true;
                }
            }
            // Runs even when config is null.
            freefall.setModified();
        }

        private unsafe void btAdd_Click(object sender, EventArgs e)
        {            
            if (openFileDialog1.ShowDialog() == DialogResult.OK) {
                listView1.SuspendLayout();
                int i;
                TrackInfo* track;
                string[] files = openFileDialog1.FileNames;
                for (i = 0; i < files.Length; i++) {
                    // MPCreateTrackWithUrl takes a null-terminated ANSI path; the buffer is freed
                    // after each call.
                    IntPtr path = Marshal.StringToHGlobalAnsi(files[i]);
                    track = Module1.MPCreateTrackWithUrl((sbyte*) path.ToPointer());
                    // A file that yields no track is skipped without any message and adds no row,
                    // so the list and `tracks` stay aligned.
                    if (track != null) {
                        Module1.AEArrayAddElement(tracks, track);
                        // The display name is the TrackInfo's null-terminated name, decoded with
                        // the system ANSI code page.
                        listView1.Items.Add(new string(track->name));                        
                    }
                    Marshal.FreeHGlobal(path);
                }
                listView1.ResumeLayout(false);
                freefall.setModified();
            }
        }

        private unsafe void interrupt_CheckedChanged(object sender, EventArgs e)
        {
            iConfig* config = Module1.GetConfig(0);
            if (interrupt.Checked) {
                // No null check on config here, unlike comboBox1_SelectedIndexChanged.
                config->interruptPlaylist = 1;
            } else {
                config->interruptPlaylist = 0;
            }
            freefall.setModified();
        }

        private unsafe void playlist_CheckedChanged(object sender, EventArgs e)
        {
            iConfig* config = Module1.GetConfig(0);
            if (playlist.Checked) {
                config->usePlaylist = 1;
                comboBox2.Enabled = true;
                listView1.Enabled = false;
                // Turning the playlist box on refills comboBox2 and restores the stored playlist
                // as the selection.
                AddPlaylists();                
            } else {
                config->usePlaylist = 0;
                comboBox2.Enabled = false;
                listView1.Enabled = true;
            }
            freefall.setModified();
        }

        private void listView1_DragLeave(object sender, EventArgs e)
        {
        }

        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            // Keeps Move for a row reorder; every other drag is re-evaluated by DragEnter on each
            // move.
            if (sender == listView1 && e.Data.GetDataPresent("System.Windows.Forms.ListViewItem")) {
                e.Effect = System.Windows.Forms.DragDropEffects.Move;
            } else {
                listView1_DragEnter(sender, e);
            }
        }

        private void listView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The item itself is the drag data, so DragDrop reads it back under the ListViewItem
            // type name.
            listView1.DoDragDrop(e.Item, System.Windows.Forms.DragDropEffects.Move);
        }

        /// <summary>
        /// After a simulation is loaded: the controls from config and the track list rebuilt from
        /// the tracks that the load read.
        /// </summary>
        public unsafe void postLoad()
        {
            iConfig* config = Module1.GetConfig(0);
            // The Checked and SelectedIndex assignments below fire handlers that write config and
            // call setModified.
            freefall.inhibitConfigChanges(1);
            int mode = config->backgroundMode;
            interrupt.Checked = config->interruptPlaylist != 0;
            playlist.Checked = config->usePlaylist != 0;
            // playlist_CheckedChanged fills comboBox2 only when the box changes state. This call
            // covers a box that was already checked.
            if (playlist.Checked) {
                AddPlaylists();
            }
            // The mode handler sets the enabling; it runs here also when the index stays the same.
            if (comboBox1.SelectedIndex != mode) {
                comboBox1.SelectedIndex = mode;
            } else {
                comboBox1_SelectedIndexChanged(comboBox1, EventArgs.Empty);
            }
            listView1.BeginUpdate();
            // Both lists are emptied before the refill so that row i and element i again match.
            listView1.Items.Clear();
            Module1.AEArrayRemoveAllElements(tracks);
            AEArray* loaded = Module1.MPGetTracks();
            if (loaded != null) {
                for (int i = 0; i < loaded->count; i++) {
                    // Only the pointers are added, so `tracks` and the array from MPGetTracks
                    // refer to the same TrackInfo records.
                    Module1.AEArrayAddElement(tracks, loaded->elements[i]);
                    listView1.Items.Add(new string(((TrackInfo*) loaded->elements[i])->name));
                }
            }
            listView1.EndUpdate();
            freefall.inhibitConfigChanges(0);
        }

        /// <summary>
        /// comboBox2 keeps its first entry, "Freefall Simulator", and gets the media library's
        /// playlists after it; the one named in config is selected.
        /// </summary>
        private unsafe void AddPlaylists()
        {
            iConfig* config = Module1.GetConfig(0);
            // Read first: removing the selected entry writes comboBox2's selection into config.
            string chosen = new string(config->playlistName);
            // The entry can be missing when this runs outside the constructor's mode-1 branch,
            // which is the only other place that adds it.
            if (comboBox2.Items.Count == 0) {
                comboBox2.Items.Add("Freefall Simulator");
            }
            // Everything after index 0 is removed. For example, 4 entries shrink to 1.
            while (comboBox2.Items.Count > 1) {
                comboBox2.Items.RemoveAt(1);
            }
            // Stays 0 when the stored name is not among the library playlists. The handler then
            // stores "" in config, so the choice falls back to "Freefall Simulator".
            int selected = 0;
            foreach (string name in Module1.MLGetPlaylists()) {
                int i = comboBox2.Items.Add(name);
                // Ordinal, case-sensitive match. With duplicate names, the last one wins. Example:
                // stored "B", library ["A","B"] gives entries ["Freefall Simulator","A","B"] and
                // selects 2.
                if (name == chosen) {
                    selected = i;
                }
            }
            // Through -1 so that the handler runs for the final choice even when the index is the same.
            comboBox2.SelectedIndex = -1;
            comboBox2.SelectedIndex = selected;
        }

        /// <summary>
        /// Stops the music while it plays; otherwise plays the chosen library playlist (mode 1 with
        /// the playlist box on), else the checked tracks, or all of them when none is checked.
        /// </summary>
        private unsafe void play_Click(object sender, EventArgs e)
        {
            // The button works as a toggle, with its text showing the next action.
            if (Module1.MPIsPlaying() != 0) {
                Module1.MPStop();
                play.Text = "Play selected music";
                return;
            }
            // MPPlay takes the tracks' paths, so a list made here can go at once.
            iConfig* config = Module1.GetConfig(0);
            AEArray* list;
            // Index 0 ("Freefall Simulator") does not count as a playlist and falls through to the
            // form's own tracks.
            if (config->backgroundMode == 1 && playlist.Checked && comboBox2.SelectedIndex > 0) {
                list = Module1.MLGetPlaylistTracks((string) comboBox2.SelectedItem);
                Module1.MPPlay(list);
                Module1.AEArrayRelease(list);
            } else if (listView1.CheckedIndices.Count > 0) {
                list = Module1.AEArrayCreate(listView1.CheckedIndices.Count);
                foreach (int i in listView1.CheckedIndices) {
                    // The checked row index is used directly as the index into `tracks`, which
                    // relies on the two staying aligned.
                    Module1.AEArrayAddElement(list, tracks->elements[i]);
                }
                Module1.MPPlay(list);
                Module1.AEArrayRelease(list);
            } else {
                // The form's own array is passed unreleased because the form keeps using it.
                Module1.MPPlay(tracks);
            }
            play.Text = "Stop music";
        }

        private unsafe void btRemove_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is selected.
            if (listView1.SelectedIndices.Count > 0) {
                int i = listView1.SelectedIndices[0];
                listView1.Items.RemoveAt(i);
                // The same index is removed from `tracks` so the later rows stay aligned.
                Module1.AEArrayRemoveElementAt(tracks, i);
                freefall.setModified();
            }
        }

        /// <summary>
        /// The chosen playlist's name goes into config; "Freefall Simulator" (index 0) stores "".
        /// </summary>
        private unsafe void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            iConfig* config = Module1.GetConfig(0);
            // The constructor's lone first entry (before AddPlaylists) and the passing -1 while
            // AddPlaylists refills the combo say nothing about the chosen playlist.
            if (comboBox2.Items.Count < 2 || comboBox2.SelectedIndex < 0) {
                return;
            }
            if (comboBox2.SelectedIndex > 0) {
                IntPtr ptr = Marshal.StringToHGlobalAnsi((string) comboBox2.SelectedItem);
                // Copies at most 255 bytes of the ANSI name into the config record.
                Module1.strncpy(config->playlistName, (sbyte*) ptr.ToPointer(), 255u);
                Marshal.FreeHGlobal(ptr);
            } else {
                config->playlistName[0] = 0;
            }
            freefall.setModified();
        }

        /// <summary>
        /// Dropped files become tracks as in btAdd_Click; an item dragged within the list moves to
        /// the position of the item it is dropped on (the end when dropped below the items).
        /// </summary>
        private unsafe void listView1_DragDrop(object sender, DragEventArgs e)
        {
            // Each file goes through MPCreateTrackWithUrl exactly as in btAdd_Click, with the same
            // skipping of files that yield no track.
            if (e.Data.GetDataPresent("FileDrop")) {
                string[] files = (string[]) e.Data.GetData("FileDrop");
                listView1.SuspendLayout();
                for (int i = 0; i < files.Length; i++) {
                    IntPtr ptr = Marshal.StringToHGlobalAnsi(files[i]);
                    TrackInfo* track = Module1.MPCreateTrackWithUrl((sbyte*) ptr.ToPointer());
                    if (track != null) {
                        Module1.AEArrayAddElement(tracks, track);
                        listView1.Items.Add(new string(track->name));
                    }
                    Marshal.FreeHGlobal(ptr);
                }
                listView1.ResumeLayout(false);
                freefall.setModified();
            } else if (e.Data.GetDataPresent("System.Windows.Forms.ListViewItem")) {
                ListViewItem item = (ListViewItem) e.Data.GetData("System.Windows.Forms.ListViewItem");
                Point p = listView1.PointToClient(new Point(e.X, e.Y));
                ListViewItem target = listView1.GetItemAt(p.X, p.Y);
                int from = item.Index;
                // Example: rows A,B,C,D with A dragged onto C gives from 0 and to 2, and the
                // result is B,C,A,D. A drop below the rows gives to 3 and the result B,C,D,A.
                int to = (target != null) ? target.Index : listView1.Items.Count - 1;
                if (from != to) {
                    // The pointer is read before the removal, which shifts the later elements.
                    void* track = tracks->elements[from];
                    Module1.AEArrayRemoveElementAt(tracks, from);
                    Module1.AEArrayInsertElementAt(tracks, to, track);
                    // The row is removed before the same item is inserted again, and both lists
                    // get the same remove and insert, keeping them aligned.
                    listView1.Items.RemoveAt(from);
                    listView1.Items.Insert(to, item);
                    freefall.setModified();
                }
            }
        }

        /// <summary>
        /// The edited label becomes the track's display name (ANSI). A cancelled
        /// edit gives a null label and changes nothing.
        /// </summary>
        private unsafe void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e.Label != null) {
                // e.Item is the row index, which is also the index of the track in `tracks`.
                TrackInfo* track = (TrackInfo*) tracks->elements[e.Item];
                IntPtr ptr = Marshal.StringToHGlobalAnsi(e.Label);
                // At most 255 bytes of the ANSI label go into the track's name. The list shows the
                // label itself, since the edit is not cancelled.
                Module1.strncpy(track->name, (sbyte*) ptr.ToPointer(), 255u);
                Marshal.FreeHGlobal(ptr);
                freefall.setModified();
            }
        }

    }
}
