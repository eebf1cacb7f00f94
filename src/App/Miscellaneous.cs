using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace App
{
    public static class Miscellaneous
    {
        private const string Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Random letters and digits.
        /// </summary>
        public static string RandomString(int length)
        {
            var result = new StringBuilder(length);
            for (var i = 0; i < length; i++)
                result.Append(Chars[UnityEngine.Random.Range(0, Chars.Length)]);
            return result.ToString();
        }

        /// <summary>
        /// The name as shown: names shorter than 3 characters are stored on the server padded with
        /// underscores, which names cannot otherwise hold, so the padding is removed.
        /// </summary>
        public static string CorrectPlayerName(string name)
        {
            return name == null ? string.Empty : name.TrimEnd('_');
        }

        /// <summary>
        /// A Unix time in seconds as a UTC date.
        /// </summary>
        public static DateTime UnixTimestampToDateTime(string timestamp)
        {
            return UnixEpoch.AddSeconds(double.Parse(timestamp, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The date as a Unix time in whole seconds.
        /// </summary>
        public static double ConvertDateTimeToUnixTimestamp(DateTime date)
        {
            return Math.Floor((date.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }

        /// <summary>
        /// The centre of from's rectangle in the local space of to.
        /// </summary>
        public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
        {
            var rect = from.rect;
            var center = new Vector3(rect.x + rect.width / 2, rect.y + rect.height / 2, 0);
            return to.InverseTransformPoint(from.TransformPoint(center));
        }
    }
}
