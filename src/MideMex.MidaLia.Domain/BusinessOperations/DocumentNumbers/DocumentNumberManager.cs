/*
 * Builds the next document number for a stored numbering configuration. It loads the
 * configuration, derives a date segment from its cycle type, then increments or restarts the
 * counter and saves it. The result is prefix + date segment + fixed-width serial + suffix.
 */
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Uow;

namespace MideMex.MidaLia.BusinessOperations.DocumentNumbers;

/// <summary>
/// 单据编号管理器
/// </summary>
public class DocumentNumberManager : DomainService
{
    private readonly IRepository<BusinessDefinitions.DocumentNumbers.DocumentNumber, Guid> _documentNumberRepository;
    public DocumentNumberManager(IRepository<BusinessDefinitions.DocumentNumbers.DocumentNumber, Guid> documentNumberRepository)
    {
        _documentNumberRepository = documentNumberRepository;
    }

    /// <summary>
    /// 获取单号
    /// </summary>
    /// <param name="id">单号配置Id</param>
    /// <returns></returns>
    [UnitOfWork(true)]
    public async Task<string> GetDocNoAsync(Guid id)
    {
        var doc = await _documentNumberRepository.GetAsync(id);
        // Year gives four digits, Month gives year and month (yyyyMM), Day gives yyyyMMdd, and
        // Never or an unknown type gives an empty segment.
        var currentDate = doc.CirculationType switch
        {
            CirculationType.Never => "",
            CirculationType.Year => DateTime.Now.Year+"",
            CirculationType.Month => $"{DateTime.Now:yyyyMM}",
            CirculationType.Day => $"{DateTime.Now:yyyyMMdd}",
            _ => ""
        };
        // The counter restarts at 1 whenever the date segment differs from the stored one. With
        // Never, both are always empty, so the count never restarts.
        if (doc.CurrentDate == currentDate)
        {
            doc.CurrentNumber += 1;
        }
        else
        {
            doc.CurrentNumber = 1;
            doc.CurrentDate = currentDate;
        }
        await _documentNumberRepository.UpdateAsync(doc);
        var docNo = doc.Prefix;
        docNo += currentDate;
        var nextNum = string.Empty;
        // The serial is left-padded to SerialNumberLength, so 7 with length 4 gives "0007".
        if (doc.CurrentNumber.ToString().Length <= doc.SerialNumberLength)
        {
            nextNum = doc.CurrentNumber.ToString().PadLeft(doc.SerialNumberLength, '0');
        }
        else
        {
            // Once the counter has more digits than allowed, only the last SerialNumberLength
            // digits are kept. With counter 1000 and length 3, startIndex is 1 and the serial is
            // "000".
            var str = doc.CurrentNumber.ToString();
            var startIndex = str.Length - doc.SerialNumberLength;
            nextNum = str.Substring(startIndex, str.Length - startIndex);
        }
        docNo += nextNum;
        docNo += doc.Suffix;
        return docNo;
    }

}
