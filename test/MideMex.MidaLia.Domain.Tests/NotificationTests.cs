/*
 * Exercises NotificationManager and the local event bus. Sending stores the notification and one
 * recipient row for each comma-separated receiver id, and sends through the template's enabled
 * providers, writing one log row per send. A receiver can then mark the notification read. Sending
 * also works when the template's extra properties hold JSON, and a failing send is retried on a
 * growing delay. The helpers store a template with only the System provider on or off, and fetch
 * the logs of a notification.
 */
using System.Diagnostics;
using System.Text.Json;
using MideMex.MidaLia.BusinessDefinitions.Notifications;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Xunit;

namespace MideMex.MidaLia;

public class NotificationTests : MidaLiaTestBase
{
    private async Task<Guid> TemplateAsync(bool systemEnabled)
    {
        var template = new NotificationTemplate { Name = "审批", TitleFormula = "标题", ContentFormula = "内容" };
        // The map names only the System provider, so passing false leaves the template with no
        // enabled provider.
        template.SetEnabledProvider(new() { [NotificationProviderType.System] = systemEnabled });
        return (await GetRequiredService<IRepository<NotificationTemplate, Guid>>().InsertAsync(template)).Id;
    }

    private Task<List<NotificationLog>> LogsAsync(Guid notificationId) =>
        GetRequiredService<IRepository<NotificationLog, Guid>>().GetListAsync(l => l.NotificationId == notificationId);

    [Fact]
    public async Task Send_stores_the_notification_and_its_recipients_sends_it_internally_and_a_receiver_reads_it()
    {
        var (reader, other) = (Guid.NewGuid(), Guid.NewGuid());
        // Receivers is a comma-separated list of user ids, and each id becomes one
        // NotificationRecipient row.
        var notification = new Notification { Subject = "待办", Receivers = $"{reader},{other}", TemplateId = await TemplateAsync(true) };
        var manager = GetRequiredService<NotificationManager>();

        await manager.SendNotification(notification);

        var stored = await GetRequiredService<IRepository<Notification, Guid>>().GetAsync(notification.Id);
        Assert.True(stored.IsSend);
        var recipients = GetRequiredService<IRepository<NotificationRecipient, Guid>>();
        var rows = await recipients.GetListAsync(r => r.NotificationId == notification.Id);
        // Both sides are ordered because the rows come back in no fixed order.
        Assert.Equal(new[] { reader, other }.Order(), rows.Select(r => r.UserId).Order());
        Assert.All(rows, r => Assert.False(r.IsRead));
        var log = Assert.Single(await LogsAsync(notification.Id));
        // A successful internal send logs provider "System", response "Success" and zero retries.
        Assert.Equal(("System", true, "Success", 0), (log.ProviderType, log.IsSuccess, log.Response, log.RetryCount));

        // Only the reader's row is marked read and given a ReadTime. A user who is not a recipient
        // makes ReadNotification throw EntityNotFoundException.
        await manager.ReadNotification(notification.Id, reader);
        var read = (await recipients.GetListAsync(r => r.NotificationId == notification.Id)).ToDictionary(r => r.UserId);
        Assert.True(read[reader].IsRead && read[reader].ReadTime != null);
        Assert.False(read[other].IsRead);
        await Assert.ThrowsAsync<EntityNotFoundException>(() => manager.ReadNotification(notification.Id, Guid.NewGuid()));
    }

    [Fact]
    public async Task A_template_without_enabled_providers_sends_nothing()
    {
        var notification = new Notification { Receivers = Guid.NewGuid().ToString(), TemplateId = await TemplateAsync(false) };

        await GetRequiredService<NotificationManager>().SendNotification(notification);

        // The notification is still stored, but IsSend stays false and no log row is written.
        Assert.False((await GetRequiredService<IRepository<Notification, Guid>>().GetAsync(notification.Id)).IsSend);
        Assert.Empty(await LogsAsync(notification.Id));
    }

    [Fact]
    public async Task A_template_whose_extra_properties_come_back_as_stored_json_still_sends_to_its_providers_and_receiver()
    {
        var templates = GetRequiredService<IRepository<NotificationTemplate, Guid>>();
        var template = await templates.GetAsync(await TemplateAsync(true));
        var receiver = new FullSysOperator { Users = { [Guid.NewGuid()] = "张三" } };
        // As ABP's database store reads extra properties back: objects as JsonElement (or JSON text).
        template.ExtraProperties[NotificationTemplateExtensions.EnabledProviderPropertyName] = JsonSerializer.SerializeToElement(template.GetEnabledProvider());
        template.ExtraProperties["Receiver"] = JsonSerializer.Serialize(receiver);
        await templates.UpdateAsync(template);
        var notification = new Notification { Receivers = Guid.NewGuid().ToString(), TemplateId = template.Id };

        await GetRequiredService<NotificationManager>().SendNotification(notification);

        Assert.True(Assert.Single(await LogsAsync(notification.Id)).IsSuccess);
        Assert.Equal(receiver.Users, template.GetReceiver().Users);
    }

    [Fact]
    public async Task A_failing_send_is_retried_three_times_then_logged_as_failed_and_a_later_success_is_logged()
    {
        var bus = GetRequiredService<ILocalEventBus>();
        var templateId = await TemplateAsync(true);
        // Not stored: the internal sender finds no notification on each of the four tries (200, 400, 800 ms apart).
        var missing = new Notification { TemplateId = templateId };
        var watch = Stopwatch.StartNew();

        await bus.PublishAsync(missing);

        // The waits add up to 200 + 400 + 800 = 1400 ms, so the elapsed time shows that all three
        // retries ran.
        Assert.True(watch.ElapsedMilliseconds >= 1400);
        var failed = Assert.Single(await LogsAsync(missing.Id));
        // The failed attempt leaves one log row with RetryCount 3, not one row per try, and its
        // response names the missing Notification type.
        Assert.Equal((false, 3), (failed.IsSuccess, failed.RetryCount));
        Assert.Contains(nameof(Notification), failed.Response);

        // Stored while the handler waits to retry: a later try succeeds.
        var late = new Notification { TemplateId = templateId };
        // The id is set before publishing, so the handler and the delayed insert refer to the same
        // row.
        EntityIdSetter.Set(late, Guid.NewGuid());
        // The insert lands at about 300 ms, after the first try and the 200 ms retry have missed,
        // so the try at about 600 ms finds the row.
        var store = Task.Delay(300).ContinueWith(_ => GetRequiredService<IRepository<Notification, Guid>>().InsertAsync(late)).Unwrap();
        await bus.PublishAsync(late);
        await store;
        Assert.True(Assert.Single(await LogsAsync(late.Id)).IsSuccess);
        // The published instance itself reports IsSend once the handler succeeds.
        Assert.True(late.IsSend);
    }
}
