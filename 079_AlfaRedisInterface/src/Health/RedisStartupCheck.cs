/*
 * Probes Redis once, while being constructed, by connecting with the configured options and
 * recording whether that connection succeeded. IsConnected then reports this single snapshot and
 * never re-checks.
 */
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core.Configuration;

namespace AlfaRedisInterface.Health
{
    public class RedisStartupCheck
    {
        private volatile bool _isConnected;

        private RedisConfiguration _redisConfiguration;

        public RedisStartupCheck(RedisConfiguration redisConfiguration)
        {
            _redisConfiguration = redisConfiguration;
            checkRedisStarted();
        }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        private void checkRedisStarted()
        {
            // The multiplexer is disposed straight after the check, so only the boolean outlives
            // this probe.
            using (ConnectionMultiplexer muxer = ConnectionMultiplexer.Connect(_redisConfiguration.ConfigurationOptions))
            {
                _isConnected = muxer.IsConnected;
            }
        }
    }
}
