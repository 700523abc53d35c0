/*
 * Runs a stored procedure by id: it loads the procedure definition, pairs each declared parameter
 * with the caller's value under the same code, and hands the procedure name and the parameter list
 * to the SQL repository.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

/// <summary>
/// 存储过程执行-领域服务
/// </summary>
public class StoreProcedureExecutor : DomainService
{
    private readonly IExecSqlRepository _execSqlRepository;
    private readonly IRepository<StoredProcedure, Guid> _storedProcedureRepository;

    public StoreProcedureExecutor(IExecSqlRepository execSqlRepository, IRepository<StoredProcedure, Guid> storedProcedureRepository)
    {
        _execSqlRepository = execSqlRepository;
        _storedProcedureRepository = storedProcedureRepository;
    }

    public async Task ExecuteAsync(Guid procedureId, Dictionary<string, object> variables)
    {
        var storedProcedure = await _storedProcedureRepository.GetAsync(procedureId);

        List<ParameterEto> parameters = [];

        foreach (var parameter in storedProcedure.Parameters)
        {
            // A code that is missing from variables yields null, so the parameter is still sent,
            // with no value.
            var value = variables.GetOrDefault(parameter.Code);

            // The list follows the definition's parameter order. SortNo and IsOutPut are copied as
            // defined, and variables with no matching code are ignored.
            parameters.Add(new ParameterEto
            {
                Code = parameter.Code,
                DataType = parameter.ParameterType,
                Value = value,
                IsOutPut = parameter.IsOutPut,
                SortNo = parameter.SortNo
            });
        }


        await _execSqlRepository.ExecStoredProcedure(storedProcedure.Name, parameters);
    }
}
