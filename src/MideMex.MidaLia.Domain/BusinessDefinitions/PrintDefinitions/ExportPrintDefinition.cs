/*
 * Plain data shapes for exporting a print. An ExportPrintDto pairs an ExportPrintDefinition with a
 * business-data dictionary. The definition holds styles, string-keyed rows and columns, a
 * repeating-row area and token overrides, and each ModelRow holds string-keyed ModelCells.
 * GroupSource gathers a run of ModelRows between a start and end row. None of these types carries
 * behavior or validation, and no reference property has an initializer, so each stays null unless
 * a caller fills it.
 */
using MideMex.MidaLia.Print;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    public class ExportPrintDefinition
    {
        public string PrintName { get; set; }
        public string Name { get; set; }
        public List<PrintCellStyle> Styles { get; set; }
        /// <summary>
        /// The dictionary key and ModelRow.RowIndex are separate values, and nothing in these types
        /// keeps them in step.
        /// </summary>
        public Dictionary<string, ModelRow> Rows { get; set; }

        public Dictionary<string, ColumnCellStyle> Cols { get; set; }

        /// <summary>
        /// Holds a PrintArea whose row and column bounds are plain ints, and nothing here checks
        /// that start comes before end.
        /// </summary>
        public PrintArea SetRepeatingRows { get; set; }

        /// <summary>
        /// 如果这里有数据，特殊数据会超过从java传过来的数据
        /// 这里的key是Token
        /// </summary>
        public Dictionary<string, PrintStruct> BusinessDataToken { get; set; }
    }

    public class ExportPrintDto
    {
        public ExportPrintDefinition PrintDefinition { get; set; }
        /// <summary>
        /// Values are typed as object, so their runtime type depends on how the dictionary was
        /// filled.
        /// </summary>
        public Dictionary<string, Object> BusinessData { get; set; }
    }

    public class ModelCellStyle
    {
        public int? Width { get; set; }

        public bool? Hide { get; set; }
    }

    public class ModelRow
    {
        public Dictionary<string, ModelCell> Cells { get; set; }
        /// <summary>
        /// Height and Hide are nullable, so a null can be told apart from an explicit zero or
        /// false.
        /// </summary>
        public int? Height { get; set; }

        public bool? Hide { get; set; }

        public string DataSource { get; set; }

        public int RowIndex { get; set; }
    }

    public class ModelCell
    {
        /// <summary>
        /// Style is a nullable int, so a cell can carry no style reference at all.
        /// </summary>
        public int? Style { get; set; }
        public string RenderType { get; set; }
        public string Text { get; set; }
        public string DataField { get; set; }
        public List<int>? Merge { get; set; }

        public string Format { get; set; }
        /// <summary>
        /// 表格中显示的数据方式 <see cref="DataFieldDisplayModeEnum"/>
        /// </summary>
        public string Displaymode { get; set; }
    }

    /// <summary>
    /// StarRow and EndRow are plain ints and ModelRows may be null, so a group can have bounds but
    /// no rows.
    /// </summary>
    public class GroupSource
    {
        /// <summary>
        /// 分组所属类型 Motherboard 主板（主表） BobyBoard 主板（子表）Source= 数据字典
        /// </summary>
        public RenderType RenderType { get; set; }

        /// <summary>
        /// 开始行
        /// </summary>
        public int StarRow { get; set; }

        /// <summary>
        /// 如果是主板数据 那么就是成Source的数量 如果不是主板数据就是1
        /// </summary>
        public int EndRow { get; set; }

        /// <summary>
        /// 分组的名称
        /// </summary>
        public string SourceName { get; set; }
        /// <summary>
        /// 这个组的所有行的数据
        /// </summary>
        public List<ModelRow>? ModelRows { get; set; }
    }

    /// <summary>
    /// The column bounds are named StartClo and EndClo, and serializers that match by property name
    /// expect those exact spellings.
    /// </summary>
    public class PrintArea
    {
        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public int StartClo { get; set; }

        public int EndClo { get; set; }

    }

    /// <summary>
    /// Bl and It are non-nullable bools, and Fs, Vt, Ht, Tr and Tb are non-nullable ints, so an
    /// unset style reads as false or 0 rather than null.
    /// </summary>
    public class PrintCellStyle
    {
        public Ct Ct { get; set; }

        /// <summary>
        /// 背景色
        /// </summary>
        public string Bg { get; set; }
        /// <summary>
        /// 字体
        /// </summary>
        public string Ff { get; set; }
        /// <summary>
        /// 字体颜色
        /// </summary>
        public string Fc { get; set; }
        /// <summary>
        /// 是否加粗
        /// </summary>
        public bool Bl { get; set; }
        /// <summary>
        /// 斜体
        /// </summary>
        public bool It { get; set; }
        /// <summary>
        /// 字体大下
        /// </summary>
        public int Fs { get; set; }
        /// <summary>
        /// 中划线
        /// </summary>
        public string Cl { get; set; }
        /// <summary>
        /// 下划线
        /// </summary>
        public string Un { get; set; }
        /// <summary>
        /// 垂直位置 0:上 1:中 2:下
        /// </summary>
        public int Vt { get; set; }
        /// <summary>
        /// 水平位置 0:左 1:中 2:右
        /// </summary>
        public int Ht { get; set; }

        /// <summary>
        /// 文字排版角度 <p>0,90,180,270顺时针方向<p/> <p>-1:文字竖排<p/>
        /// </summary>
        public int Tr { get; set; }
        /// <summary>
        /// -1旋转单元格内字体方向 顺时针方向<p>1旋转单元格内字体方向 逆时针方向<p/>
        /// </summary>
        public string Rt { get; set; }
        /// <summary>
        /// 自动换行
        /// </summary>
        public int Tb { get; set; }

        public string V { get; set; }
        public string M { get; set; }

        public string F { get; set; }
        /// <summary>
        /// 批注
        /// </summary>
        public PS Ps { get; set; }

        public Mc Mc { get; set; }
    }

    public class Mc
    {
        public int R { get; set; }
        public int C { get; set; }
        public int Rs { get; set; }
        public int Cs { get; set; }
    }

    public class PS
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int IsShow { get; set; }
        public int Value { get; set; }
    }
}
