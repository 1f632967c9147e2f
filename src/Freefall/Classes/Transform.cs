using System.Drawing;
using System.Windows.Forms;

namespace Freefall.Classes
{
    public class Transform
    {
        /// <summary>
        /// These are public fields, not properties, so callers can change Position.X and Y in
        /// place; PointF is a struct.
        /// </summary>
        public PointF Position;
        public Size Size;

        /// <summary>
        /// Create new transform
        /// </summary>
        public Transform(PointF position, Size size)
        {
            Position = position;
            Size = size;
        }

        /// <summary>
        /// Get the position of the player on the map
        /// </summary>
        /// <returns>Position</returns>
        public PointF GetPosition()
        {
            // Returns a copy of the struct, so changing the result does not move the object.
            return Position;
        }


        /// <summary>
        /// Get the player's image scale
        /// </summary>
        /// <returns>Size</returns>
        public Size GetSize()
        {
            return Size;
        }
    }
    
}
