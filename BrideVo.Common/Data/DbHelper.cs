/*
 * Groups database helpers: a plain holder for SQL connection settings, plus SQLite time values cut
 * to whole seconds, with 1900-01-01 marking a time that has not yet happened.
 */
using System;

namespace BrideVo.Data
{
    /// <summary>
    /// 資料庫共用定義
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// SQL 資料庫連線資訊
        /// </summary>
        public class SqlInfo
        {
            public string Server { get; set; }
            public string DbName { get; set; }
            public string UserID { get; set; }
            public string Password { get; set; }
            public int Timeout { get; set; }
        }

        public static class SQLite
        {
            /// <summary>
            /// 目前時間（到秒，與資料庫存放的精度一致）
            /// </summary>
            public static DateTime Now
            {
                get
                {
                    var now = DateTime.Now;
                    // Subtracting the sub-second remainder of Ticks drops the fraction, e.g.
                    // 12:00:05.750 becomes 12:00:05.000, so the value matches the second-level
                    // precision of stored times.
                    return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                }
            }

            /// <summary>
            /// 尚未發生的時間
            /// </summary>
            public static readonly DateTime DateTimeDefault = new DateTime(1900, 1, 1);
        }
    }
}
