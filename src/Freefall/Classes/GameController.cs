/*
 * Holds the whole game state in static fields and drives it. Init sizes everything from the form
 * resolution, starts a timer whose ticks add to Score and spawn platforms below the view, and
 * builds a Player whose Physics shares its Transform. Each frame the caller runs Update, which
 * applies physics and the collision test before scrolling, then CheckForGameOver reads the result.
 * Reset saves a higher score, stops the timer and nulls the state, so Init must run again before
 * any other call.
 */
using Freefall.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Freefall.Classes
{
    public static class GameController
    {
        public static List<Platform> Platforms;
        public static List<Platform> Accelerators;
        public static Player Player;
        public static Size FormResolution;
        public static int Score;
        private static Timer GenerationTimer;
        private static int StartY;

        /// <summary>
        /// Create Controller with dependencies
        /// </summary>
        public static void Init(Size formResolution, int interval)
        {
            // Create new score
            Score = 0;

            // Create platforms collection
            Platforms = new List<Platform>();
            FormResolution = formResolution;
            StartY = (int)(FormResolution.Height * 0.71);

            // Start generation of start and platforms
            StartGeneration(interval);
            
            // The bird starts at 41.4% of the height, below the 35% line MoveCamera holds it on.
            // The same Transform goes to Player and Physics, so physics moves are what Player
            // reports.
            Transform transform = new Transform(new PointF((float)(FormResolution.Width * 0.204), (float)(FormResolution.Height * 0.414)), new Size((int)(FormResolution.Width*0.23), (int)(FormResolution.Height * 0.12)));
            Player = new Player(transform, new Physics(transform, (int)(FormResolution.Height * 0.006), Player));
            
        }

        /// <summary>
        /// Create new platform
        /// </summary>
        public static void AddPlatform(PointF position, string platformType)
        {
            if (platformType == "cloud")
            {
                // Clouds are 74% of the width wide, the other kinds 38.7% by 4.7%; Platform
                // rejects any other type string.
                Platform cloudPlatform = new Platform(position, new Size((int)(FormResolution.Width * 0.74), (int)(FormResolution.Height * 0.13)), platformType);
                Platforms.Add(cloudPlatform);
            }
            else
            {
                Platform platform = new Platform(position, new Size((int)(FormResolution.Width * 0.387), (int)(FormResolution.Height * 0.047)), platformType);
                Platforms.Add(platform);
            }
        }
        
        /// <summary>
        /// Start platform generation. Each ticks made new platform
        /// </summary>
        public static void StartGeneration(int interval)
        {
            GenerationTimer = new Timer();
            GenerationTimer.Interval = interval;
            GenerationTimer.Tick += (object sender, EventArgs EventArgs) =>
            {
                // The score counts generation ticks, so it grows by one every interval.
                Score++;
                GeneratePlatform(sender, EventArgs);
            };
            GenerationTimer.Start();
        }

        /// <summary>
        /// Stop all timers
        /// </summary>
        public static void StopGeneration()
        {
            GenerationTimer.Stop();
            GenerationTimer.Dispose();
        }

        /// <summary>
        /// Controller gets keyboard event and gives it to player
        /// </summary>
        public static void Move(KeyEventArgs e, bool stop)
        {
            // The step is 1.2% of the width per frame, e.g. 6 on a 500-wide form; Player snaps the
            // bird to 0 at 3% and to 74% at 73%.
            Player.Move(e, stop, (int)(FormResolution.Width*0.012), FormResolution.Width);
        }

        /// <summary>
        /// Platform generation
        /// </summary>
        public static void GeneratePlatform(object sender, EventArgs e)
        {
            //Clear grids above top border
            ClearPlatforms();

            Random random = new Random();
            // Get location of new platform
            int x = random.Next(0, (int)(FormResolution.Width - FormResolution.Width*0.117));
            // With height 600, StartY is 426 and y is 150–209, so new platforms start at 576–635,
            // at or below the bottom edge, and scroll into view.
            int y = random.Next((int)(FormResolution.Height * 0.25), (int)(FormResolution.Height * 0.35));

            // Values 0 and 1 spawn and 2 spawns nothing, so about two ticks in three add a
            // platform.
            int grid = random.Next(0, 3);

            if(grid == 0 || grid == 1)
            {
                int check = random.Next(0, 100);
                // 0–29 gives ice, 30–69 grass, 70–99 cloud; per tick that is about 20% ice, 27%
                // grass and 20% cloud.
                if (check < 30) AddPlatform(new PointF(x, StartY + y), "ice");
                else if (check < 70) AddPlatform(new PointF(x, StartY + y), "grass");
                else if (check < 100)
                {
                    check = random.Next(0, 2);
                    if(check == 0)
                    {
                        AddPlatform(new PointF(0, StartY + y), "cloud");
                    }
                    else
                    {
                        AddPlatform(new PointF(0 + (float)FormResolution.Width*0.23f, StartY + y), "cloud");
                    }
                }
            }
            
        }

        /// <summary>
        /// Clear platforms above top-border
        /// </summary>
        public static void ClearPlatforms()
        {
            for (int i = 0; i < Platforms.Count; i++)
            {
                // A platform is dropped once its top is more than 59% of the height above the
                // bird; with height 600 and the bird near 210 that is anything above y -144. The
                // i-- stops RemoveAt's shift from skipping the next element.
                if (Platforms[i].GetPosition().Y < Player.GetPosition().Y - FormResolution.Height * 0.59)
                {
                    Platforms.RemoveAt(i);
                    i--;
                }
            }
           
        }

        /// <summary>
        /// Reset all variable
        /// </summary>
        public static void Reset()
        {
            // Order matters: the score must be saved before Score is zeroed. After this Player and
            // Platforms are null, so Update, Move and painting fail until Init.
            UpdateHighscore();
            StopGeneration();
            Player = null;
            Platforms = null;
            StartY = 0;
            Score = 0;
        }

        
        /// <summary>
        /// Scrooll screen updating
        /// </summary>
        public static void MoveCamera()
        {
            // The offset pulls the bird back to 35% of the height; height 600 and the bird at 214
            // give -4. Platforms move by 1.18 times it, truncated, so -10 becomes -11.
            int approachOffset = (int)(FormResolution.Height * 0.35) - (int)(Player.GetPosition().Y);
            Player.UpdatePosition(approachOffset);

            for(int i = 0; i < Platforms.Count; i++)
            {
                Platform platform = Platforms[i];
                platform.UpdatePosition((int)(approachOffset*1.18), FormResolution.Width);
            }
        }

        /// <summary>
        /// Update content (players, platforms)
        /// </summary>
        public static void Update()
        {
            // Collision is tested on positions before the camera shift, so CheckForGameOver sees
            // this frame's fall.
            Player.CalculatePhysics(Platforms);
            MoveCamera();
        }

        /// <summary>
        /// Return value isGameOver
        /// </summary>
        public static bool CheckForGameOver()
        {
            return Player.GetCollisionStatus();
        }


        /// <summary>
        /// Update highscore
        /// </summary>
        public static void UpdateHighscore()
        {
            // The file must exist; an empty or non-numeric first line counts as a highscore of 0.
            System.IO.StreamReader sr = new System.IO.StreamReader(Application.StartupPath + "\\playerstats.txt");
            string HighscoreString = sr.ReadLine();
            sr.Close();
            // The read happens outside the try, so a missing file throws to the caller; only parse
            // and write errors are swallowed.
            try
            {
                int Highscore;
                int.TryParse(HighscoreString, out Highscore);
                if (Score > Highscore)
                {
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(Application.StartupPath + "\\playerstats.txt");
                    sw.WriteLine(Score.ToString(), false);
                    sw.Close();
                }
            }
            catch { }
        }

    }
}
