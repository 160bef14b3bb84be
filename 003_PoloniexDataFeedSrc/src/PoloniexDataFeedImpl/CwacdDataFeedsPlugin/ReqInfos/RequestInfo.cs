/*
 * Holds integer sentinels: -1 for an invalid request id, and 0 for an unsupported field or
 * resolution.
 */
namespace IxteTo.ReqInfos
{
    public static class RequestInfo
    {
        //// 请求Id
        public const int INVALID_REQUEST_ID = -1;
        //// 不支持字段
        public const int INVALID_FIELD = 0;
        //// 无效的分辨率
        public const int INVALID_RESOLUTION = 0;
    }
}
