/*
 * Builds dictionaries by reflection from the enums in the assembly that holds
 * MidaLiaDomainSharedModule. GetList takes each enum whose namespace contains that module's
 * namespace. Get(string) finds a single enum by type name. Both hand the type to the private
 * Get(Type), which maps the enum and its members to a SysDictionary, using Description attributes
 * where present and names otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace MideMex.MidaLia.BusinessBase.SysDictioneries;

public class SysDictioneryManager: DomainService
{
    public List<SysDictionary> GetList()
    {
        var assembly =
            Assembly
                .GetAssembly(typeof(MidaLiaDomainSharedModule));

        // Contains also matches deeper namespaces below the module's one, so enums in any
        // sub-namespace are listed.
        return assembly.GetTypes().Where(a => a.IsEnum)
            .Where(a => a.Namespace.Contains(typeof(MidaLiaDomainSharedModule).Namespace)).Select(Get).ToList();
    }
    public SysDictionary Get(string code)
    {
        var assembly =
            Assembly
                .GetAssembly(typeof(MidaLiaDomainSharedModule));

        // Matching is by short type name across every enum in the assembly; the first match wins,
        // and null is returned when none matches.
        var type = assembly.GetTypes().FirstOrDefault(a => a.IsEnum && a.Name == code);
        return type == null ? null : Get(type);
    }
    private SysDictionary Get(Type type)
    {
        var title = type.GetCustomAttribute<DescriptionAttribute>()?.Description ?? type.Name;
        var code = type.Name;
        // The module's namespace is cut out of the enum's namespace. For example, if it were A.B,
        // an enum in A.B.Orders would get the namespace .Orders.
        var nameSpace = type.Namespace.Replace(typeof(MidaLiaDomainSharedModule).Namespace, "");
        var sysDictionary = new SysDictionary(title, code, nameSpace);
        
        // The public static fields of an enum are exactly its members. Each boxed value goes
        // through Convert.ToInt32 to become ItemValue.
        var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);
        foreach (var field in fields)
        {
            var desc = field.GetCustomAttribute<DescriptionAttribute>();
            sysDictionary.SysDictionaryItems.Add(new SysDictionaryItem()
            {
                ItemTitle = desc?.Description ?? field.Name,
                ItemCode =field.Name,
                ItemValue = Convert.ToInt32(field.GetValue(null))
            });
        }

        return sysDictionary;
    }
}
