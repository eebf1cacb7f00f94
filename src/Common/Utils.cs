using System;
using UnityEngine;

namespace Common
{
    public static class Utils
    {
        /// <summary>
        /// Height of the UI's virtual screen; its width follows the screen's aspect.
        /// </summary>
        private const float VirtualHeight = 1920f;

        /// <summary>
        /// Squared distance on the floor plane, ignoring height.
        /// </summary>
        public static float PlaneDistSquared(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        public static bool PlaneDistCloser(Vector3 a, Vector3 b, float distance)
        {
            return PlaneDistSquared(a, b) < distance * distance;
        }

        /// <summary>
        /// The point of the line through a and b nearest to point.
        /// </summary>
        public static Vector2 GetProjection(Vector2 point, Vector2 a, Vector2 b)
        {
            var line = b - a;
            if (line.sqrMagnitude == 0)
                return a;
            return a + line * (Vector2.Dot(point - a, line) / line.sqrMagnitude);
        }

        public static Vector2 UIScreenSize => new Vector2(VirtualHeight * Screen.width / Screen.height, VirtualHeight);

        /// <summary>
        /// A screen position in the UI's virtual screen.
        /// </summary>
        public static Vector2 InputToVirtualCoords(Vector3 screenPosition)
        {
            return new Vector2(screenPosition.x, screenPosition.y) * (VirtualHeight / Screen.height);
        }

        /// <summary>
        /// "major.minor.patch"; a missing or non-numeric part counts as 0.
        /// </summary>
        public static Tuple<int, int, int> ParseVersion(string version)
        {
            var parts = version.Split('.');
            int Part(int i) => i < parts.Length && int.TryParse(parts[i], out var value) ? value : 0;
            return Tuple.Create(Part(0), Part(1), Part(2));
        }

        /// <summary>
        /// Whether current is at least lowest, comparing major, then minor, then patch.
        /// </summary>
        public static bool IsVersionPlayable(Tuple<int, int, int> lowest, Tuple<int, int, int> current)
        {
            return ((IComparable)current).CompareTo(lowest) >= 0;
        }
    }
}
