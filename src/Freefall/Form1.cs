/*
 * Runs one game in its own window. The constructor initialises GameController and starts a 5 ms
 * frame timer; key down and up forward to GameController.Move with stop false and true. Each tick
 * puts the score in the title and requests a repaint, then either ends the game, when the last
 * update found a collision, or advances it by one Update. OnRepaint draws every platform with its
 * kind's image, then the bird.
 */
using Freefall.Classes;
using Freefall.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Freefall
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The menu, hidden while playing and shown again on game over.
        /// </summary>
        private Form2 MenuForm;
        private Timer Timer1;
        public static Size FormResolution = new Size((int)(Screen.PrimaryScreen.Bounds.Width * 0.26), (int)(Screen.PrimaryScreen.Bounds.Height * 0.78));

        /// <summary>
        /// Create new game and render it
        /// </summary>
        public Form1(Form2 menu)
        {
            InitializeComponent();
            // Platform generation runs every 1700 ms.
            GameController.Init(FormResolution, 1700);
            MenuForm = menu;

           
            // Timer for screen update
            Timer1 = new Timer();
            Timer1.Interval = 5;
            Timer1.Tick += Update;
            Timer1.Start();

            // Configure form
            Icon = Resources.Icon;
            KeyDown += OnKeyboardPressed;
            KeyUp += OnKeyboardUp;
            BackgroundImage = Resources.back;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Paint += OnRepaint;
            MaximizeBox = false;
            Height = (int)(Screen.PrimaryScreen.Bounds.Height * 0.78);
            Width = (int)(Screen.PrimaryScreen.Bounds.Width * 0.26);
            StartPosition = FormStartPosition.CenterScreen;
            BackgroundImageLayout = ImageLayout.None;
        }

        /// <summary>
        /// Stops movement of a player
        /// </summary>
        private void OnKeyboardUp(object sender, KeyEventArgs e)
        {
            // Releasing any key zeroes the horizontal speed.
            GameController.Move(e, true);
        }

        /// <summary>
        /// Start movement of a players
        /// </summary>
        private void OnKeyboardPressed(object sender, KeyEventArgs e)
        {
            // Held keys repeat KeyDown, which sets the same dx again; only A and D change it.
            GameController.Move(e, false);
        }

        /// <summary>
        /// Screen updates as often as the timer works
        /// </summary>
        private void Update(object sender, EventArgs e)
        {
            
            Text = "Freefall. Score: " + GameController.Score;
            Invalidate();

            // The collision comes from the previous tick's Update. Reset must follow Timer1.Stop,
            // because it nulls the state Update reads.
            if (GameController.CheckForGameOver())
            {
                Timer1.Stop();
                GameController.Reset();
                MenuForm.Show();
                // Disposing removes the form without raising FormClosed, so the application goes on
                // with the menu.
                Dispose();
            }
            else
            {
                GameController.Update();
            }
        }
        /// <summary>
        /// Drow new background and player
        /// </summary>
        private void OnRepaint(object sender, PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            
            if (GameController.Platforms.Count > 0)
            {
                // Draw grids
                for (int i = 0; i < GameController.Platforms.Count; i++)
                {
                    // Grass is the default image; ice and cloud replace it.
                    Bitmap image = Resources.platform;
                    PointF pointToDraw = GameController.Platforms[i].GetPosition();
                    Size size = GameController.Platforms[i].GetSize();

                    if(GameController.Platforms[i].GetPlatformType() == "ice")
                        image = Resources.IcePlatform;

                    if (GameController.Platforms[i].GetPlatformType() == "cloud")
                        image = Resources.CloudPlatform;

                    graphics.DrawImage(image, pointToDraw.X, pointToDraw.Y, size.Width, size.Height);
                }
                
            }
            
            // Draw player
            Size playerSize = GameController.Player.GetSize();
            PointF playerPointToDraw = GameController.Player.GetPosition();
            // The bird faces one way right of 40% of the window width and the other way left of
            // it.
            Image playerImage = (playerPointToDraw.X > this.Width / 2.5) ? Resources.Bird : Resources.Bird_rev;
            graphics.DrawImage(playerImage, playerPointToDraw.X, playerPointToDraw.Y, playerSize.Width, playerSize.Height);
        }

        private void Form1_Closed(object sender, EventArgs e)
        {
            // The menu is only hidden while a game runs, so closing the game window ends the whole
            // application.
            Application.Exit();
        }
    }
}
