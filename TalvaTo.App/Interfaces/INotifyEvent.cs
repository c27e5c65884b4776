namespace TalvaTo.App.Interfaces
{
    public enum NotifyEventType
    {
        NotifyRetrieveSettingsAsyncCompleted,
        NotifyRetrieveParallelFirmwareAsyncCompleted,
        NotifyRetrieveParallelBootloaderAsyncCompleted
    }

    /// <summary>
    /// Implemented by the subscribers in a device's NotifyEventSubscribers list.
    /// </summary>
    public interface INotifyEvent
    {
        void HandleNotifyEvent(NotifyEventType type, object sender, object data);
    }
}
