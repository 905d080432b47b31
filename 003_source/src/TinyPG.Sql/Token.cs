namespace TinyPG.Sql
{
    public class Token
    {
        public TokenType Type;
        public string Text;
    }
}
