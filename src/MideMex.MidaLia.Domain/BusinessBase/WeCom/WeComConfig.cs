namespace MideMex.MidaLia.BusinessBase.WeCom
{
    /// <summary>
    /// Plain settings holder with no defaults; any value left unset stays null.
    /// </summary>
    public class WeComConfig
    {
        /// <summary>
        /// 企业ID
        /// </summary>
        public string CorpId { get; set; }

        /// <summary>
        /// 应用ID（通讯录AgentId）
        /// </summary>
        public string AgentId { get; set; }

        /// <summary>
        /// 应用Secret
        /// </summary>
        public string Secret { get; set; }
    }
}
