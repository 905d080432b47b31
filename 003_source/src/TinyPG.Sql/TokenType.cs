namespace TinyPG.Sql
{
    public enum TokenType
    {
        // non-terminals
        Start,
        OrExpr,
        AndExpr,
        CompareExpr,

        // terminals
        FIELDNAME,
        EQUALS,
        NOTEQUALS,
        SMALLER,
        LARGER,
        SMALLERTHAN,
        LARGERTHAN,
        LIKE,
        VALUE,
        AND,
        OR,
        BROPEN,
        BRCLOSE,
        EOF
    }
}
