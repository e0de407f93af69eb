// Plain stand-in for the host's VideoOS.Platform SDK (see Platform.cs): messages and the data of
// the client's floating message bar.
namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class Message
    {
        public Message(string messageId, object data = null)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    public static class MessageId
    {
        /// <summary>
        /// In this stub it holds only the theme indication, while the SDK's MessageId.SmartClient
        /// also defines other ids, such as SmartClientMessageCommand, which callers here spell out
        /// as strings.
        /// </summary>
        public static class SmartClient
        {
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }
    }

    public enum SmartClientMessageDataType
    {
        Info,
        Warning,
        Error,
        Task
    }

    public enum SmartClientMessageDataPriority
    {
        Normal,
        High
    }

    public enum SmartClientMessageDataTaskState
    {
        Normal,
        InProgress,
        Success,
        Cancelled,
        Error
    }

    /// <summary>
    /// One message of the floating message bar, sent with SmartClient.SmartClientMessageCommand.
    /// </summary>
    public class SmartClientMessageData
    {
        public object MessageId { get; set; }
        public string Message { get; set; }
        public SmartClientMessageDataType MessageType { get; set; }
        public string ButtonText { get; set; }
        public bool IsClosable { get; set; }
        public SmartClientMessageDataPriority Priority { get; set; }
        public double TaskProgress { get; set; }
        public SmartClientMessageDataTaskState TaskState { get; set; }
        public string TaskText { get; set; }
    }
}
