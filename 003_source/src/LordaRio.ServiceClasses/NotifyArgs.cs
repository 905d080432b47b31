namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Command argument addressed to one workspace.
    /// </summary>
    public class NotifyArgs
    {
        public NotifyArgs(int workspaceId, object data)
        {
            WorkspaceId = workspaceId;
            Data = data;
        }

        public int WorkspaceId { get; private set; }

        public object Data { get; private set; }
    }
}
