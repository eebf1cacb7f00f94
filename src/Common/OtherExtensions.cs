using System;
using UniRx;

namespace Common
{
    public static class OtherExtensions
    {
        /// <summary>
        /// Makes a TimeSpan awaitable: the await resumes after that much game time.
        /// </summary>
        public static AsyncSubject<long> GetAwaiter(this TimeSpan delay)
        {
            return Observable.Timer(delay).GetAwaiter();
        }
    }
}
