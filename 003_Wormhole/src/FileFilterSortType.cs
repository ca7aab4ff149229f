/*
 * Two plain sorts, then six random variants: three from the latest files and three from the
 * earliest.
 */
namespace Wormhole
{
    /// <summary>
    /// 文件夹中文件的筛选排序方式：按创建时间排序，或取最新（最早）的几个之后随机
    /// </summary>
    public enum FileFilterSortType
    {
        FromLatestToEarly,
        FromEarliestToLate,
        RandomAfterLatest1,
        RandomAfterLatest2,
        RandomAfterLatest3,
        RandomAfterEarliest1,
        RandomAfterEarliest2,
        RandomAfterEarliest3
    }
}
