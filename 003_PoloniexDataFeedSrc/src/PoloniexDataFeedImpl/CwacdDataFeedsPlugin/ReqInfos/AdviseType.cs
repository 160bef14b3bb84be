namespace IxteTo.ReqInfos
{
    // 定义请求数据类型
    public enum AdviseType
    {
        RealTime,          // 实时Qoute
        StatusLine,          // 静态数据
        Dom                 // Depth of Market (DOM, 市场深度) 可选功能
    }
}
