namespace MessageCenterNet.Enum
{
    /// <summary>
    /// Тип сообщения
    /// </summary>
    public enum MessageType : byte
    {
        Info = 1,
        Warning = 2,
        Error = 3,
        Popup = 4
    }
}
