using System.Text.Json.Serialization;
using MideMex.MidaLia.Print;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    /// <summary>
    /// One border range. Height, Left, Top and Width carry no [JsonPropertyName]. Newtonsoft
    /// matches "height" and the others case-insensitively; System.Text.Json with default options
    /// does not.
    /// </summary>
    public class Range
    {

        /// <summary>
        /// Pixel values here may arrive with decimals. When read through LuckysheetJson.Settings
        /// they are rounded to int.
        /// </summary>
        [JsonPropertyName("column")]
        public List<int> Columns { get; set; } = new List<int>();
        [JsonPropertyName("column_focus")]
        public int ColumnFocus { get; set; }

        public int Height { get; set; }
        [JsonPropertyName("height_move")]
        public int HeightMove { get; set; }


        public int Left { get; set; }
        [JsonPropertyName("left_move")]
        public int LeftMove { get; set; }
        [JsonPropertyName("row_focus")]
        public int RowFocus { get; set; }


        [JsonPropertyName("row")]
        public List<int> Rows { get; set; } = new List<int>();


        public int Top { get; set; }
        [JsonPropertyName("top_move")]
        public int TopMove { get; set; }

        public int Width { get; set; }
        [JsonPropertyName("width_move")]
        public int WidthMove { get; set; }
    }

    /// <summary>
    /// No attributes: "borderType", "color", "rangeType" and "style" bind only through
    /// case-insensitive name matching.
    /// </summary>
    public class BorderInfo
    {
        public string BorderType { get; set; }
        public string Color { get; set; }

        public string RangeType { get; set; }

        [JsonPropertyName("range")]
        public List<Range> Ranges { get; set; } = new List<Range>();

        public string Style { get; set; }
    }

    /// <summary>
    /// Sheet structure used to restore the layout. The string-keyed dictionaries keep their keys
    /// exactly as given.
    /// </summary>
    public class SheetConfig
    {
        /// <summary>
        /// 合并配置
        /// </summary>
        public Dictionary<string, MergeCell> Merge { get; set; } = new Dictionary<string, MergeCell>();
        /// <summary>
        /// 列隐藏配置
        /// </summary>
        public Dictionary<string, int> ColHidden { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// 行隐藏配置
        /// </summary>
        public Dictionary<string, int> RowHidden { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// JSON object keys such as "0" or "12" are row indexes parsed to int, and heights are
        /// rounded to int when read via LuckysheetJson.Settings. ColumnWidths below follows the
        /// same rule for columns.
        /// </summary>
        [JsonPropertyName("rowlen")]
        public Dictionary<int, int> RowHeights { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// 自定义高度
        /// </summary>
        public Dictionary<string, int> CustomHeight { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// 列宽度
        /// </summary>
        [JsonPropertyName("columnlen")]
        public Dictionary<int, int> ColumnWidths { get; set; } = new Dictionary<int, int>();
        /// <summary>
        /// 自定义宽度
        /// </summary>
        public Dictionary<string, int> CustomWidth { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// 单元格边框设置
        /// </summary>
        [JsonPropertyName("borderInfo")]
        public List<BorderInfo> Borders { get; set; } = new List<BorderInfo>();
    }

    /// <summary>
    /// Lower-case members match their JSON keys directly. Data and luckysheet_selection_range have
    /// no initializer and stay null when absent, while celldata, images and the visible row/column
    /// lists start empty. index and order are strings here, but index is an int in
    /// SheetDefinitionEntity. zoomRatio is a double and is not rounded; scrollTop and scrollLeft
    /// are int? and are rounded.
    /// </summary>
    public class SheetDefinition
    {
        /// <summary>
        /// sheet名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// sheet标签颜色
        /// </summary>
        public string color { get; set; }
        /// <summary>
        /// sheet的索引
        /// </summary>
        public string index { get; set; }
        /// <summary>
        /// 是否初次加载
        /// </summary>
        public string load { get; set; }

        /// <summary>
        /// 可多选 主要依赖归属于同一表格的选区（可多选）
        /// </summary>
        [JsonPropertyName("luckysheet_select_save")]
        public List<SelectSave> luckysheet_select_save { get; set; } = new List<SelectSave>();
        /// <summary>
        /// 单选 依赖归属于表格至多一个的选区（单选) 
        /// </summary>
        [JsonPropertyName("luckysheet_selection_range")]
        public List<RowColumn> luckysheet_selection_range { get; set; }
        /// <summary>
        /// Sheet顺序
        /// </summary>
        public string order { get; set; }
        /// <summary>
        /// 行头高度
        /// </summary>
        [JsonPropertyName("rh_height")]
        public int rh_height { get; set; }
        /// <summary>
        /// 列头高度
        /// </summary>
        [JsonPropertyName("ch_width")]
        public int ch_width { get; set; }
        public int status { get; set; }

        /// <summary>
        /// 展示的列
        /// </summary>
        [JsonPropertyName("visibledatacolumn")]
        public List<int> visibledatacolumn { get; set; } = new List<int>();

        /// <summary>
        /// 展示的行
        /// </summary>
        [JsonPropertyName("visibledatarow")]
        public List<int> visibledatarow { get; set; } = new List<int>();
        /// <summary>
        /// 0.5 - 2.5搁置（表格缩放比例：0.5 - 2.5）
        /// </summary>
        public double zoomRatio { get; set; }
        /// <summary>
        /// data格式 二维数组结构类型 不是必须的 因为配置横向生成使用 纵向生成无需要使用
        /// 搁置（业务内容：未设置： 以A1为起点，填充长度 * 宽度个空单元格 已设置： 一个长度 * 宽度的二维数组，要求长度>=data里的第一个一维数组长度，不足会报错）
        /// </summary>
        public List<List<Cell>> Data { get; set; }

        /// <summary>
        /// 用于定位的坐标点值，显示值是slemumu或者undefined用于格式化
        /// </summary>
        [JsonPropertyName("celldata")]
        public List<CellData> celldata { get; set; } = new List<CellData>();
        /// <summary>
        /// 图片
        /// </summary>
        public Dictionary<string, Image> images { get; set; } = new Dictionary<string, Image>();
        /// <summary>
        ///  [{"row_select":false,"column_select":true,"row_index":[0,1,2,3,4],"column_index":"874e6c99-06e4-4822-aacd-82f53f104d64"}]
        /// 搁置
        /// 冻结状态
        /// </summary>
        [JsonPropertyName("jfgird_select_save")]
        public object[] jfgird_select_save { get; set; }
        /// <summary>
        /// 搁置初始滚动条距上级距离
        /// </summary>
        public int? scrollTop { get; set; }
        /// <summary>
        ///搁置 初始滚动条距左侧距离
        /// </summary>
        public int? scrollLeft { get; set; }

        /// <summary>
        /// 搁置
        /// 计算链
        /// </summary>
        public object[] calcChain { get; set; }

        /// <summary>
        /// 搁置// 单项筛选区域
        /// </summary>
        [JsonPropertyName("filter_select")]
        public object filter_select { get; set; }

        /// <summary>
        /// 搁置筛选表
        /// </summary>
        public object filter { get; set; }


        /// <summary>
        /// 搁置 条件格式
        /// </summary>
        [JsonPropertyName("luckysheet_conditionformat_save")]
        public object[] luckysheet_conditionformat_save { get; set; }
        /// <summary>
        /// 搁置 表格隔行显示样式（表格配置项：表格隔行显示样式）
        /// </summary>
        [JsonPropertyName("luckysheet_alternateformat_save")]
        public object[] luckysheet_alternateformat_save { get; set; }

        /// <summary>
        /// 搁置 数据验证区域
        /// </summary>
        public Dataverification dataVerification { get; set; }
        /// <summary>
        /// 搁置 网页链接
        /// </summary>
        public HyperLink hyperLink { get; set; }



        /// <summary>
        /// 记录了表格结构的信息
        /// 哪些列隐藏？
        /// 哪些范围做了合并了
        /// 自定义的单元格宽度数据
        /// 自定义单元格高度
        /// 说明：主要用于表格还原
        /// </summary>
        public SheetConfig Config { get; set; } = new SheetConfig();


    }

    /// <summary>
    /// Empty placeholder: any members under "dataVerification" are ignored on read, so they are not
    /// written back. HyperLink below works the same way.
    /// </summary>
    public class Dataverification
    {

    }
    public class HyperLink
    {

    }

    /// <summary>
    /// Same position and focus members as Range, but every member has an explicit name, so both
    /// serializers bind them.
    /// </summary>
    public class SelectSave
    {
        /// <summary>
        /// 表格编辑状态中当前编辑单元格区域，行数组
        /// </summary>
        [JsonPropertyName("row")]
        public List<int> Row { get; set; }
        /// <summary>
        ///  表格编辑状态中当前编辑单元格区域，列数组
        /// </summary>
        [JsonPropertyName("column")]
        public List<int> Column { get; set; }
        /// <summary>
        /// 表格编辑状态中当前编辑单元格区域，选中行座标
        /// </summary>
        [JsonPropertyName("row_focus")]
        public int RowFocus { get; set; }
        /// <summary>
        /// 表格编辑状态中当前编辑单元格区域，选中列坐标
        /// </summary>
        [JsonPropertyName("column_focus")]
        public int ColumnFocus { get; set; }

        /// <summary>
        /// 绘制位置
        /// </summary>
        [JsonPropertyName("left")]
        public int Left { get; set; }
        /// <summary>
        /// 绘制大小
        /// </summary>
        [JsonPropertyName("width")]
        public int Width { get; set; }
        /// <summary>
        /// 绘制位置
        /// </summary>
        [JsonPropertyName("top")]
        public int Top { get; set; }
        /// <summary>
        /// 绘制大小
        /// </summary>
        [JsonPropertyName("height")]
        public int Height { get; set; }
        /// <summary>
        /// 绘制位置
        /// </summary>
        [JsonPropertyName("left_move")]
        public int LeftMove { get; set; }
        /// <summary>
        /// 绘制大小
        /// </summary>
        [JsonPropertyName("width_move")]
        public int WidthMove { get; set; }
        /// <summary>
        /// 绘制位置
        /// </summary>
        [JsonPropertyName("top_move")]
        public int TopMove { get; set; }
        /// <summary>
        /// 绘制大小
        /// </summary>
        [JsonPropertyName("height_move")]
        public int HeightMove { get; set; }
    }



    public class RowCellData
    {
        public List<CellData> RowData { get; set; } = new List<CellData>();
    }
    public class CellType
    {
        [JsonPropertyName("fa")]
        public string Format { get; set; }
        [JsonPropertyName("t")]
        public string Type { get; set; }
    }
    /// <summary>
    /// Comment and MergeCell start as new instances, so a cell read without "ps" or "mc" still has
    /// them. An absent merge therefore reads as Row 0, Column 0 with zero spans. UnderLine is a
    /// plain int: when absent it reads as 0.
    /// </summary>
    public class Cell
    {
        [JsonPropertyName("ct")]
        public CellType CellType { get; set; }
        /// <summary>
        /// FieldId, FieldCode and PrintDataType carry no [JsonPropertyName] and bind by their own
        /// names.
        /// </summary>
        public string FieldId { get; set; }
        public string FieldCode { get; set; }
        [JsonPropertyName("m")]
        public string Monitor { get; set; }
        [JsonPropertyName("v")]
        public string Value { get; set; }
        public PrintDataType PrintDataType { get; set; }
        /// <summary>
        /// 粗体
        /// </summary>
        [JsonPropertyName("bl")]
        public int? Bold { get; set; }
        /// <summary>
        /// 背景色
        /// </summary>
        [JsonPropertyName("bg")]
        public string BgColor { get; set; }
        /// <summary>
        /// 字体
        /// </summary>
        [JsonPropertyName("ff")]
        public string FontFamily { get; set; }
        /// <summary>
        /// 文字颜色
        /// </summary>
        [JsonPropertyName("fc")]
        public string FontColor { get; set; }
        /// <summary>
        /// 斜体
        /// </summary>
        [JsonPropertyName("it")]
        public int? Italic { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        [JsonPropertyName("fs")]
        public string FontSize { get; set; }
        /// <summary>
        /// 中划线
        /// </summary>
        [JsonPropertyName("cl")]
        public int? CancelLine { get; set; }
        /// <summary>
        /// 下划线
        /// </summary>
        [JsonPropertyName("un")]
        public int UnderLine { get; set; }
        /// <summary>
        /// 垂直位置 0:上 1:中 2:下
        /// </summary>
        [JsonPropertyName("vt")]
        public string VerticalType { get; set; }

        /// <summary>
        /// 水平位置 0:左 1:中 2:右
        /// </summary>
        [JsonPropertyName("ht")]
        public string HorizontalType { get; set; }

        /// <summary>
        /// -1:文字竖排 0,90,180,270逆时针方向
        /// </summary>
        [JsonPropertyName("tr")]
        public int? TextRotate { get; set; }
        /// <summary>
        /// -1：顺时针 1：逆时针
        /// </summary>
        [JsonPropertyName("rt")]
        public int? RotateText { get; set; }
        /// <summary>
        /// 自动换行
        /// </summary>
        [JsonPropertyName("tb")]
        public int? TextBeak { get; set; }
        /// <summary>
        /// 包含公式计算逻辑
        /// </summary>
        [JsonPropertyName("f")]
        public string Function { get; set; }
        /// <summary>
        /// 批注
        /// </summary>
        [JsonPropertyName("ps")]
        public Comment Comment { get; set; } = new Comment();
        [JsonPropertyName("mc")]
        public MergeCell MergeCell { get; set; } = new MergeCell();
    }

    /// <summary>
    /// Cell note. The box position and size are int? and are rounded when read via
    /// LuckysheetJson.Settings.
    /// </summary>
    public class Comment
    {
        public int? Left { get; set; }
        public int? Top { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        /// <summary>
        /// 批注信息
        /// </summary>
        public string Value { get; set; }
        public bool? IsShow { get; set; }
    }

    /// <summary>
    /// One sparse cell: "r" and "c" give its position and "v" its content. VCell starts as an empty
    /// Cell.
    /// </summary>
    public class CellData
    {
        /// <summary>
        /// 列 
        /// </summary>
        [JsonPropertyName("c")]
        public int Cloumn { get; set; }
        /// <summary>
        /// 行
        /// </summary>
        [JsonPropertyName("r")]
        public int Row { get; set; }
        [JsonPropertyName("v")]
        public Cell VCell { get; set; } = new Cell();
    }
    public class Ct
    {
        public string Fa { get; set; }
        public string t { get; set; }
    }

    /// <summary>
    /// 偏移列/行
    /// </summary>
    public class RowColumn
    {
        /// <summary>
        /// Both lists are nullable with no initializer, so either may be null after reading.
        /// </summary>
        public List<int>? Row { get; set; }
        public List<int>? Column { get; set; }
    }
    /// <summary>
    /// Image entry. The Default property binds the lower-case "default" key only through
    /// case-insensitive matching.
    /// </summary>
    public class Image
    {
        /// <summary>
        /// "Image"
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// base64值
        /// </summary>
        public string src { get; set; }
        /// <summary>
        /// 图片真实宽度 px
        /// </summary>
        public int originWidth { get; set; }
        /// <summary>
        /// 图片真实高度 px
        /// </summary>
        public int originHeight { get; set; }
        /// <summary>
        ///渲染宽度 px
        /// </summary>
        public Default Default { get; set; }
        /// <summary>
        /// 图片裁剪信息 px
        /// </summary>
        public Crop crop { get; set; }
        /// <summary>
        /// false 不锁定行列位置 true 锁定行列位置
        /// </summary>
        public bool isFixedPos { get; set; } = false;
        /// <summary>
        ///锁定行列位置下 left偏移px
        /// </summary>
        public int fixedLeft { get; set; } = 0;
        /// <summary>
        ///锁定行列位置下 top偏移px
        /// </summary>
        public int fixedTop { get; set; } = 0;
        public Border border { get; set; }
    }

    public class Default
    {
        public int width { get; set; }
        public int height { get; set; }
        public int left { get; set; }
        public int top { get; set; }
    }
    public class Crop
    {
        public int width { get; set; }
        public int height { get; set; }
        public int offsetLeft { get; set; }
        public int offsetTop { get; set; }
    }
    public class Border
    {
        /// <summary>
        /// 图片边框宽度，默认值：1
        /// </summary>
        public int width { get; set; }
        /// <summary>
        ///图片边框半径，默认值：0
        /// </summary>
        public int radius { get; set; }
        /// <summary>
        /// none 无样式 dashed 虚线 solid
        /// </summary>
        public string style { get; set; }
        /// <summary>
        /// 图片边框颜色，默认值：#000
        /// </summary>
        public string color { get; set; }
    }

    /// <summary>
    /// Spans are counts. For example, r 2, c 1, rs 3, cs 2 covers rows 2–4 and columns 1–2.
    /// </summary>
    public class MergeCell
    {
        /// <summary>
        /// 合并对应行的索引
        /// </summary>
        [JsonPropertyName("r")]
        public int Row { get; set; }
        /// <summary>
        /// 合并对应列的索引
        /// </summary>
        [JsonPropertyName("c")]
        public int Column { get; set; }

        /// <summary>
        /// 合并行 合并单元格行数
        /// </summary>
        [JsonPropertyName("rs")]
        public int RowSpan { get; set; }
        /// <summary>
        /// 合并列 合并单元格行数
        /// </summary>
        [JsonPropertyName("cs")]
        public int ColumnSpan { get; set; }
    }

    /// <summary>
    /// Flat form of a sheet. Nested parts such as config, celldata, data and images are held as
    /// JSON strings, and index is an int. filterSelect binds "filter_select" through its attribute.
    /// </summary>
    public class SheetDefinitionEntity
    {
        /// <summary>
        /// sheet名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// sheet标签颜色
        /// </summary>
        public string color { get; set; }

        /// <summary>
        /// No attribute; holds the SheetConfig as JSON text.
        /// </summary>
        public string config { get; set; }
        /// <summary>
        /// sheet的索引
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// 是否初次加载
        /// </summary>
        public string load { get; set; }

        /// <summary>
        /// 可多选 主要依赖归属于同一表格的选区（可多选）
        /// </summary>
        [JsonPropertyName("luckysheet_select_save")]
        public string luckysheet_select_save { get; set; }
        /// <summary>
        /// 单选 依赖归属于表格至多一个的选区（单选) 
        /// </summary>
        [JsonPropertyName("luckysheet_selection_range")]
        public string luckysheet_selection_range { get; set; }
        /// <summary>
        /// Sheet顺序
        /// </summary>
        public string order { get; set; }
        /// <summary>
        /// 行头高度
        /// </summary>
        [JsonPropertyName("rh_height")]
        public int rh_height { get; set; }
        /// <summary>
        /// 列头高度
        /// </summary>
        [JsonPropertyName("ch_width")]
        public int ch_width { get; set; }
        public int status { get; set; }

        /// <summary>
        /// 展示的列
        /// </summary>
        [JsonPropertyName("visibledatacolumn")]
        public string visibledatacolumn { get; set; }

        /// <summary>
        /// 展示的行
        /// </summary>
        [JsonPropertyName("visibledatarow")]
        public string visibledatarow { get; set; }
        /// <summary>
        /// 0.5 - 2.5搁置（表格缩放比例：0.5 - 2.5）
        /// </summary>
        public double zoomRatio { get; set; }
        /// <summary>
        /// data格式 二维数组结构类型 不是必须的 因为配置横向生成使用 纵向生成无需要使用
        /// 搁置（业务内容：未设置： 以A1为起点，填充长度 * 宽度个空单元格 已设置： 一个长度 * 宽度的二维数组，要求长度>=data里的第一个一维数组长度，不足会报错）
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 用于定位的坐标点值，显示值是slemumu或者undefined用于格式化
        /// </summary>
        [JsonPropertyName("celldata")]
        public string celldata { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string Images { get; set; }
        /// <summary>
        ///  [{"row_select":false,"column_select":true,"row_index":[0,1,2,3,4],"column_index":"874e6c99-06e4-4822-aacd-82f53f104d64"}]
        /// 搁置
        /// 冻结状态
        /// </summary>
        [JsonPropertyName("jfgird_select_save")]
        public string jfgird_select_save { get; set; }
        /// <summary>
        /// 搁置初始滚动条距上级距离
        /// </summary>
        public int? scrollTop { get; set; }
        /// <summary>
        ///搁置 初始滚动条距左侧距离
        /// </summary>
        public int? scrollLeft { get; set; }

        /// <summary>
        /// 搁置
        /// 计算链
        /// </summary>
        public string calcChain { get; set; }

        /// <summary>
        /// 搁置// 单项筛选区域
        /// </summary>
        [JsonPropertyName("filter_select")]
        public string filterSelect { get; set; }

        /// <summary>
        /// 搁置筛选表
        /// </summary>
        public string Filter { get; set; }


        /// <summary>
        /// 搁置 条件格式
        /// </summary>
        [JsonPropertyName("luckysheet_conditionformat_save")]
        public string luckysheet_conditionformat_save { get; set; }
        /// <summary>
        /// 搁置 表格隔行显示样式（表格配置项：表格隔行显示样式）
        /// </summary>
        [JsonPropertyName("luckysheet_alternateformat_save")]
        public string luckysheet_alternateformat_save { get; set; }

        /// <summary>
        /// 搁置 数据验证区域
        /// </summary>
        public string dataVerification { get; set; }
        /// <summary>
        /// 搁置 网页链接
        /// </summary>
        public string hyperLink { get; set; }
    }
}
