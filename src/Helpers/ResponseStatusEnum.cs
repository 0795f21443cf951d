using System.ComponentModel;

namespace QuasaRio.Utility.Helpers
{
    /// <summary>
    /// 返回请求枚举
    /// </summary>
    public enum ResponseStatusEnum
    {
        /// <summary>
        /// 操作失败 
        /// </summary>
        [Description("操作失败")]
        操作失败 = 0,

        /// <summary>
        /// 操作成功 
        /// </summary>
        [Description("操作成功")]
        操作成功 = 1,

        /// <summary>
        /// 未登录
        /// </summary>
        [Description("未登录")]
        未登录 = 2,

        /// <summary>
        /// 没有权限
        /// </summary>
        [Description("没有权限")]
        没有权限 = 3,
        /// <summary>
        /// 系统异常
        /// </summary>
        [Description("系统异常")]
        系统异常 = 4

    }
}
