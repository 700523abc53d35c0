/*
 * Tests document numbers built from a stored rule: prefix, date part, zero-padded serial and
 * suffix. Each call raises the stored serial by one, and a serial wider than its length keeps only
 * its last digits.
 */
using MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;
using MideMex.MidaLia.BusinessOperations.DocumentNumbers;
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class DocumentNumberTests : MidaLiaTestBase
{
    [Fact]
    public async Task GetDocNo_gives_prefix_date_padded_serial_and_suffix_and_the_serial_rises()
    {
        var rule = await GetRequiredService<IRepository<DocumentNumber, Guid>>().InsertAsync(new DocumentNumber
        {
            Title = "订单号", Prefix = "SO", Suffix = "-A", CirculationType = CirculationType.Month, SerialNumberLength = 4
        });
        var manager = GetRequiredService<DocumentNumberManager>();

        var first = await manager.GetDocNoAsync(rule.Id);
        var second = await manager.GetDocNoAsync(rule.Id);

        // Month circulation puts year and month into the number, so the expected text is built
        // from the clock at run time.
        var month = DateTime.Now.ToString("yyyyMM");
        Assert.Equal($"SO{month}0001-A", first);
        Assert.Equal($"SO{month}0002-A", second);
    }

    [Fact]
    public async Task GetDocNo_keeps_the_last_digits_when_the_serial_outgrows_its_length()
    {
        var rule = await GetRequiredService<IRepository<DocumentNumber, Guid>>().InsertAsync(new DocumentNumber
        {
            Title = "流水号", Prefix = "N", CirculationType = CirculationType.Never, SerialNumberLength = 2,
            CurrentDate = "", CurrentNumber = 123
        });

        // CurrentNumber 123 plus one gives 124. Length 2 keeps only the last two digits, 24. Never
        // circulation adds no date part, so the result is "N24".
        Assert.Equal("N24", await GetRequiredService<DocumentNumberManager>().GetDocNoAsync(rule.Id));
    }
}
