/*
 * Exposes one shared HttpClient, built lazily on first use, that retries failed requests with
 * exponential backoff over a pooled sockets handler.
 */
using Microsoft.Extensions.Http.Resilience;
using Polly;
using System.Net;

namespace DraleFen.JLectorCfdi.Domain;

public sealed class HttpClientFactory
{
    /// <summary>
    /// The private constructor blocks instances, so the client is reached only through Instance.
    /// </summary>
    private HttpClientFactory()
    {
    }

    /// <summary>
    /// ExecutionAndPublication runs this builder once even when threads race on first access.
    /// </summary>
    private static readonly Lazy<HttpClient> _httpClient = new(()
        =>
    {
        ResiliencePipeline<HttpResponseMessage> retryPipeline
            = new ResiliencePipelineBuilder<HttpResponseMessage>()
                .AddRetry(new HttpRetryStrategyOptions
                {
                    BackoffType = DelayBackoffType.Exponential,
                    MaxRetryAttempts = 3
                })
                .Build();

        // Connections are recycled after 15 minutes, so DNS changes eventually take effect.
        SocketsHttpHandler socketsHandler = new SocketsHttpHandler
        {
            PooledConnectionLifetime = TimeSpan.FromMinutes(15),
            MaxConnectionsPerServer = 300,
            AutomaticDecompression = DecompressionMethods.All
        };

        HttpClient httpClient = new(new ResilienceHandler(retryPipeline)
        {
            InnerHandler = socketsHandler
        })
        {
            // The resilience handler sits inside HttpClient, so this 300-second limit covers all
            // retries together.
            Timeout = TimeSpan.FromSeconds(300),
        };

        return httpClient;
    }, LazyThreadSafetyMode.ExecutionAndPublication);

    public static HttpClient Instance => _httpClient.Value;
}
