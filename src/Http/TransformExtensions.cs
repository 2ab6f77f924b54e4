/*
 * Debug text helper for engine matrices.
 */
using System.Linq;

namespace Http
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Joins the nine rotation entries row by row, as in "M11, M12, ..., M33"; the fourth row
        /// and column, and so any translation, are not printed. The identity matrix prints as "1,
        /// 0, 0, 0, 1, 0, 0, 0, 1".
        /// </summary>
        public static string ToDebugString(this Geometry.Matrix4x42 matrix)
        {
            return string.Concat(new object[]
            {
                matrix.M11,
                ", ",
                matrix.M12,
                ", ",
                matrix.M13,
                ", ",
                matrix.M21,
                ", ",
                matrix.M22,
                ", ",
                matrix.M23,
                ", ",
                matrix.M31,
                ", ",
                matrix.M32,
                ", ",
                matrix.M33
            });
        }
    }
}
