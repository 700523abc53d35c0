/*
 * Document number repository that also generates a document number string for a given config ID.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

public interface IDocumentNumberRepository : IRepository<DocumentNumber, Guid>
{
    Task<string> GenerateDocNoAsync(Guid documentNumberConfigId);
}
