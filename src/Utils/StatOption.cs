using System;

namespace LorneTro.Utils
{
    /// <summary>
    /// Statistics categories as bit flags; the values are those of StatOptions, which the stat
    /// dialog offers as 红丁, 赞, 亡丁, 吊坠 and 头像.
    /// </summary>
    [Flags]
    public enum StatOption
    {
        /// <summary>
        /// 红丁: members living
        /// </summary>
        MaleLiving = StatOptions.HongDing,

        /// <summary>
        /// 赞: members with a history
        /// </summary>
        MaleHasHistory = StatOptions.HasHistory,

        /// <summary>
        /// 亡丁: members deceased
        /// </summary>
        MalePrivate = StatOptions.WangDing,

        /// <summary>
        /// 吊坠: members with a pendant
        /// </summary>
        MaleHasPendant = StatOptions.HasPedant,

        /// <summary>
        /// 头像: members with an avatar
        /// </summary>
        MaleHasAvatar = StatOptions.HasAvatar
    }
}
