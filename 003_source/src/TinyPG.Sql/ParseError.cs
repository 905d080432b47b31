namespace TinyPG.Sql
{
    public class ParseError
    {
        public string Message;
        public int Position;

        public ParseError(string message, int position)
        {
            Message = message;
            Position = position;
        }
    }
}
