/*
 * Guid-keyed ABP entity for authorization data rows, with only a parameterless constructor.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations
{
    /// <summary>
    /// 授权数据行
    /// </summary>
    public class AuthorizationDataRow : Entity<Guid>
    {
        public AuthorizationDataRow() { }
    }
}
