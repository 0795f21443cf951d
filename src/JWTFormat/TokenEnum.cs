namespace QuasaRio.Utility.JWTFormat
{
    /// <summary>
    /// Login channels: each value carries a Prefix naming the user key space for that client type.
    /// </summary>
    public enum TokenEnum
    {
        /// <summary>
        /// TMD
        /// </summary>
        [Prefix("QuasarioUser")]
        主站 = 1,
        /// <summary>
        /// 配服
        /// </summary>
        [Prefix("PeifuUser")]
        配服 = 2,
        /// <summary>
        /// TMDM
        /// </summary>
        [Prefix("MQuasarioUser")]
        M站 = 3,
        /// <summary>
        /// 商家站
        /// </summary>
        [Prefix("WebXiuKeLogin")]
        商家站 = 4,
        /// <summary>
        /// 小程序站
        /// </summary>
        [Prefix("XcxQuasarioUser")]
        小程序站 = 5,
        /// <summary>
        /// 商家API站
        /// </summary>
        [Prefix("SJUser")]
        商家API = 6,

        /// <summary>
        /// 金开南深农商家API
        /// </summary>
        [Prefix("NSNSJAPIUser")]
        南深农商家API站=7,

        /// <summary>
        /// 金开公众号
        /// </summary>
        [Prefix("JKWechatUser")]
        金开公众号 = 8,

        /// <summary>
        /// 金开南深农商家站
        /// </summary>
        [Prefix("NSNSJUser")]
        南深农商家站 = 9,
        
        /// <summary>
        /// 金开APP
        /// </summary>
        [Prefix("JKAPPUser")]
        金开APP = 10,

        /// <summary>
        /// 享车小程序
        /// </summary>
        [Prefix("XCXCXUser")]
        享车小程序=11,

        /// <summary>
        /// 其他小程序
        /// </summary>
        [Prefix("OtherXCXUser")]
        其他小程序=12,

        /// <summary>
        /// 社区公众号
        /// </summary>
        [Prefix("CommunityUser")]
        社区公众号=13,
        /// <summary>
        /// 南深农小程序
        /// </summary>
        [Prefix("NSNXCXUser")]
        南深农小程序=14,
        /// <summary>
        /// 南深农M站
        /// </summary>
        [Prefix("NSNMUser")]
        南深农M站=15,
        /// <summary>
        /// 投票公众号
        /// </summary>
        [Prefix("VoteUser")]
        投票公众号=16,

        /// <summary>
        /// 享车
        /// </summary>
        [Prefix("XCUser")]
        享车=17,

        /// <summary>
        /// 工科会
        /// </summary>
        [Prefix("GKHUser")]
        工科会=18
    }
}
