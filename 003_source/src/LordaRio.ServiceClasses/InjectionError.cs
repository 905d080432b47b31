namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Error of the destination server while exporting, counted by its number.
    /// </summary>
    public class InjectionError
    {
        public InjectionError(int id, string message)
        {
            Id = id;
            Message = message;
            Count = 1;
        }

        public int Id { get; private set; }

        public string Message { get; private set; }

        public int Count { get; set; }

        public bool Refresh { get; set; }
    }
}
