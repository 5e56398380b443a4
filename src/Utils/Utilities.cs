#region Using Statments
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
#endregion



namespace Blocks.Utils
{
    /// <summary>
    /// A utility library
    /// </summary>
    public class Utilities
    {
        #region Methods
        /// <summary>
        /// Generic method to update rich presence when clients are first
        /// starting game.
        /// </summary>
        public static void SetPresenceStartingGame()
        { 
            // set the status
            foreach (SignedInGamer s in Gamer.SignedInGamers)
            {
                s.Presence.PresenceMode = GamerPresenceMode.StartingGame;
            }
        }

        /// <summary>
        /// Generic method to update rich presence when the user
        /// is on a menu.
        /// </summary>
        public static void SetPresenceMenu()
        {
            // set the status
            foreach (SignedInGamer s in Gamer.SignedInGamers)
            {
                s.Presence.PresenceMode = GamerPresenceMode.AtMenu;
            }

        }

        /// <summary>
        /// Generic method to update rich presence when the user
        /// can choose or is currently playing a level.
        /// </summary>
        /// <param name="levelNumberToDisplay">The level number to show on their dashboard</param>
        public static void SetPresenceLevel(int levelNumberToDisplay)
        {
            // set the status
            foreach (SignedInGamer s in Gamer.SignedInGamers)
            {
                // Levels 5 and below show tutorial mode with no number; only higher levels set a
                // presence value.
                if (levelNumberToDisplay <= 5)
                {
                    s.Presence.PresenceMode = GamerPresenceMode.TutorialMode;
                }
                else
                {
                    s.Presence.PresenceMode = GamerPresenceMode.Level;
                    s.Presence.PresenceValue = levelNumberToDisplay;
                }
            }
        }

        /// <summary>
        /// Centers on the screen the given rectangle
        /// </summary>
        /// <param name="rect">Rectangle: The rectangle to center</param>
        /// <param name="centerX">bool: TRUE to center- FALSE to ignore</param>
        /// <param name="centerY">bool: TRUE to center- FALSE to ignore</param>
        /// <returns>Rectangle: Centered result</returns>
        public static Rectangle CenterRectangle(Rectangle rect, bool centerX, bool centerY)
        {
            if (centerX)
            {
                // Integer division of an odd width drops half a pixel, e.g. width 101 at center
                // 640 gives X 590.
                rect.X = (int)Blocks.ScreenCenter.X - rect.Width / 2;
            }
            if (centerY)
            {
                rect.Y = (int)Blocks.ScreenCenter.Y - rect.Height / 2;
            }
            return rect;
        }

        /// <summary>
        /// Takes an absolute position Rectangle from outside the title safe area
        /// and squishes it into inside the title safe area
        /// </summary>
        /// <param name="rect">Recangle: Rectangle to make safe</param>
        /// <param name="relative">Rectangle is relative to its given viewport</param>
        /// <returns>Rectangle: title safe result</returns>
        public static Rectangle MakeTitleSafe(Rectangle rect, bool relative)
        {
            // When relative, the rectangle's own X and Y are added back after snapping to the safe
            // edge.
            int xOffset = relative ? rect.X : 0;
            int yOffset = relative ? rect.Y : 0;

            //check each edge for safety
            if (rect.X < Blocks.TitleSafeArea.X)
            {
                rect.X = Blocks.TitleSafeArea.X + xOffset;
            }

            if (rect.Y < Blocks.TitleSafeArea.Y)
            {
                rect.Y = Blocks.TitleSafeArea.Y + yOffset;
            }

            // Right and bottom are checked after left and top, so a rectangle larger than the safe
            // area ends up aligned to the right or bottom edge and spills past the left or top.
            if (rect.Right > Blocks.TitleSafeArea.Right)
            {
                rect.X = Blocks.TitleSafeArea.Right - rect.Width;
            }

            if (rect.Bottom > Blocks.TitleSafeArea.Bottom)
            {
                rect.Y = Blocks.TitleSafeArea.Bottom - rect.Height;
            }
            return rect;
        }

        /// <summary>
        /// Ensures that the bounding box gets stored in "normalized" form: with the minimum values
        /// in X, Y, and Z less than or equal to the maximum values in X, Y, and Z.
        /// </summary>
        /// <param name="box"> BoundingBox: Box to normalize </param>
        /// <returns> BoundingBox: Normalized box </returns>
        public static BoundingBox NormalizeBox(BoundingBox box)
        {
            // Each axis is swapped independently, so a box inverted on one axis only is fixed on
            // that axis alone.
            if (box.Min.X > box.Max.X)
            {
                float temp = box.Min.X;
                box.Min.X = box.Max.X;
                box.Max.X = temp;
            }
            if (box.Min.Y > box.Max.Y)
            {
                float temp = box.Min.Y;
                box.Min.Y = box.Max.Y;
                box.Max.Y = temp;
            }
            if (box.Min.Z > box.Max.Z)
            {
                float temp = box.Min.Z;
                box.Min.Z = box.Max.Z;
                box.Max.Z = temp;
            }

            return box;
        }

