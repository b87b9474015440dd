using UnityEngine;

namespace SoltaVex.Core
{
    public static class Matrix4x4Extensions
    {
        public static Vector3 GetTranslation(this Matrix4x4 matrix)
        {
            return matrix.GetColumn(3);
        }

        /// <summary>
        /// The length of each axis column. A mirrored axis comes back positive.
        /// </summary>
        public static Vector3 GetScale(this Matrix4x4 matrix)
        {
            return new Vector3(matrix.GetColumn(0).magnitude, matrix.GetColumn(1).magnitude, matrix.GetColumn(2).magnitude);
        }
    }
}
