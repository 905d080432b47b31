using System.Collections.Generic;

namespace TinyPG.Sql
{
    public class ParseErrors : List<ParseError>
    {
    }
}
