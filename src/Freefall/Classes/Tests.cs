/*
 * NUnit checks of the game logic through the static GameController. Each game test calls Init to
 * rebuild shared state, then calls Update and Move directly instead of waiting for form timers,
 * and asserts on positions, collision, platform kinds or the stats file; the last two write their
 * own stats file in Application.StartupPath, where UpdateHighscore and the menu read it.
 */
using NUnit.Framework;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Freefall.Classes
{
    [TestFixture]
    public class Tests
    {
        /// <summary>
        /// The same 26% by 78% of the primary screen that Form1 uses, so proportions match the
        /// game.
        /// </summary>
        private Size FormResolution = new Size((int)(Screen.PrimaryScreen.Bounds.Width * 0.26), (int)(Screen.PrimaryScreen.Bounds.Height * 0.78));

        [Test]
        public void CreatePlayer()
        {
            GameController.Init(FormResolution, 1700);
            Assert.AreNotEqual(null, GameController.Player);
        }

        [Test]
        public void CheckCollision()
        {
            GameController.Init(FormResolution, 1700);
            Player Player = GameController.Player;

            // The platform sits at the bird's X and 20% lower, so the falling bird's bottom-centre
            // probe reaches it; the loop stops at the first detection.
            PointF position = new PointF(Player.GetPosition().X, (int)(Player.GetPosition().Y*1.2));
            GameController.AddPlatform(position, "grass");
            Platform platform = GameController.Platforms[GameController.Platforms.Count - 1];

            for (int i = 0; i < 1000; i++)
            {
                GameController.Update();
                if (GameController.CheckForGameOver()) break;
            }

            Assert.AreEqual(true, GameController.CheckForGameOver());
        }

        [Test]
        public void MoveLeftBehindMap()
        {
            GameController.Init(FormResolution, 1700);
            Player Player = GameController.Player;
            KeyEventArgs key = new KeyEventArgs(Keys.A);

            for (int i = 0; i < 1000; i++)
            {
                // Move runs before Update as in the game; once X is at or below 3% of the width,
                // Move zeroes dx and snaps X to 0, which later calls keep.
                GameController.Move(key, false);
                GameController.Update();
            }

            Assert.AreEqual(0, GameController.Player.GetPosition().X);
        }

        [Test]
        public void MoveRightBehindMap()
        {
            GameController.Init(FormResolution, 1700);
            Player Player = GameController.Player;
            KeyEventArgs key = new KeyEventArgs(Keys.D);
                
            for (int i = 0; i < 1000; i++)
            {
                // At 73% of the width or more, Move zeroes dx and snaps X to (int)(74% of the
                // width), the exact value asserted.
                GameController.Move(key, false);
                GameController.Update();
            }

            Assert.AreEqual((int)(FormResolution.Width * 0.74), GameController.Player.GetPosition().X);
        }

        [Test]
        public void CheckIcePlatformMovement()
        {
            GameController.Init(FormResolution, 1700);
            Player Player = GameController.Player;
            
            PointF position = new PointF(Player.GetPosition().X, (int)(Player.GetPosition().Y * 1.2));
            GameController.AddPlatform(position, "ice");
            Platform platform = GameController.Platforms[GameController.Platforms.Count - 1];
            var firstValue = platform.GetPosition().X;

            // One update shifts ice by 1% of the width, truncated, e.g. 4 on a 499-wide form, so X
            // changes whichever way it moves.
            for (int i = 0; i < 1; i++)
                GameController.Update();

            Assert.AreNotEqual(firstValue, platform.GetPosition().X);
        }
            [Test]
        public void PlatformsScrollUp()
        {
            GameController.Init(FormResolution, 1700);
            // Grass does not slide, so only MoveCamera changes this platform's position.
            GameController.AddPlatform(new PointF(0, FormResolution.Height), "grass");
            Platform platform = GameController.Platforms[GameController.Platforms.Count - 1];
            float firstY = platform.GetPosition().Y;

            // The bird starts below the camera line, so each update pulls the shaft up.
            GameController.Update();

            Assert.Less(platform.GetPosition().Y, firstY);
        }

        [Test]
        public void OnlyTheThreePlatformKindsExist()
        {
            new Platform(new PointF(0, 0), new Size(10, 10), "ice");
            new Platform(new PointF(0, 0), new Size(10, 10), "grass");
            new Platform(new PointF(0, 0), new Size(10, 10), "cloud");
            // Any other kind throws from the Platform constructor.
            Assert.Throws<System.ArgumentException>(() => new Platform(new PointF(0, 0), new Size(10, 10), "stone"));
        }

        [Test]
        public void GameOverKeepsOnlyAHigherScore()
        {
            string stats = Application.StartupPath + "\\playerstats.txt";
            System.IO.File.WriteAllText(stats, "5\n");
            try
            {
                GameController.Init(FormResolution, 1700);
                GameController.Score = 3;
                // Reset calls UpdateHighscore first, so 3 against a stored 5 leaves the file,
                // while 8 later rewrites it; Reset also stops the generation timer Init started.
                GameController.Reset();
                Assert.AreEqual("5", System.IO.File.ReadAllLines(stats)[0]);

                GameController.Init(FormResolution, 1700);
                GameController.Score = 8;
                GameController.Reset();
                Assert.AreEqual("8", System.IO.File.ReadAllLines(stats)[0]);
            }
            finally
            {
                // The game keeps the file in Application.StartupPath, the test host's folder under
                // dotnet test, so each test writes its own and removes it.
                System.IO.File.Delete(stats);
            }
        }

        [Test]
        public void MenuShowsTheHighscore()
        {
            string stats = Application.StartupPath + "\\playerstats.txt";
            System.IO.File.WriteAllText(stats, "12\n");
            try
            {
                using (Form2 menu = new Form2())
                {
                    // Showing and refreshing raises Paint, whose handler reads the stats file into
                    // the label; ReadLine drops the newline, so the text is exactly 12.
                    menu.Show();
                    menu.Refresh();
                    Application.DoEvents();
                    // Single also asserts the menu has exactly one label and one button.
                    Assert.That(menu.Controls.OfType<Label>().Single().Text, Is.EqualTo("12"));
                    Assert.That(menu.Controls.OfType<Button>().Single().Text, Is.EqualTo("play"));
                }
            }
            finally
            {
                // The game keeps the file in Application.StartupPath, the test host's folder under
                // dotnet test, so each test writes its own and removes it.
                System.IO.File.Delete(stats);
            }
        }
    }
}
