/*
 * One platform of kind ice, grass or cloud with its own Transform. The constructor rejects other
 * kinds and gives ice a random starting direction; UpdatePosition applies the camera's vertical
 * offset to every kind and slides ice sideways, turning at bounds derived from the map width.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace Freefall.Classes
{
    public class Platform
    {
        private Transform Transform;
        private string PlatformType;
        private Boolean MoveRight;
        

        /// <summary>
        /// Create new platform
        /// </summary>
        public Platform(PointF position, Size size, string platformType)
        {
            PlatformType = platformType;

            // Any string but the three kinds throws ArgumentException before a Transform exists.
            switch (PlatformType)
            {
                case "ice":
                    {
                        break;
                    }
                case "grass":
                    {
                        break;
                    }
                case "cloud":
                    {
                        break;
                    }
                default:
                    {
                        throw new ArgumentException();
                    }
                    
            }
            if (platformType == "ice")
            {
                MoveRight = true;
                Random rnd = new Random();
                if (rnd.Next(0,2) == 0) MoveRight = false;
            }
                
            Transform = new Transform(position, size);
        }

        /// <summary>
        /// Update platform position
        /// </summary>
        public void UpdatePosition(int offset, int mapWidth)
        {
            Transform.Position.Y += offset;

            if (PlatformType == "ice")
            {
                // mapWidth/490 is integer division: for a 499-wide map it is 1, so ice turns left
                // past 509 and right below -180, moving 4 per step; below 490 the bounds are
                // mapWidth and 0. The test runs before the step, so ice can pass a bound by one
                // step.
                if (Transform.Position.X > mapWidth + 10*(mapWidth/490)) MoveRight = false;
                if (Transform.Position.X < mapWidth-mapWidth-180 * (mapWidth / 490)) MoveRight = true;

                if (MoveRight) Transform.Position.X+=(int)(mapWidth * 0.01);
                else Transform.Position.X-=(int)(mapWidth * 0.01);
            }
            
        }

        public PointF GetPosition()
        {
            return Transform.GetPosition();
        }

        public Size GetSize()
        {
            return Transform.GetSize();
        }
        public string GetPlatformType()
        {
            return PlatformType;
        }
    }
}
