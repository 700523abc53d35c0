/*
 * Turns an external API's JSON response into rows grouped by target data table id, following the
 * API's tree of response maps. MapToDynamicDataAsync parses the JSON once and walks each root map
 * in turn. Each map resolves its path to an object or an array, and every item becomes one
 * DynamicData row whose fields come from a JSON path, a constant or a system function. A row's
 * "Id" is written into the shared context dictionary and passed down as the parent key, so child
 * rows are built right after their parent and can carry its key.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;
using MideMex.MidaLia.DataInteractionCenters;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Volo.Abp.Domain.Services;
using Volo.Abp.Users;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;
using System.Threading.Tasks;

public class ExternalDataMapper : DomainService
{
    private readonly ICurrentUser _currentUser;
    
    public ExternalDataMapper(ICurrentUser currentUser)
    {
        _currentUser = currentUser;
    }

    public async Task<Dictionary<Guid, List<DynamicData>>> MapToDynamicDataAsync(
        ExternalApi api,
        string jsonResponse,
        Dictionary<string, object>? contextVariables = null)
    {
        // The context is changed during mapping, so a dictionary passed in by the caller holds the
        // "_PK" entries afterwards.
        contextVariables ??= new Dictionary<string, object>();
        var result = new Dictionary<Guid, List<DynamicData>>();
        
        // With no maps the JSON is never parsed, so malformed JSON only throws when there are maps
        // to apply.
        if (api.ExternalDataResponseMaps == null || !api.ExternalDataResponseMaps.Any())
        {
            return result;
        }

        // 解析根JSON
        var rootJson = JToken.Parse(jsonResponse);

        // 处理所有根映射
        foreach (var mapping in api.ExternalDataResponseMaps)
        {
            // Root maps share one result and one context, so a later map can read "_PK" entries
            // written by an earlier one.
            await ProcessMappingRecursive(mapping, rootJson, result, contextVariables);
        }

        return result;
    }
    
    // 递归处理映射
    private async Task ProcessMappingRecursive(
    ExternalDataResponseMap mapping,
    JToken parentToken,
    Dictionary<Guid, List<DynamicData>> result,
    Dictionary<string, object> contextVariables,
    object? parentKey = null)
    {
        // 解析当前映射的JSON路径
        var dataToken = ResolveJsonPath(parentToken, mapping.RootPath);
        // A missing path, or a path error that ResolveJsonPath swallowed, silently skips this map
        // and all of its sub-maps.
        if (dataToken == null) return;

        // 处理数组数据
        if (dataToken is JArray array)
        {
            // Each array element yields one row in JSON order; a scalar token at the map path
            // matches neither branch and produces nothing.
            foreach (var item in array)
            {
                await ProcessDataItem(mapping, item, result, contextVariables, parentKey);
            }
        }
        // 处理对象数据
        else if (dataToken is JObject obj)
        {
            await ProcessDataItem(mapping, obj, result, contextVariables, parentKey);
        }
    }

    // 处理单个数据项
    private async Task ProcessDataItem(
    ExternalDataResponseMap mapping,
    JToken dataItem,
    Dictionary<Guid, List<DynamicData>> result,
    Dictionary<string, object> contextVariables,
    object? parentKey = null)
    {
        // 创建当前映射的动态数据
        var dynamicData = CreateDynamicData(mapping, dataItem, contextVariables, parentKey);

        // 添加到结果集
        if (!result.ContainsKey(mapping.DataTableId))
            result[mapping.DataTableId] = new List<DynamicData>();

        // Rows from different maps that target the same DataTableId go into one shared list.
        result[mapping.DataTableId].Add(dynamicData);

        // 将当前数据的主键保存到上下文
        if (dynamicData.ContainsKey("Id"))
        {
            // Each later row of the same table overwrites this entry, so it holds the Id of the
            // most recent row.
            contextVariables[$"{mapping.DataTableId}_PK"] = dynamicData["Id"];
        }

        // 处理子映射（一对多关系）
        if (mapping.SubExternalDataResponseMaps != null)
        {
            // Sub-map paths resolve against the current item, not the document root, so a RootPath
            // of "lines" on the item {"lines":[...]} maps that item's lines.
            foreach (var subMapping in mapping.SubExternalDataResponseMaps)
            {
                // 将父级主键传递给子映射
                await ProcessMappingRecursive(
                    subMapping,
                    dataItem,
                    result,
                    contextVariables,
                    dynamicData.ContainsKey("Id") ? dynamicData["Id"] : null
                );
            }
        }
    }
    
    /// <summary>
    /// An empty path returns the given token itself; a path with commas is walked part by part,
    /// otherwise it is a Json.NET path.
    /// </summary>
    private JToken? ResolveJsonPath(JToken root, string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return root;

        try 
        {
            // 处理用逗号分隔的路径
            if (path.Contains(','))
            {
                // For example, "[data], [0], [name]" becomes the parts "data", "0" and "name",
                // which are read as current["data"], then [0], then ["name"].
                var pathParts = path.Split(',')
                    .Select(p => p.Trim().Trim('[', ']').Trim()) // 去除括号和空格
                    .Where(p => !string.IsNullOrEmpty(p))
                    .ToList();

                JToken? current = root;
                foreach (var part in pathParts)
                {
                    // 处理标准字段路径
                    if (part.StartsWith("."))
                    {
                        current = current.SelectToken(part);
                    }
                    // 处理数组索引
                    else if (int.TryParse(part, out int index))
                    {
                        current = current[index];
                    }
                    else
                    {
                        current = current[part];
                    }
                    
                    // A missing step ends the walk with null instead of failing on the next
                    // indexer.
                    if (current == null) return null;
                }
                return current;
            }
            else
            {
                // For example, "data.items[0]" is passed straight to SelectToken.
                return root.SelectToken(path.Trim());
            }
        }
        catch 
        {
            // Every exception, such as bad path syntax or a numeric index on an object, becomes
            // null, so callers treat it like missing data.
            return null;
        }
    }

    private DynamicData CreateDynamicData(
    ExternalDataResponseMap mapping,
    JToken dataItem,
    Dictionary<string, object> contextVariables,
    object? parentKey = null)
    {
        var dynamicData = new DynamicData();

        // 添加父级外键（如果存在）
        if (parentKey != null && !string.IsNullOrEmpty(mapping.ParentForeignKeyField))
        {
            // Set before the field maps, so a field map with the same FieldCode overwrites the
            // parent key.
            dynamicData[mapping.ParentForeignKeyField] = parentKey;
        }

        foreach (var fieldMap in mapping.DataResponseMaps)
        {
            var value = GetFieldValue(fieldMap, dataItem, contextVariables);
            // A null value leaves the field out when DefaultValue is set; with no DefaultValue the
            // field is stored as an explicit null.
            if (value != null)
            {
                // A failed conversion throws and aborts the whole mapping rather than skipping the
                // field.
                var typedValue = ConvertValueByType(value, fieldMap.TableFieldType);
                dynamicData[fieldMap.FieldCode] = typedValue;
            }
            else if (fieldMap.DefaultValue == null)
            {
                dynamicData[fieldMap.FieldCode] = null; // 显式标记空值
            }
        }

        return dynamicData;
    }
    
    private object? ConvertValueByType(object value, TableFieldType fieldType)
    {
        try
        {
            switch (fieldType)
            {
                case TableFieldType.String:
                    // Values from JSON paths arrive here as text, so Convert parses strings: "42"
                    // as Number gives 42L, while "4.5" as Number throws.
                    return value.ToString();

                case TableFieldType.Number:
                    // 转换为 long 类型
                    return Convert.ToInt64(value);

                case TableFieldType.Decimal:
                    // 金额/小数转换为 decimal
                    return Convert.ToDecimal(value);

                case TableFieldType.DateTime:
                    return Convert.ToDateTime(value);

                case TableFieldType.Bool:
                    return Convert.ToBoolean(value);

                case TableFieldType.Guid:
                    // new Guid throws on badly formatted text, and the catch below wraps that
                    // error.
                    return value is Guid ? value : new Guid(value.ToString());

                default:
                    return value; // 未知类型直接返回原始值
            }
        }
        catch (Exception ex)
        {
            // Wraps the error with the offending value and type while keeping the original
            // exception as the inner one.
            throw new InvalidOperationException(
                $"值 '{value}' 无法转换为类型 {fieldType}: {ex.Message}", ex);
        }
    }

    private object? GetFieldValue(
        DataResponseMap fieldMap,
        JToken dataItem,
        Dictionary<string, object> contextVariables)
    {
        switch (fieldMap.MapType)
        {
            case DateResponseMapType.JsonPath:
                // The path is resolved against the current item, not the document root.
                return ResolveFieldValue(dataItem, fieldMap.JsonPath);

            case DateResponseMapType.Constant:
                // The constant is returned unchanged and then converted by the field's type.
                return fieldMap.DefaultValue;

            case DateResponseMapType.DefaultValue:
                // For this map type DefaultValue holds a function name or a "context:" key, not a
                // literal value.
                return GetSystemFunctionValue(fieldMap.DefaultValue, contextVariables);

            default:
                return null;
        }
    }

    private object? ResolveFieldValue(JToken dataItem, string? jsonPath)
    {
        if (string.IsNullOrWhiteSpace(jsonPath)) return null;
        
        try 
        {
            var token = ResolveJsonPath(dataItem, jsonPath);
            // Returns the token's text, so every JSON-path value is a string before conversion;
            // objects and arrays come back as their JSON text.
            return token?.ToString();
        }
        catch 
        {
            return null;
        }
    }

    private object GetSystemFunctionValue(string? functionName, Dictionary<string, object> context)
    {
        // An empty name gives an empty string rather than null, so the field is still stored.
        if (string.IsNullOrWhiteSpace(functionName)) return string.Empty;

        // 系统函数处理（支持上下文变量）
        switch (functionName.ToLower())
        {
            // Lower-casing makes function names case-insensitive, for example "Current_User"; the
            // "context:" prefix check below uses the original casing.
            case "current_user":
                // 获取当前用户信息
                return _currentUser.UserName ?? string.Empty;
                
            case "current_userid":
                // 获取当前用户ID
                return _currentUser.Id?.ToString() ?? string.Empty;
                
            case "current_date":
                // 获取当前日期
                return DateTime.Now.Date.ToString("yyyy-MM-dd");
                
            case "current_datetime":
                // 获取当前日期时间
                return DateTime.Now.ToString("o");
                
            case "guid":
                // 生成新GUID
                return Guid.NewGuid().ToString();
                
            default:
                // 上下文变量处理（格式：context:变量名）
                if (functionName.StartsWith("context:"))
                {
                    // 8 is the length of "context:", so "context:abc_PK" reads the key "abc_PK",
                    // the form in which earlier rows store their Id.
                    var key = functionName.Substring(8);
                    return context.GetValueOrDefault(key)?.ToString() ?? string.Empty;
                }
                
                // 默认返回原始值
                return functionName;
        }
    }
}
