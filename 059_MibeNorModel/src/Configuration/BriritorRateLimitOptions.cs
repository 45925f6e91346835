#region Using directives

using MibeNor.Model.Configuration;

#endregion Using directives

namespace MibeNor.Model.Configuration
{
    /// <summary>
    /// Specifies the options to configure the Rate Limiter for incoming requests.
    /// </summary>
    public class BriritorRateLimitOptions
    {
        /// <summary>
        /// Gets the default name for the configuration section. This option is used in checking whether configuration is applicable for this object initialization
        /// </summary>
        public const string DefaultConfigurationSectionName = "BriritorRateLimitConfig";

        /// <summary>
        /// Gets or sets a value whether to turn on Rate Limiter or not.Default: false
        /// </summary>
        public bool EnableRateLimiting { get; set; } = false;

        /// <summary>
        /// Gets or sets how rate limits are applied to requests. Values can be:   
        /// - <see cref="BriritorRateLimitOptions.SlidingWindow"/>: Limits requests in a rolling time window, enforcing a maximum number of requests.
        /// - <see cref="BriritorRateLimitOptions.Concurrency"/>: Limits the number of simultaneous requests, queuing additional requests until capacity is available.
        /// - <see cref="BriritorRateLimitOptions.TokenBucket"/>: Uses tokens for request processing, with tokens replenishing at a fixed rate.
        /// </summary>
        public string Policy { get; set; } = SlidingWindow;

        /// <summary>
        /// Gets or sets options for the SlidingWindow rate limiter
        /// </summary>
        public AlfaSlidingWindowRateLimiterOptions SlidingWindowOptions { get; set; } = new AlfaSlidingWindowRateLimiterOptions();

        /// <summary>
        /// Gets or sets options for the Concurrency rate limiter
        /// </summary>
        public AlfaConcurrencyRateLimiterOptions ConcurrencyOptions { get; set; } = new AlfaConcurrencyRateLimiterOptions();

        /// <summary>
        /// Gets or sets options for the TokenBucket rate limiter
        /// </summary>
        public AlfaTokenBucketRateLimiterOptions TokenBucketOptions { get; set; } = new AlfaTokenBucketRateLimiterOptions();

        /// <summary>
        /// Name of the policy limiting requests in a rolling time window
        /// </summary>
        public const string SlidingWindow = "SlidingWindow";
        /// <summary>
        /// Name of the policy limiting the number of requests processed at the same time
        /// </summary>
        public const string Concurrency = "Concurrency";
        /// <summary>
        /// Name of the policy using tokens replenished at a fixed rate
        /// </summary>
        public const string TokenBucket = "TokenBucket";
    }

    /// <summary>
    /// Specifies the parameters for the SlidingWindow rate limiter
    /// </summary>
    public class AlfaSlidingWindowRateLimiterOptions
    {
        /// <summary>
        /// Gets or sets the maximum number of requests allowed within the specified window.
        /// </summary>
        public int PermitLimit { get; set; } = 100;
        /// <summary>
        /// Gets or sets the specifies the duration in seconds of the time window. For example, if the window is 20 seconds with 100 permissions, the server accepts 100 requests every 20 seconds
        /// </summary>
        public int Window { get; set; } = 30;
        /// <summary>
        /// Gets or sets the number of segments into which the window is divided to increasing the accuracy of the limit application 
        /// </summary>
        public int SegmentsPerWindow { get; set; } = 3;
        /// <summary>
        /// Gets or sets the maximum number of queued requests allowed when the rate limit is reached. Additional requests are rejected.
        /// </summary>
        public int QueueLimit { get; set; } = 10;
    }

    /// <summary>
    /// Specifies the parameters for the Concurrency rate limiter
    /// </summary>
    public class AlfaConcurrencyRateLimiterOptions
    {
        /// <summary>
        /// Gets or sets the maximum number of requests allowed to be processed at the same time.
        /// </summary>
        public int PermitLimit { get; set; }
        /// <summary>
        /// Gets or sets the maximum number of queued requests allowed when the rate limit is reached. Additional requests are rejected.
        /// </summary>
        public int QueueLimit { get; set; }
    }

    /// <summary>
    /// Specifies the parameters for the TokenBucket rate limiter
    /// </summary>
    public class AlfaTokenBucketRateLimiterOptions
    {
        /// <summary>
        /// Gets or sets the maximum number of tokens that can be in the bucket at any given time.
        /// </summary>
        public int TokenLimit { get; set; }
        /// <summary>
        /// Gets or sets the time interval after which tokens are replenished.
        /// </summary>
        public int ReplenishmentPeriod { get; set; }
        /// <summary>
        /// Gets or sets the number of tokens added to the bucket after each replenishment interval.
        /// </summary>
        public int TokensPerPeriod { get; set; }
        /// <summary>
        /// Gets or sets the maximum queue size for handling burst requests. Additional requests are rejected.
        /// </summary>
        public int QueueLimit { get; set; }
    }
}
