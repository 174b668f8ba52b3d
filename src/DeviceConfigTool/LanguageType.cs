namespace DeviceConfigTool
{
    /// <summary>
    /// 语言种类
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// CN is 0, so it is the default value.
        /// </summary>
        CN,
        EN
    }
}
