/*
 * Sort orders for card lists: DefaultSort is 0, followed by ascending and descending pairs for
 * data usage (1, 2) and for expiry time (3, 4).
 */
namespace BoxUser.UI.User.UserSetPage.S04User
{
    public enum IotCardCompareType
    {
        /// <summary>
        /// 默认排序方式
        /// </summary>
        DefaultSort =0x00,
        /// <summary>
        /// 流量使用正序
        /// </summary>
        FlowUp = 0x01,
        /// <summary>
        /// 流量使用降序
        /// </summary>
        FlowDown = 0x02,
        /// <summary>
        /// 到期时间正序
        /// </summary>
        ExpireUp = 0x03,
        /// <summary>
        /// 到期时间降序
        /// </summary>
        ExpireDown = 0x04
    }
}
