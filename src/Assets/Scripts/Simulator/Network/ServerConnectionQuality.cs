/*
 * Tracks round-trip timing between this client and the server so the game can show a lag readout
 * and classify the link as Okay, Slow, Bad or Critical. After Start, each Update sends a quality
 * request at most once every 250 ms, re-estimates the server-client clock offset and recomputes
 * lag statistics from a 24-slot ring buffer. NotifyUpdateFromNetwork fills that buffer as
 * responses arrive and records when the last one came in. The quality level depends only on how
 * long ago that last response arrived. GetLagInfo turns the statistics into a one-line string.
 */
using log4net;
using System;
using System.Text;

namespace Assets.Scripts.Simulator.Network
{
    // this class assumes ntp syncrhonised system clocks

    public class ServerConnectionQuality
    {
        private static ILog logger = LogManager.GetLogger(typeof(ServerConnectionQuality));

        private readonly ServerConnection connection;

        /// <summary>
        /// Used in Update as the minimum gap between quality requests: 2,500,000 ticks.
        /// </summary>
        private static readonly long tickFreq = TimeSpan.TicksPerSecond/4; // ticks per 250ms

        private long currentReference;
        /// <summary>
        /// Starts at 0, so the first Update after Start sends a request at once.
        /// </summary>
        private long lastRequest;

        /// <summary>
        /// Mean of the per-entry offset estimates in milliseconds; predictServerClientOffset
        /// rewrites it each time a request is sent.
        /// </summary>
        private long ServerClientOffset;

        /// <summary>
        /// Members are ordered by rising time since the last response, matching the threshold
        /// checks in GetCurrentQuality.
        /// </summary>
        public enum QualityType
        {
            Okay,
            Slow,
            Bad,
            Critical
        }


        public QualityType CurrentQualityType { get; private set; }

        /// <summary>
        /// Callers pass all three times in ticks; the constructor stores them in milliseconds, so
        /// every figure derived from the log is in ms.
        /// </summary>
        public class LagEntry
        {
            public long sendTime, serverTime, recievedTime;

