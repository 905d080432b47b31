namespace TinyPG.Sql
{
    public class ParseTree : ParseNode
    {
        public ParseErrors Errors = new ParseErrors();

        public ParseTree() : base(new Token(), "ParseTree")
        {
        }
    }
}
