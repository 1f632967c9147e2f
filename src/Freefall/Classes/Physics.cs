/*
 * Moves the player's Transform each frame and tests it against platforms. CalculatePhysics shifts
 * it sideways by dx, which Player.Move sets, and down by the current gravity while it is above 83%
 * of the form height; FindCollision then checks the bird's bottom-centre point against every
 * platform rectangle.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Freefall.Classes
{
    public class Physics
    {
        public Transform Transform;
        private float CurrentGravity;
        private readonly float StartGravity;
        private readonly float Speed;
        public float dx;
        private Player Player;

        /// <summary>
        /// Create new Physics with gravity
        /// </summary>
        public Physics(Transform transform, float startGravity, Player player)
        {
            Transform = transform;
            
            StartGravity = startGravity;
            CurrentGravity = startGravity;
            Speed = 0.5f;
            dx = 0;

            Player = player;
        }

        /// <summary>
        /// Calculates the pull of the player's gravity, stops the player if he is standing on the surface
        /// </summary>
        public void CalculatePhysics()
        {

            if (dx != 0) Transform.Position.X += dx;

            if (Transform.Position.Y < GameController.FormResolution.Height * 0.83)
            {
                Transform.Position.Y += CurrentGravity;
                if (CurrentGravity != StartGravity) CurrentGravity += Speed;
            }
            
        }


        /// <summary>
        /// Search collisions between player and platforms
        /// </summary>
        public bool FindCollision(List<Platform> platforms)
        {
            for (int i = 0; i < platforms.Count; i++)
            {
                Platform platform = platforms[i];

                // The probe is the bottom middle of the bird: a 60x70 bird at (80,210) tests
                // (110,280), which hits a 150x28 platform at (50,270) since 50≤110≤200 and
                // 270≤280≤298.
                float pointX = Transform.Position.X + Transform.Size.Width / 2;
                float pointY = Transform.Position.Y + Transform.Size.Height;

                float toX = platform.GetPosition().X + platform.GetSize().Width;
                float toY = platform.GetPosition().Y + platform.GetSize().Height;

                if (pointX >= platform.GetPosition().X && pointX <= toX)
                {
                    if(pointY >= platform.GetPosition().Y && pointY <= toY)
                    {
                        // Bounds are inclusive and the first hit returns; an empty list gives
                        // false.
                        if (CurrentGravity > 0) return true;
                    }
                }
            }
            return false;
        }
    }
}
