/*
 * Turns a DataQuery into SQL text paired with a string-keyed value dictionary.
 */
using System.Collections.Generic;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

public interface ISqlGenerator
{
    (string, Dictionary<string, object>) GenerateSql(DataQuery query);
}
