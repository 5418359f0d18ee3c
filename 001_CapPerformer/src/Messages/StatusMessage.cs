using CapPerformer.Other;

namespace CapPerformer.Messages
{
    /// <summary>
    /// A text for the status bar, with its level's colours. Time is how long it stays, in
    /// milliseconds; null keeps it until the next message.
    /// </summary>
    public abstract class StatusMessage
    {
        protected StatusMessage(string message, StatusLevel statusLevel, int? time)
        {
            Message = message;
            StatusLevel = statusLevel;
            Time = time;
        }

        public string Message { get; }

        public StatusLevel StatusLevel { get; }

        public int? Time { get; }
    }

    public class ErrorMessage : StatusMessage
    {
        public ErrorMessage(string message, int? time = null) : base(message, new StatusLevelError(), time) {}
    }

    public class InfoMessage : StatusMessage
    {
        public InfoMessage(string message, int? time = null) : base(message, new StatusLevelInfo(), time) {}
    }

    public class NormalMessage : StatusMessage
    {
        public NormalMessage(string message, int? time = null) : base(message, new StatusLevelNormal(), time) {}
    }

    public class OkMessage : StatusMessage
    {
        public OkMessage(string message, int? time = null) : base(message, new StatusLevelOk(), time) {}
    }

    public class WarningMessage : StatusMessage
    {
        public WarningMessage(string message, int? time = null) : base(message, new StatusLevelWarning(), time) {}
    }
}
