using System.Globalization;
using System.Reflection;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;

/// <summary>
/// 读取 Luckysheet 表格 JSON 的 Newtonsoft 设置：打印模型用 [JsonPropertyName] 标注 Luckysheet 的短键（v、bl、ct、mc、rowlen 等），
/// Newtonsoft 本身不认这个特性，这里让它按同样的名字绑定；Luckysheet 的尺寸、滚动位置可能带小数，读入整数属性时取整
/// </summary>
public static class LuckysheetJson
{
    public static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new PropertyNameResolver(),
        Converters = { new RoundingIntConverter() }
    };

    private class PropertyNameResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Members without [JsonPropertyName] keep Newtonsoft's default name.
            property.PropertyName = member.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.PropertyName;
            return property;
        }
    }

    private class RoundingIntConverter : JsonConverter
    {
        /// <summary>
        /// Read-only: ints are always written by the normal serializer, never by this converter.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// int? is included so nullable values such as scroll positions are rounded too.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(int) || objectType == typeof(int?);

        /// <summary>
        /// A JSON null leaves the existing value. Math.Round sends halves to the even neighbour:
        /// 12.5 -&gt; 12, 13.5 -&gt; 14, 12.6 -&gt; 13. Invariant culture makes "12.5" parse with a
        /// dot.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            => reader.Value == null ? existingValue : (int)Math.Round(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