        /// <summary>
        /// Checks if a point is within a bounding box
        /// </summary>
        /// <param name="point"> Vector3: point to check </param>
        /// <param name="box"> BoundingBox: box to test </param>
        /// <returns> bool: if the point is inside the box </returns>
        public static bool PointBoxIntersect(Vector3 point, BoundingBox box)
        {
            // Bounds are inclusive: a point on a face counts as inside.
            return (point.X >= box.Min.X && point.X <= box.Max.X)
                && (point.Y >= box.Min.Y && point.Y <= box.Max.Y)
                && (point.Z >= box.Min.Z && point.Z <= box.Max.Z);
        }

        /// <summary>
        /// This function will calculate the angle by which the transformation was made to
        /// obtain the given rotation matrix.
        /// </summary>
        /// <param name="rotationMatrix"> Matrix: Rotation matrix to analyze </param>
        /// <returns> float: Angle of rotation type in the matrix</returns>
        public static float GetAngleOfRotationMatrix(Matrix rotationMatrix)
        {
            // M11 near 1 means no rotation; returning early also avoids a zero denominator below.
            if (Math.Abs(1 - rotationMatrix.M11) < 0.00001)
                return 0;
            float angle = (float)Math.Acos(rotationMatrix.M11);
            // Divides one component of the rotation axis by its length, giving +1 or -1, so the
            // acos result gains a sign.
            float sign = (rotationMatrix.M21 - rotationMatrix.M12) /
              (float) (Math.Sqrt(Math.Pow(rotationMatrix.M32 - rotationMatrix.M23, 2) +
              Math.Pow(rotationMatrix.M13 - rotationMatrix.M31, 2) +
              Math.Pow(rotationMatrix.M21 - rotationMatrix.M12, 2)));
            return angle * sign;
        }

        /// <summary>
        /// Converts an integer into a string and dumps it into a string builder. Note that
        /// the length of the string builder can be anything >= 0 and it will determine
        /// how many digits are output. Note also that this algorithm is not tested for
        /// signed numbers, or ones >10 digits.
        /// </summary>
        /// <param name="stringBuilder">StringBuilder: String to add digits</param>
        /// <param name="number">int: number to transform</param>
        /// <returns>StringBuilder: stringBuilder with new digits appended</returns>
        public static StringBuilder IntToString(StringBuilder stringBuilder, int number)
        {
            // The builder's current length sets the digit count; e.g. length 3 gives divider 100,
            // so 42 writes "042".
            int divider = (int)Math.Pow(10, stringBuilder.Length - 1);
            int digit = 0;

            for (int i = 0; i < stringBuilder.Length; i++)
            {
                // A number with more digits than the length leaves a first digit above 9, which is
                // not a digit character.
                digit = number / divider;
                number %= divider;
                divider /= 10;
                // To convert a digit into a character, we simply add the 
                // character code of '0' (48) to the value of the digit, forming
                // char between 0 - 9
                stringBuilder[i] = (char)(digit + '0');
            }

            return stringBuilder;
        }

        /// <summary>
        /// This function will convert a number in seconds (passed as a float)
        /// to MM:SS:CC formate.
        /// </summary>
        /// <param name="stringBuilder">StringBuilder: For timer string</param>
        /// <param name="fractionalSeconds">float: Seconds</param>
        /// <returns>StringBuilder: stringBuilder with added time string</returns>
        public static StringBuilder SecondsToString(StringBuilder stringBuilder, float fractionalSeconds)
        {
            // if there's not enough room in the string builder, then just return it as it was
            if (stringBuilder.Length < 8)
            {
                return stringBuilder;
            }

            // Truncated, not rounded; e.g. 75.678 gives 67 centiseconds, 15 seconds, 1 minute,
            // written as "01?15?67".
            int centiseconds = (int)((fractionalSeconds - (int)fractionalSeconds) * 100);
            int seconds = (int)fractionalSeconds % 60;
            // Minutes are capped at 99 so they fit two digits.
            int minutes = Math.Min((int)fractionalSeconds / 60, 99);

            // and fill in the numbers
            // centiseconds
            stringBuilder[stringBuilder.Length - 1] = (char)((centiseconds % 10) + '0');
            stringBuilder[stringBuilder.Length - 2] = (char)((centiseconds / 10) + '0');

            // seconds
            stringBuilder[stringBuilder.Length - 4] = (char)((seconds % 10) + '0');
            stringBuilder[stringBuilder.Length - 5] = (char)((seconds / 10) + '0');

            // minutes
            stringBuilder[stringBuilder.Length - 7] = (char)((minutes % 10) + '0');
            stringBuilder[stringBuilder.Length - 8] = (char)((minutes / 10) + '0');

            return stringBuilder;
        }

        /// <summary>
        /// Rounds a number to the value's nearest multiple of 5
        /// </summary>
        /// <param name="num">Number to round</param>
        /// <returns>Rounded number</returns>
        public static float Round5(float num)
        {
            // Math.Round uses banker's rounding, so 12.5 divides to 2.5, rounds to 2, and returns
            // 10.
            return ((float)Math.Round(num / 5.0f)) * 5.0f;
        }
        #endregion
    }
}
