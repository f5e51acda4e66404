namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 无限列表数据基类
    /// </summary>
    public abstract class InfiniteListDataBase
    {
        /// <summary>
        /// 数据类型
        /// </summary>
        public int DataType;

        /// <summary>
        /// 设置列表查询数据类型
        /// </summary>
        /// <param name="dataType"></param>
        public abstract void SetDataType(int dataType);
    }
}
