/*
 * Returns an SQL generator chosen by a database type name.
 */
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

public interface ISqlGeneratorFactory
{
    ISqlGenerator Create(string databaseType);
}
