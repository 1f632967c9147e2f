using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Freefall.Classes
{
    public class Player
    {
        private Physics Physics;
        private Transform Transform;
        private bool CollideFound;

        /// <summary>
        /// Crate player with transform and physics
        /// </summary>
        public Player(Transform transform, Physics physics)
        {
            // Player and Physics share one Transform object, so physics moves are seen by
            // GetPosition.
            Transform = transform;
            Physics = physics;
            transform = Physics.Transform;
        }

        /// <summary>
        /// Update player pisition with offset in every game refresh  
        /// </summary>
        public void UpdatePosition(int offset)
        {
            Physics.Transform.Position.Y += offset;
        }

        /// <summary>
        /// Move player with offset in every game update using Keyboard
        /// </summary>
        public void Move(KeyEventArgs e, bool stop, int dX, int rightBorder)
        {
            Keys key = e.KeyCode;
            // Any key-up, or pressing into a side limit (3% or 73% of the width), stops movement.
            if (stop || (e.KeyCode == Keys.A && Transform.Position.X <= rightBorder * 0.03) || (e.KeyCode == Keys.D && Transform.Position.X >= rightBorder * 0.73))
            {
                
                Physics.dx = 0;

                // Near a limit the position snaps: to 0 on the left, or to 74% of the width on the
                // right.
                if (Transform.Position.X <= rightBorder * 0.03) Transform.Position.X = 0;
                if (Transform.Position.X >= rightBorder * 0.73) Transform.Position.X = (int)(rightBorder * 0.74);
            }
            else
            {
                // Keys other than A and D leave dx unchanged.
                switch (key)
                {
                    case Keys.A:
                        {
                            Physics.dx = -dX;
                            break;
                        }

                    case Keys.D:
                        {
                            Physics.dx = dX;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Calculate player physics 
        /// </summary>
        public void CalculatePhysics(List<Platform> platforms)
        {
            Physics.CalculatePhysics();
            // The collision flag is replaced on every step and is not latched.
            CollideFound = Physics.FindCollision(platforms);
        }
        
        /// <summary>
        /// Get player position
        /// </summary>
        public PointF GetPosition()
        {
            return Transform.GetPosition();
        }

        /// <summary>
        /// Get player size
        /// </summary>
        public Size GetSize()
        {
            return Transform.GetSize();
        }


        /// <summary>
        /// Get player collisionStatus
        /// </summary>
        public Boolean GetCollisionStatus()
        {
            return CollideFound;
        }
    }
}
