namespace SetAutoCADLib.AddinManager.Model
{
    /// <summary>
    /// 注册表版本
    /// </summary>
    public enum BitType
    { 
        /// <summary>
        /// Never assigned by this program; a version left at this value is treated as 64-bit when
        /// the registry is opened.
        /// </summary>
        unknow = 0,
        bit32 = 1,
        bit64 = 2,
    }
}
