/*
 * Nullable print settings for one column: a width and a hide flag, each left null when unset.
 */
namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    public class ColumnCellStyle
    {
       
        public int? Width { get; set; }
        /// <summary>
        /// 是否隐藏列
        /// </summary>
        public bool? Hide { get; set; }

    }
}
