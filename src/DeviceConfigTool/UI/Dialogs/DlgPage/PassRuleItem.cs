namespace DeviceConfigTool.UI.Dialogs.DlgPage
{
    /// <summary>
    /// 数据模型：通行规则列表中的一行
    /// </summary>
    public class PassRuleItem
    {
        /// <summary>
        /// Every column is held as display text; nothing here converts it.
        /// </summary>
        public string TypeName { get; set; }
        public string IsEnableText { get; set; }
        public string TemplateId { get; set; }
        public string DisplayContent { get; set; }
        public string VoiceContent { get; set; }
        public string GateActionText { get; set; }
    }
}
