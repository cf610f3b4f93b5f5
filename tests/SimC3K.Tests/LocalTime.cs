using System;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>
    /// The archive moves no earlier than 03:00 local time: before that hour a test runs in a time
    /// zone where the day is further on.
    /// </summary>
    internal sealed class LocalTime : IDisposable
    {
        private readonly string _zone = Environment.GetEnvironmentVariable("TZ");

        private LocalTime()
        {
            if (DateTime.Now.Hour >= 3 && DateTime.Now.Hour < 23) return;
            var hours = 12 - DateTime.UtcNow.Hour;
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (hours > 0 ? "-" : "+") + Math.Abs(hours));
            TimeZoneInfo.ClearCachedData();
        }

        public static LocalTime AfterThreeInTheMorning() => new LocalTime();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TZ", _zone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
