/*
 * Reacts to a locally published Notification by sending it through every provider its template
 * enables, then writes one log row per provider. HandleEventAsync loads the template, keeps the
 * injected INotificationProvider implementations whose type the template turns on, and runs
 * SendWithRetryAsync for all of them in parallel. It then passes the collected ProviderResult
 * values to LogResultsAsync. Providers receive only the notification Id. Failures inside the
 * handler, such as a missing template, are caught and logged instead of reaching the publisher.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using MideMex.MidaLia.SystemDictionaries.Notifications;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;
public class NotificationSentEventHandler : ILocalEventHandler<Notification>, ITransientDependency
{
    /// <summary>
    /// Holds every registered provider implementation; only those whose ProviderType the template
    /// turns on are used.
    /// </summary>
    private readonly IEnumerable<INotificationProvider> _providers;
    private readonly IRepository<NotificationLog, Guid> _logRepository;
    private readonly ILogger<Notification> _logger;
    private readonly IRepository<NotificationTemplate, Guid> _notificationTemplateRepository;

    public NotificationSentEventHandler(IEnumerable<INotificationProvider> providers,
           IRepository<NotificationLog, Guid> logRepository,
           ILogger<Notification> logger, IRepository<NotificationTemplate, Guid> notificationTemplateRepository)
    {
        _providers = providers;
        _logRepository = logRepository;
        _logger = logger;
        _notificationTemplateRepository = notificationTemplateRepository;
    }

    public async Task HandleEventAsync(Notification eventData)
    {
        try
        {
            var notificationTemplate = await _notificationTemplateRepository.GetAsync(eventData.TemplateId);
            // Only entries set to true count. A template without the EnabledProvider property
            // yields an empty map, so no provider is used.
            var enabledProviderTypes = notificationTemplate.GetEnabledProvider().Where(a => a.Value == true).Select(a => a.Key).ToList();
            var availableProviders = _providers.Where(p => enabledProviderTypes.Contains(p.ProviderType)).ToList();

            // Returning here writes no NotificationLog rows.
            if (!availableProviders.Any())
            {
                _logger.LogWarning("没有启用的消息供应商，通知ID：{NotificationId}", eventData.Id);
                return;
            }

            // 并行发送并处理重试
            var sendTasks = availableProviders
                .Select(provider => SendWithRetryAsync(provider, eventData, 3));

            // Waits for every provider. Each task turns send exceptions into a failed result, so
            // one failing provider does not stop the others from being logged.
            var results = await Task.WhenAll(sendTasks);

            // 记录发送日志
            await LogResultsAsync(eventData.Id, results);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "消息发送处理失败，通知ID：{NotificationId}", eventData.Id);
        }
    }

    private async Task<ProviderResult> SendWithRetryAsync(
       INotificationProvider provider,
       Notification eventData,
       int maxRetries)
    {
        int attempt = 0;
        Exception lastError = null;

        // A maxRetries of 3 allows up to four SendAsync calls. Only a thrown exception triggers a
        // retry. A false return is recorded as it is, with RetryCount equal to the number of
        // failures before it.
        while (attempt <= maxRetries)
        {
            try
            {
                var success = await provider.SendAsync(eventData.Id);
                return new ProviderResult(
                    provider.ProviderType,
                    success,
                    DateTime.UtcNow,
                    RetryCount: attempt);
            }
            catch (Exception ex)
            {
                lastError = ex;
                attempt++;

                if (attempt <= maxRetries)
                {
                    // After the first failure the wait is 200ms, then 400ms, then 800ms. The
                    // fourth failure makes attempt 4, which exceeds maxRetries, so no wait follows
                    // and the loop ends.
                    var delay = CalculateRetryDelay(attempt);
                    _logger.LogWarning(ex, "供应商 {Provider} 发送失败，第 {Attempt} 次重试（延迟 {Delay}ms）",
                        provider.ProviderType, attempt, delay);
                    await Task.Delay(delay);
                }
            }
        }

        _logger.LogError(lastError, "供应商 {Provider} 发送失败，已达最大重试次数 {MaxRetries}",
            provider.ProviderType, maxRetries);
        // Reports RetryCount as maxRetries and uses the last exception's message as the error
        // text.
        return new ProviderResult(
            provider.ProviderType,
            false,
            DateTime.UtcNow,
            lastError?.Message,
            maxRetries);
    }

    /// <summary>
    /// Computes 2^attempt × 100 milliseconds. Attempt is at least 1 when this runs, so the shortest
    /// wait is 200ms.
    /// </summary>
    private int CalculateRetryDelay(int attempt)
    {
        // 指数退避策略：200ms, 400ms, 800ms...
        return (int)Math.Pow(2, attempt) * 100;
    }

    private async Task LogResultsAsync(Guid notificationId,
        IEnumerable<ProviderResult> results)
    {
        // Inserts one row per provider, one after another. Response holds the error message when
        // retries ran out, and the literal Success otherwise, including when the provider returned
        // false.
        foreach (var result in results)
        {
            // 记录发送日志
            await _logRepository.InsertAsync(new NotificationLog
            {
                NotificationId = notificationId,
                ProviderType = result.ProviderType.ToString(),
                SendTime = result.SendTime,
                IsSuccess = result.IsSuccess,
                Response = result.ErrorMessage ?? "Success",
                RetryCount = result.RetryCount
            });
        }
    }

    private record ProviderResult(
        NotificationProviderType ProviderType,
        bool IsSuccess,
        DateTime SendTime,
        string ErrorMessage = null,
        int RetryCount = 0);

}
