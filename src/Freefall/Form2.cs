/*
 * Builds the start menu. The constructor sizes the window like the game, loads an embedded font
 * through a temporary file, and adds a play button and a highscore label placed as fractions of
 * the window; its Paint handler rereads the highscore from playerstats.txt and draws a trophy, and
 * looping music starts at once. Play opens a Form1 holding this menu and hides it, and Form1 shows
 * it again after game over, so one menu instance lasts across games.
 */
using Freefall.Properties;
using System;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Windows.Forms;

namespace Freefall
{
    public partial class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
            DoubleBuffered = true;
            BackgroundImage = Resources.MenuBackground;
            BackgroundImageLayout = ImageLayout.Stretch;
            
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Height = (int)(Screen.PrimaryScreen.Bounds.Height * 0.78);
            Width = (int)(Screen.PrimaryScreen.Bounds.Width * 0.26);
            StartPosition = FormStartPosition.CenterScreen;
            Icon = Resources.Icon;
            Text = "Freefall";

            // Donwload и инсталиция шрифта
            string path = System.IO.Path.GetTempFileName();
            // PrivateFontCollection loads from a path, so the resource bytes are written to a temp
            // file first.
            System.IO.File.WriteAllBytes(path, Resources.Шрифт);
            System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();
            pfc.AddFontFile(path);
            // The font size scales with window area; 414050 is the reference area that gives size
            // 30.
            // Mono's libgdiplus cannot measure a PrivateFontCollection family, and a control that
            // paints with it throws; there the same family is taken from the installed fonts.
            FontFamily family = Type.GetType("Mono.Runtime") != null ? new FontFamily(pfc.Families[0].Name) : pfc.Families[0];
            // Example: a 499 by 842 window has area 420158, giving 420158 / 414050 × 30 ≈ 30.4
            // points.
            System.Drawing.Font myFont = new System.Drawing.Font(family, (float)(this.Height * this.Width/414050.0*30), FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));


            // Add element: start button
            Button startButton = new Button();
            // Position and size are fractions of the window, so the layout scales with the
            // screen-derived size.
            startButton.Location = new System.Drawing.Point((int)(this.Width*0.18), (int)(this.Height*0.82));
            startButton.Size = new System.Drawing.Size((int)(this.Width * 0.63), (int)(this.Height * 0.11));
            startButton.BackgroundImageLayout = ImageLayout.Stretch;
            startButton.BackgroundImage = Resources.ButtonTexture;
            startButton.FlatStyle = FlatStyle.Flat;
            startButton.FlatAppearance.BorderSize = 0;
            // Transparent colours for the normal, pressed and hover states leave only the texture
            // visible.
            startButton.BackColor = Color.Transparent;
            startButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            startButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            startButton.Font = myFont;
            startButton.Text = "play";
            startButton.Click += (o, a) =>
            {
                // The game receives this form so it can show it again when the bird crashes.
                Form1 game = new Form1(this);
                game.Show();
                this.Hide();
            };

            Controls.Add(startButton);

            // Add element: highscore label
            Label highscore = new Label();
            highscore.BackColor = Color.Transparent;
            highscore.Font = myFont;
            highscore.ForeColor = Color.FromArgb(255, 223, 76);
            highscore.Location = new System.Drawing.Point((int)(this.Width*0.32), (int)(this.Height*0.31));
            highscore.Size = new System.Drawing.Size((int)(this.Width*0.63), (int)(this.Height*0.11));
            Controls.Add(highscore);

            // Change fonr on start
            Paint += (object sender, PaintEventArgs args) =>
            {
                myFont = new System.Drawing.Font(pfc.Families[0], (float)(this.Height * this.Width / 414050.0*30), FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

                // Reading on every paint refreshes the label after a game wrote a new score; it
                // throws if the file is missing.
                CheckHighscore(highscore);
                DrawImages(sender, args);
            };
            
            // Play music
            PlayMusic();
        }

        /// <summary>
        /// Draw image resource
        /// </summary>
        private void DrawImages(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            // The trophy sits left of the label at the same 31% height.
            graphics.DrawImage(Resources.Trophy, (int)(this.Width * 0.22), (int)(this.Height * 0.31), (int)(this.Width * 0.1), (int)(this.Height * 0.06));
        }

        /// <summary>
        /// Check highscore from save-file
        /// </summary>
        /// <param name="highscore"></param>
        private void CheckHighscore(Label highscore)
        {
            // Only the first line is shown, the line UpdateHighscore writes.
            System.IO.StreamReader sr = new System.IO.StreamReader(Application.StartupPath + "\\playerstats.txt");
            highscore.Text = sr.ReadLine();
            sr.Close();
        }

        /// <summary>
        /// Start playing music
        /// </summary>
        private void PlayMusic()
        {
            SoundPlayer SimpleSound = new SoundPlayer();
            SimpleSound.SoundLocation = Application.StartupPath + "\\music.wav";
            // The wav is read from the application's folder and repeats in a loop.
            SimpleSound.PlayLooping();
        }
    }
}