            public LagEntry( long sendTime, long serverTime, long recievedTime )
            {
                this.sendTime = sendTime / TimeSpan.TicksPerMillisecond;
                this.serverTime = serverTime / TimeSpan.TicksPerMillisecond;
                this.recievedTime = recievedTime / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// Set only by Start; until then Update and GetLagInfo return without doing anything.
        /// </summary>
        bool IsStarted;

        /// <summary>
        /// Holds the 24 most recent responses; slots stay null until first written, and every
        /// statistic skips null slots.
        /// </summary>
        LagEntry[] responseLog = new LagEntry[12 * 2];
        /// <summary>
        /// Counts every response ever logged and is never wrapped itself; readers reduce it with
        /// mod to find a slot.
        /// </summary>
        int responseLogPtr;

        /// <summary>
        /// Goes up once per request and down once per response.
        /// </summary>
        int outstandingResponses;

        public ServerConnectionQuality( ServerConnection connection )
        {
            this.connection = connection;

            // On synchronisation the in-flight request count is reset to zero.
            this.connection.OnSynchronised += () =>
            {
                this.outstandingResponses = 0;
            };
        }

        /// <summary>
        /// Order matters: the offset estimate uses only responses already logged, and lag and
        /// quality are recomputed on every call, not just when a request goes out.
        /// </summary>
        public void Update()
        {
            if ( !IsStarted )
                return;

            long now = DateTime.UtcNow.Ticks;

            // Example: a request at tick T means the next one is sent only once now exceeds T +
            // 2,500,000, more than 250 ms later.
            if ( lastRequest + tickFreq < now )
            {
                lastRequest = now;

                connection.RequestConnectionQuality();

                predictServerClientOffset();

                outstandingResponses++;
            }

            UpdateLagInfo();

            CurrentQualityType = GetCurrentQuality();
        }

        /// <summary>
        /// Thresholds are tested from largest to smallest so the first match wins. Example: 5 s of
        /// silence fails the 12 s test but passes the 4 s test, giving Bad. The comparisons are
        /// strict, so exactly 2 s is still Okay.
        /// </summary>
        private QualityType GetCurrentQuality()
        {
            var secondsSinceLastResponse = (DateTime.UtcNow - lastResponseTime).TotalSeconds;

            if ( secondsSinceLastResponse > CriticalResponseThreshold )
            {
                return QualityType.Critical;
            }

            if ( secondsSinceLastResponse > BadResponseThreshold )
            {
                return QualityType.Bad;
            }

            if ( secondsSinceLastResponse > SlowResponseThreshold )
            {
                return QualityType.Slow;
            }

            return QualityType.Okay;
        }

        const int InterruptThresholdResponses = 5;
        /// <summary>
        /// Reset by Start and by each response; GetCurrentQuality measures silence from this time.
        /// </summary>
        DateTime lastResponseTime;
        const double CriticalResponseThreshold = 12;
        const double BadResponseThreshold = 4;
        const double SlowResponseThreshold = 2;

        bool isSlow;
        bool isCriticalSlow;

        /// <summary>
        /// Subscribed to ServerConnection.OnConnectionQualityUpdate, with request and response
        /// times in ticks. Example: the 25th response (counter 24) lands in slot 0 and overwrites
        /// the oldest entry.
        /// </summary>
        public void NotifyUpdateFromNetwork( long requestTime, long responseTime )
        {
            responseLog[mod( responseLogPtr++, responseLog.Length )] = new LagEntry( requestTime, responseTime, DateTime.UtcNow.Ticks );

            this.outstandingResponses--;
            this.lastResponseTime = DateTime.UtcNow;
        }

        public void Start()
        {
            IsStarted = true;
            lastResponseTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Each entry gives ((server - send) + (server - received)) / 2, which assumes equal delay
        /// in each direction. Example: send 1000, server 1600, received 1200 gives (600 + 400) / 2
        /// = 500 ms. With no entries the offset is 0.
        /// </summary>
        private void predictServerClientOffset()
        {
            long sum = 0;
            int count = 0;

            for ( int i = 0; i < responseLog.Length; i++ )
            {
                var val = responseLog[i];

                if ( val == null )
                    continue;

                count++;

                // Integer division truncates each entry's estimate before it is added to the sum.
                sum += ( val.serverTime - val.sendTime + val.serverTime - val.recievedTime ) / 2;
            }

            if ( count > 1 )
            {
                sum /= (long)count;
            }

            ServerClientOffset = sum;
        }

        long rtt, rttMin, rttMax;
        long down, up;

        int count, count400, count1000;

        /// <summary>
        /// Rebuilds every statistic from the whole buffer on each call. With no entries, rttMin
        /// stays at long.MaxValue and the other values stay 0. Up and down include any clock
        /// offset. Example: send 1000, server 1600, received 1200 gives rtt 200, down 600 and up
        /// -400.
        /// </summary>
        private void UpdateLagInfo()
        {
            rtt = 0;
            rttMin = long.MaxValue;
            rttMax = 0;

            down = 0;
            up = 0;

            count = 0;
            count400 = 0;
            count1000 = 0;

            foreach ( var val in responseLog )
            {
                if ( val == null )
                    continue;

                count++;

                var val_rtt = val.recievedTime - val.sendTime;

                rtt += val_rtt;

                rttMax = Math.Max( rttMax, val_rtt );
                rttMin = Math.Min( rttMin, val_rtt );

                down += val.serverTime - val.sendTime;
                up += val.recievedTime - val.serverTime;

                if ( val_rtt > 400 )
                    count400++;

                if ( val_rtt > 1000 )
                    count1000++;
            }

            if ( count > 1 )
            {
                rtt /= count;
                up /= count;
                down /= count;
            }

            // Any logged round trip over 1000 ms marks the link critically slow. Otherwise more
            // than five over 400 ms marks it slow: six entries at 500 ms is slow, but five is not.
            if ( count1000 > 0 )
            {
                isSlow = true;
                isCriticalSlow = true;
            }
            else if ( count400 > 5 )
            {
                isSlow = true;
                isCriticalSlow = false;
            }
            else
            {
                isSlow = false;
                isCriticalSlow = false;
            }
        }

        /// <summary>
        /// Current RTT is shown only when more than one response is logged. The averages, min and
        /// max are those left by the last UpdateLagInfo call.
        /// </summary>
        public string GetLagInfo()
        {
            if ( !IsStarted )
                return string.Empty;

            var builder = new StringBuilder();

            if ( count > 1 )
            {
                builder.Append( "RTTCur: " );

                // Steps back one from the write counter to reach the newest entry; when the
                // counter is 0 this gives slot 23.
                int lastIndex = mod ( responseLogPtr - 1, responseLog.Length );

                var curEntry = responseLog[mod( lastIndex, responseLog.Length )];

                long curRTT = curEntry.recievedTime - curEntry.sendTime;

                builder.Append( curRTT );
            }

            builder.Append( " RTT: " );
            builder.Append( rtt );

            builder.Append( " RTTMin: " );
            builder.Append( rttMin );

            builder.Append( " RTTMax " );
            builder.Append( rttMax );

            builder.Append( " UP: " );
            builder.Append( up );

            builder.Append( " DOWN " );
            builder.Append( down );

            if ( isCriticalSlow )
            {
                builder.Append( " Lag! " );
            }
            else if ( isSlow )
            {
                builder.Append( " Slow! " );
            }

            return builder.ToString();
        }

        /// <summary>
        /// The C# % operator keeps the sign of x, so negative results are shifted up. Example:
        /// mod(-1, 24) gives -1 + 24 = 23.
        /// </summary>
        private int mod( int x, int m )
        {
            var r = x % m;
            return r >= 0 ? r : r + m;
        }
    }
}
