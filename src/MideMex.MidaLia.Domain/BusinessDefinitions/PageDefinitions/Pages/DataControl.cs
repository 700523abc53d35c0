using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Encodings.Web;
using System.Text.Json;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// 页面数据控件
    /// </summary>
    public class DataControl : Entity<Guid>, IHasExtraProperties, ISortEntity
    {

        /// <summary>
        /// 关联的视图级换件id
        /// </summary>
        public Guid ViewControlId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 数据控件编码
        /// </summary>
        public string? Code { get; set; }
        /// <summary>
        /// 字段id  关联字段  废弃 用code
        /// </summary>
        public Guid DataFieldId { get; set; }

        /// <summary>
        /// 数据表Id
        /// </summary>
        public Guid DataTableId { get; set; }
        /// <summary>
        /// 所属数据表code
        /// </summary>
        public string? DataTableCode { get; set; }
        /// <summary>
        /// 数据控件关联字段编码
        /// </summary>
        public string? DataFieldCode { get; set; }
        /// <summary>
        /// 字段类型 tableFieldType
        /// </summary>
        public TableFieldType TableFieldType { get; set; }

        /// <summary>
        /// 取值方式 dataSourceMethod
        /// </summary>
        public DataSourceMethod? DataSourceMethod { get; set; }

        /// <summary>
        /// 数据源Id
        /// </summary>
        public Guid? DataSourceId { get; set; }

        /// <summary>
        /// 数据控件描述
        /// </summary>
        public string? Describe { get; set; }

        /// <summary>
        /// 值是否唯一
        /// </summary>
        public bool IsUniqueValue { get; set; }

        /// <summary>
        /// 显示文本字数
        /// </summary>
        public int FirstLength { get; set; }

        /// <summary>
        /// 编辑字数
        /// </summary>
        public int SecondLength { get; set; }

        /// <summary>
        /// 控件类型
        /// </summary>
        public ControlType ControlType { get; set; }


        /// <summary>
        /// 取值方式
        /// </summary>
        public ValueTakingType ValueTakingType { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string? DefaultValue { get; set; }


        /// <summary>
        /// 是否应该显示
        /// </summary>
        public bool IsDisplayed { get; set; }

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool IsEdit { get; set; }

        /// <summary>
        /// Title字段 当是数据控件时 记录关联的title
        /// </summary>
        public string? TitleField { get; set; }

        /// <summary>
        /// 父数据控件Id
        /// </summary>
        public Guid? ParentDataControlId { get; set; }


        /// <summary>
        ///单据编码出现时机
        /// </summary>
        public DocNoOccasion? DocNoOccasion { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public required int SortNo { get; set; }

        /// <summary>
        /// 启用扫码
        /// </summary>
        public bool IsScanControl { get; set; }

        /// <summary>
        /// 扫码正则表达式
        /// </summary>
        public string? ScanRegExp { get; set; }

        /// <summary>
        /// 是否隐藏控件 如果隐藏 则整行记录不会显示
        /// </summary>
        public required bool IsHide { get; set; }

        /// <summary>
        /// 是否是虚拟控件 虚拟控件不会做字段查询 也不会保存
        /// </summary>
        public bool IsVirtual { get; set; }

        /// <summary>
        /// 查询权限
        /// </summary>
        public AuthorizationControlType ControlOperateType { get; set; }

        /// <summary>
        /// 页面级扩展
        /// </summary>
        public ExtraPropertyDictionary ExtraProperties { get; } = new ExtraPropertyDictionary();
    }


    /// <summary>
    /// Display fields are stored in the control's ExtraProperties rather than as a mapped column.
    /// </summary>
    public static class DataControlExtensions
    {
        /// <summary>
        /// Stored data is looked up by this key. Renaming it makes existing values unreadable.
        /// </summary>
        private const string DisplayFieldPropertyName = "displayField";

        /// <summary>
        /// Never returns null. The returned list is attached to the entity only when the stored
        /// value is already a List&lt;DisplayField&gt;. In every other case, changes to it are lost
        /// unless SetDisplayFields is called.
        /// </summary>
        public static List<DisplayField> GetDisplayFields(this DataControl dataControl)
        {
            try
            {
                var displayFieldProperty = dataControl.GetProperty(DisplayFieldPropertyName);
                if (displayFieldProperty == null)
                {
                    // Stores one empty list but returns a different instance, so items added to
                    // the result are not saved.
                    dataControl.SetProperty(DisplayFieldPropertyName, new List<DisplayField>());
                    return new List<DisplayField>();
                }

                // Returned by reference, so mutating the list mutates the entity's property.
                if (displayFieldProperty is List<DisplayField> displayFields)
                    return displayFields;
                // After loading from JSON the property is a JsonElement. Any other type makes this
                // cast throw, and the catch below turns that into an empty list.
                var jsonElement = (JsonElement)displayFieldProperty;
                // Case-insensitive binding accepts both camelCase and PascalCase property names in
                // stored JSON.
                var serializerOptions = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    PropertyNameCaseInsensitive = true
                };


                // The deserialized list is not written back. Every call deserializes again and
                // returns a detached copy.
                return JsonSerializer.Deserialize<List<DisplayField>>(jsonElement, serializerOptions) ??
                       new List<DisplayField>();
            }
            catch (Exception ex)
            {
                // Any failure yields an empty list, and the stored value is left unchanged.
                return new List<DisplayField>();
            }
        }

        public static void SetDisplayFields(this DataControl dataControl, List<DisplayField> displayFields)
        {
            // Stores the list instance itself, so later edits to it show up in GetDisplayFields.
            dataControl.SetProperty(DisplayFieldPropertyName, displayFields);
        }
    }

    /// <summary>
    /// One entry of a control's display list, stored as JSON inside ExtraProperties.
    /// </summary>
    public class DisplayField
    {
        /// <summary>
        /// 显示字段编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 排序方式
        /// </summary>
        public int SortType { get; set; }
        /// <summary>
        /// 字段标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 是否隐藏 不展示排序后显示在弹窗展示选择框里
        /// </summary>
        public bool IsHide { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public TableFieldType TableFieldType { get; set; }
        /// <summary>
        /// 顺序号
        /// </summary>
        public int SortNo { get; set; }
      
       
    }
}
