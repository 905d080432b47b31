// Stand-in for Microsoft SQL Server: a small T-SQL parser for the statement shapes that its clients send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    internal abstract class Expr
    {
    }

    internal sealed class Lit : Expr
    {
        public object Value;
        public bool Ansi;
    }

    internal sealed class ColRef : Expr
    {
        public string Qual, Name;
    }

    internal sealed class Bin : Expr
    {
        public string Op;
        public Expr L, R;
    }

    internal sealed class Unary : Expr
    {
        public string Op;            // NOT, -
        public Expr E;
    }

    internal sealed class Test : Expr
    {
        public string Op;            // ISNULL, IN
        public bool Negate;
        public Expr E;
        public List<Expr> Items = new List<Expr>();
    }

    internal sealed class Call : Expr
    {
        public string Name;
        public List<Expr> Args = new List<Expr>();
        public bool Star;
        public TypeSpec Type;        // CAST / CONVERT
    }

    internal sealed class SubQuery : Expr
    {
        public Select Query;
    }

    internal sealed class Variable : Expr
    {
        public string Name;
    }

    internal sealed class Select
    {
        public Expr Top;
        public readonly List<SelectItem> Items = new List<SelectItem>();
        public readonly List<Source> From = new List<Source>();
        public Expr Where;
        public Select Union;
        public bool UnionAll;
    }

    internal sealed class SelectItem
    {
        public Expr E;
        public string Alias;
        public bool Star;
        public string StarQual;
    }

    internal sealed class Source
    {
        public string[] Name;
        public Select Sub;
        public string Alias;
        public string Join = "";     // "", INNER, LEFT, CROSS
        public Expr On;
    }

    internal sealed class TypeSpec
    {
        public string Schema, Name;
        public int? A, B;
    }

    internal sealed class ColumnDef
    {
        public string Name;
        public TypeSpec Type;
        public bool? Nullable;
        public bool Identity;
        public decimal Seed = 1, Increment = 1;
        public string Computed;
        public string Collation;
        public bool RowGuid;
        public readonly List<ConstraintDef> Constraints = new List<ConstraintDef>();
    }

    internal sealed class ConstraintDef
    {
        public string Name;
        public string Kind;          // PK, UQ, C, F, D
        public bool? Clustered;
        public readonly List<string> Columns = new List<string>();
        public string Definition;
        public string[] RefTable;
        public readonly List<string> RefColumns = new List<string>();
        public string OnDelete = "NO_ACTION", OnUpdate = "NO_ACTION";
    }

    internal sealed class Stmt
    {
        public string Kind;          // USE, SET, SELECT, INSERT, BULK, CREATE DATABASE, CREATE SCHEMA, CREATE TABLE, CREATE INDEX, CREATE TYPE, CREATE <module>, ALTER TABLE, EXEC
        public string[] Name;
        public string Option;
        public bool On;
        public Select Query;
        public readonly List<string> Columns = new List<string>();
        public readonly List<List<Expr>> Values = new List<List<Expr>>();
        public readonly List<ColumnDef> ColumnDefs = new List<ColumnDef>();
        public readonly List<ConstraintDef> Constraints = new List<ConstraintDef>();
        public readonly HashSet<string> Options = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string[] Table;
        public string Text;
        public string ModuleType;
        public bool Unique;
        public string IndexType;
        public TypeSpec Type;
        public bool Nullable = true;
        public List<Expr> Args = new List<Expr>();
    }

    internal sealed class Parser
    {
        enum K { Ident, Num, Str, Bin, Var, Op, End }

        sealed class Tok
        {
            public K Kind;
            public string S;
            public object Value;
            public bool Quoted, Ansi;
            public int Pos, End;
        }

        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "ON", "UNION", "ORDER", "GROUP", "HAVING",
            "SET", "USE", "INSERT", "CREATE", "ALTER", "EXEC", "EXECUTE", "AND", "OR", "NOT", "AS", "WITH", "INTO", "VALUES", "BEGIN",
            "COMMIT", "ROLLBACK", "DECLARE", "IF", "ELSE", "RETURN", "PRINT", "DROP", "UPDATE", "DELETE", "OPTION", "FOR", "TOP",
            "DISTINCT", "IS", "NULL", "IN", "LIKE", "BETWEEN", "CASE", "WHEN", "THEN", "END", "BY",
        };

        readonly string _text;
        readonly List<Tok> _toks = new List<Tok>();
        int _i;

        public Parser(string text)
        {
            _text = text;
            Lex();
        }

        Tok Peek => _toks[_i];

        Tok PeekAt(int n) => _toks[Math.Min(_i + n, _toks.Count - 1)];

        Tok Next() => _toks[_i < _toks.Count - 1 ? _i++ : _i];

        bool IsWord(Tok t, string w) => t.Kind == K.Ident && !t.Quoted && string.Equals(t.S, w, StringComparison.OrdinalIgnoreCase);

        bool IsOp(Tok t, string op) => t.Kind == K.Op && t.S == op;

        bool Word(string w)
        {
            if (IsWord(Peek, w))
            {
                _i++;
                return true;
            }
            return false;
        }

        bool Op(string op)
        {
            if (IsOp(Peek, op))
            {
                _i++;
                return true;
            }
            return false;
        }

        SqlError Syntax()
        {
            var t = Peek.Kind == K.End && _i > 0 ? _toks[_i - 1] : Peek;
            return new SqlError(102, 15, string.Format("Incorrect syntax near '{0}'.", t.Kind == K.End ? "" : _text.Substring(t.Pos, t.End - t.Pos)));
        }

        void ExpectWord(string w)
        {
            if (!Word(w))
            {
                throw Syntax();
            }
        }

        void ExpectOp(string op)
        {
            if (!Op(op))
            {
                throw Syntax();
            }
        }

        string Ident()
        {
            if (Peek.Kind != K.Ident)
            {
                throw Syntax();
            }
            return Next().S;
        }

        void Lex()
        {
            int i = 0, n = _text.Length;
            while (true)
            {
                while (i < n && char.IsWhiteSpace(_text[i]))
                {
                    i++;
                }
                if (i + 1 < n && _text[i] == '-' && _text[i + 1] == '-')
                {
                    while (i < n && _text[i] != '\n')
                    {
                        i++;
                    }
                    continue;
                }
                if (i + 1 < n && _text[i] == '/' && _text[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (_text[i] == '/' && i + 1 < n && _text[i + 1] == '*')
                        {
                            depth++;
                            i++;
                        }
                        else if (_text[i] == '*' && i + 1 < n && _text[i + 1] == '/')
                        {
                            depth--;
                            i++;
                        }
                        i++;
                    }
                    while (depth > 0 && i < n);
                    continue;
                }
                var t = new Tok { Pos = i };
                if (i >= n)
                {
                    t.Kind = K.End;
                    t.End = n;
                    _toks.Add(t);
                    return;
                }
                char c = _text[i];
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n && (_text[i] != close || (i + 1 < n && _text[i + 1] == close)))
                    {
                        if (_text[i] == close)
                        {
                            i++;
                        }
                        sb.Append(_text[i++]);
                    }
                    i++;
                    t.Kind = K.Ident;
                    t.S = sb.ToString();
                    t.Quoted = true;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && _text[i + 1] == '\''))
                {
                    t.Ansi = c == '\'';
                    i += c == '\'' ? 1 : 2;
                    var sb = new StringBuilder();
                    while (i < n && (_text[i] != '\'' || (i + 1 < n && _text[i + 1] == '\'')))
                    {
                        if (_text[i] == '\'')
                        {
                            i++;
                        }
                        sb.Append(_text[i++]);
                    }
                    i++;
                    t.Kind = K.Str;
                    t.Value = sb.ToString();
                }
                else if (c == '0' && i + 1 < n && (_text[i + 1] == 'x' || _text[i + 1] == 'X'))
                {
                    int s = i += 2;
                    while (i < n && Uri.IsHexDigit(_text[i]))
                    {
                        i++;
                    }
                    var hex = _text.Substring(s, i - s);
                    if (hex.Length % 2 == 1)
                    {
                        hex = "0" + hex;
                    }
                    var bytes = new byte[hex.Length / 2];
                    for (int k = 0; k < bytes.Length; k++)
                    {
                        bytes[k] = Convert.ToByte(hex.Substring(k * 2, 2), 16);
                    }
                    t.Kind = K.Bin;
                    t.Value = bytes;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(_text[i + 1])))
                {
                    int s = i;
                    while (i < n && (char.IsDigit(_text[i]) || _text[i] == '.'))
                    {
                        i++;
                    }
                    bool exp = i < n && (_text[i] == 'e' || _text[i] == 'E');
                    if (exp)
                    {
                        i++;
                        if (i < n && (_text[i] == '+' || _text[i] == '-'))
                        {
                            i++;
                        }
                        while (i < n && char.IsDigit(_text[i]))
                        {
                            i++;
                        }
                    }
                    var num = _text.Substring(s, i - s);
                    var inv = CultureInfo.InvariantCulture;
                    int iv;
                    long lv;
                    t.Kind = K.Num;
                    t.Value = exp ? double.Parse(num, inv) : num.Contains(".") ? decimal.Parse(num, inv)
                        : int.TryParse(num, NumberStyles.None, inv, out iv) ? iv : long.TryParse(num, NumberStyles.None, inv, out lv) ? (object)lv : decimal.Parse(num, inv);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int s = i++;
                    while (i < n && (char.IsLetterOrDigit(_text[i]) || _text[i] == '_' || _text[i] == '@' || _text[i] == '#' || _text[i] == '$'))
                    {
                        i++;
                    }
                    t.S = _text.Substring(s, i - s);
                    t.Kind = c == '@' ? K.Var : K.Ident;
                }
                else
                {
                    string two = i + 1 < n ? _text.Substring(i, 2) : "";
                    t.Kind = K.Op;
                    t.S = two == "<=" || two == ">=" || two == "<>" || two == "!=" ? two : c.ToString();
                    i += t.S.Length;
                }
                t.End = i;
                _toks.Add(t);
            }
        }

        string Slice(int fromTok, int toTok)
        {
            return _text.Substring(_toks[fromTok].Pos, _toks[toTok].End - _toks[fromTok].Pos);
        }

        // true when the text's parentheses pair up outside string literals
        public static bool Balanced(string text)
        {
            int depth = 0;
            foreach (var t in new Parser(text)._toks)
            {
                depth += t.Kind == K.Op && t.S == "(" ? 1 : t.Kind == K.Op && t.S == ")" ? -1 : 0;
                if (depth < 0)
                {
                    return false;
                }
            }
            return depth == 0;
        }

        // ---------- names, types ----------

        public static string[] SplitName(string text)
        {
            try
            {
                var p = new Parser(text);
                var name = p.Name();
                return p.Peek.Kind == K.End ? name : null;
            }
            catch (SqlError)
            {
                return null;
            }
        }

        string[] Name()
        {
            var parts = new List<string>();
            string cur = null;
            while (true)
            {
                if (cur == null && Peek.Kind == K.Ident)
                {
                    cur = Next().S;
                }
                if (IsOp(Peek, ".") && parts.Count < 3)
                {
                    Next();
                    parts.Add(cur ?? "");
                    cur = null;
                    continue;
                }
                break;
            }
            if (cur == null)
            {
                throw Syntax();
            }
            parts.Add(cur);
            return parts.ToArray();
        }

        TypeSpec Type()
        {
            var name = Name();
            var t = new TypeSpec { Name = name[name.Length - 1], Schema = name.Length > 1 ? name[name.Length - 2] : null };
            if (IsOp(Peek, "(") && (PeekAt(1).Kind == K.Num || IsWord(PeekAt(1), "max")))
            {
                Next();
                t.A = Word("max") ? -1 : Convert.ToInt32(Next().Value);
                if (Op(","))
                {
                    t.B = Convert.ToInt32(Next().Value);
                }
                ExpectOp(")");
            }
            return t;
        }

        void SkipParens()
        {
            ExpectOp("(");
            for (int depth = 1; depth > 0 && Peek.Kind != K.End; Next())
            {
                depth += IsOp(Peek, "(") ? 1 : IsOp(Peek, ")") ? -1 : 0;
            }
        }

        List<string> NameList(bool order)
        {
            var list = new List<string>();
            ExpectOp("(");
            do
            {
                list.Add(Ident());
                if (order && !Word("ASC"))
                {
                    Word("DESC");
                }
            }
            while (Op(","));
            ExpectOp(")");
            return list;
        }

        // ---------- batch ----------

        public List<Stmt> ParseBatch()
        {
            var list = new List<Stmt>();
            while (true)
            {
                while (Op(";"))
                {
                }
                if (Peek.Kind == K.End)
                {
                    return list;
                }
                list.Add(Statement());
            }
        }

        Stmt Statement()
        {
            int start = _i;
            var s = new Stmt();
            if (IsWord(Peek, "SELECT"))
            {
                s.Kind = "SELECT";
                s.Query = SelectUnion();
            }
            else if (Word("USE"))
            {
                s.Kind = "USE";
                s.Name = new[] { Ident() };
            }
            else if (Word("SET"))
            {
                s.Kind = "SET";
                s.Option = Ident().ToUpperInvariant();
                if (s.Option == "IDENTITY_INSERT")
                {
                    s.Name = Name();
                }
                else if (s.Option == "TRANSACTION")
                {
                    ExpectWord("ISOLATION");
                    ExpectWord("LEVEL");
                    while (Peek.Kind == K.Ident && !Reserved.Contains(Peek.S))
                    {
                        Next();
                    }
                    return s;
                }
                while (Op(","))
                {
                    Ident();
                }
                s.On = Word("ON");
                if (!s.On)
                {
                    Next();
                }
            }
            else if (Word("INSERT"))
            {
                Insert(s);
            }
            else if (Word("CREATE"))
            {
                Create(s, start);
            }
            else if (Word("ALTER"))
            {
                ExpectWord("TABLE");
                AlterTable(s);
            }
            else if (Word("EXEC") || Word("EXECUTE"))
            {
                s.Kind = "EXEC";
                s.Name = Name();
                while (Peek.Kind != K.End && !IsOp(Peek, ";") && !(Peek.Kind == K.Ident && Reserved.Contains(Peek.S)))
                {
                    s.Args.Add(Expression());
                    if (!Op(","))
                    {
                        break;
                    }
                }
            }
            else
            {
                throw Syntax();
            }
            return s;
        }

        void Insert(Stmt s)
        {
            if (IsWord(Peek, "BULK") && !IsOp(PeekAt(1), "(") && !IsWord(PeekAt(1), "VALUES"))
            {
                Next();
                s.Kind = "BULK";
                s.Name = Name();
                ExpectOp("(");
                do
                {
                    s.Columns.Add(Ident());
                    for (int depth = 0; Peek.Kind != K.End && !(depth == 0 && (IsOp(Peek, ",") || IsOp(Peek, ")"))); Next())
                    {
                        depth += IsOp(Peek, "(") ? 1 : IsOp(Peek, ")") ? -1 : 0;
                    }
                }
                while (Op(","));
                ExpectOp(")");
                if (Word("WITH"))
                {
                    ExpectOp("(");
                    do
                    {
                        s.Options.Add(Ident());
                        if (Op("="))
                        {
                            Next();
                        }
                    }
                    while (Op(","));
                    ExpectOp(")");
                }
                return;
            }
            s.Kind = "INSERT";
            Word("INTO");
            s.Name = Name();
            if (IsOp(Peek, "("))
            {
                s.Columns.AddRange(NameList(false));
            }
            ExpectWord("VALUES");
            do
            {
                ExpectOp("(");
                var row = new List<Expr>();
                do
                {
                    row.Add(Expression());
                }
                while (Op(","));
                ExpectOp(")");
                s.Values.Add(row);
            }
            while (Op(","));
        }

        void Create(Stmt s, int start)
        {
            s.Unique = Word("UNIQUE");
            bool? clustered = Word("CLUSTERED") ? true : Word("NONCLUSTERED") ? false : (bool?)null;
            bool xml = Word("PRIMARY") ? true : false;
            xml |= Word("XML");
            if (Word("INDEX"))
            {
                s.Kind = "CREATE INDEX";
                s.IndexType = xml ? "XML" : clustered == true ? "CLUSTERED" : "NONCLUSTERED";
                s.Name = new[] { Ident() };
                ExpectWord("ON");
                s.Table = Name();
                s.Columns.AddRange(NameList(true));
                SkipTail();
                return;
            }
            var what = Ident().ToUpperInvariant();
            if (what == "PROC")
            {
                what = "PROCEDURE";
            }
            s.Kind = "CREATE " + what;
            s.Name = Name();
            switch (what)
            {
                case "DATABASE":
                    while (Peek.Kind != K.End && !IsOp(Peek, ";"))
                    {
                        if (IsOp(Peek, "("))
                        {
                            SkipParens();
                        }
                        else
                        {
                            Next();
                        }
                    }
                    return;
                case "SCHEMA":
                    if (Word("AUTHORIZATION"))
                    {
                        Ident();
                    }
                    return;
                case "TYPE":
                    ExpectWord("FROM");
                    s.Type = Type();
                    s.Nullable = !Word("NOT");
                    Word("NULL");
                    return;
                case "TABLE":
                    ExpectOp("(");
                    do
                    {
                        if (IsOp(Peek, ")"))
                        {
                            break;
                        }
                        if (IsConstraintStart())
                        {
                            s.Constraints.Add(Constraint());
                        }
                        else
                        {
                            s.ColumnDefs.Add(ColumnDefinition());
                        }
                    }
                    while (Op(","));
                    ExpectOp(")");
                    SkipTail();
                    return;
                case "VIEW":
                case "PROCEDURE":
                case "FUNCTION":
                case "TRIGGER":
                case "RULE":
                case "DEFAULT":
                    s.Text = _text.Substring(_toks[start].Pos).TrimEnd();
                    if (what == "TRIGGER")
                    {
                        ExpectWord("ON");
                        s.Table = Name();
                    }
                    if (what == "VIEW")
                    {
                        try
                        {
                            if (IsOp(Peek, "("))
                            {
                                SkipParens();
                            }
                            if (Word("WITH"))
                            {
                                do
                                {
                                    Ident();
                                }
                                while (Op(","));
                            }
                            ExpectWord("AS");
                            s.Query = SelectUnion();
                            while (Op(";"))
                            {
                            }
                            if (Peek.Kind != K.End)
                            {
                                s.Query = null;
                            }
                        }
                        catch (SqlError)
                        {
                            s.Query = null;
                        }
                    }
                    s.ModuleType = what == "VIEW" ? "V" : what == "PROCEDURE" ? "P" : what == "TRIGGER" ? "TR" : what == "RULE" ? "R" : what == "DEFAULT" ? "D" : "FN";
                    for (; Peek.Kind != K.End; Next())
                    {
                        if (what == "FUNCTION" && IsWord(Peek, "RETURNS"))
                        {
                            s.ModuleType = PeekAt(1).Kind == K.Var ? "TF" : IsWord(PeekAt(1), "TABLE") ? "IF" : "FN";
                            what = "";
                        }
                    }
                    return;
                default:
                    throw Syntax();
            }
        }

        // ON [PRIMARY], TEXTIMAGE_ON [PRIMARY], WITH (...), INCLUDE (...)
        void SkipTail()
        {
            while (true)
            {
                if ((IsWord(Peek, "ON") && !IsWord(PeekAt(1), "DELETE") && !IsWord(PeekAt(1), "UPDATE")) || Word("TEXTIMAGE_ON") || Word("FILESTREAM_ON"))
                {
                    Word("ON");
                    Ident();
                    if (IsOp(Peek, "("))
                    {
                        SkipParens();
                    }
                }
                else if (Word("WITH") || Word("INCLUDE"))
                {
                    if (IsOp(Peek, "("))
                    {
                        SkipParens();
                    }
                    else
                    {
                        Ident();
                        if (Op("="))
                        {
                            Next();
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }

        bool IsConstraintStart()
        {
            return IsWord(Peek, "CONSTRAINT") || IsWord(Peek, "PRIMARY") || IsWord(Peek, "UNIQUE") || IsWord(Peek, "CHECK") || IsWord(Peek, "FOREIGN") || IsWord(Peek, "DEFAULT");
        }

        ColumnDef ColumnDefinition()
        {
            var c = new ColumnDef { Name = Ident() };
            if (Word("AS"))
            {
                int from = _i;
                Expression();
                c.Computed = Slice(from, _i - 1);
                if (Word("PERSISTED"))
                {
                    if (Word("NOT"))
                    {
                        ExpectWord("NULL");
                    }
                }
                return c;
            }
            c.Type = Type();
            string name = null;
            while (true)
            {
                if (Word("NULL"))
                {
                    c.Nullable = true;
                }
                else if (IsWord(Peek, "NOT") && IsWord(PeekAt(1), "NULL"))
                {
                    _i += 2;
                    c.Nullable = false;
                }
                else if (Word("IDENTITY"))
                {
                    c.Identity = true;
                    if (Op("("))
                    {
                        c.Seed = Convert.ToDecimal(Number());
                        ExpectOp(",");
                        c.Increment = Convert.ToDecimal(Number());
                        ExpectOp(")");
                    }
                    NotForReplication();
                }
                else if (Word("COLLATE"))
                {
                    c.Collation = Ident();
                }
                else if (Word("ROWGUIDCOL"))
                {
                    c.RowGuid = true;
                }
                else if (Word("SPARSE") || Word("FILESTREAM"))
                {
                }
                else if (Word("CONSTRAINT"))
                {
                    name = Ident();
                }
                else if (IsConstraintStart() || IsWord(Peek, "REFERENCES"))
                {
                    var k = Constraint();
                    k.Name = k.Name ?? name;
                    name = null;
                    c.Constraints.Add(k);
                }
                else
                {
                    return c;
                }
            }
        }

        object Number()
        {
            bool neg = Op("-");
            var v = Next().Value;
            if (v == null)
            {
                throw Syntax();
            }
            return neg ? -Convert.ToDecimal(v) : v;
        }

        void NotForReplication()
        {
            if (IsWord(Peek, "NOT") && IsWord(PeekAt(1), "FOR"))
            {
                _i += 2;
                ExpectWord("REPLICATION");
            }
        }

        ConstraintDef Constraint()
        {
            var k = new ConstraintDef();
            if (Word("CONSTRAINT"))
            {
                k.Name = Ident();
            }
            if (Word("PRIMARY") || Word("UNIQUE"))
            {
                k.Kind = IsWord(_toks[_i - 1], "PRIMARY") ? "PK" : "UQ";
                if (k.Kind == "PK")
                {
                    ExpectWord("KEY");
                }
                k.Clustered = Word("CLUSTERED") ? true : Word("NONCLUSTERED") ? false : (bool?)null;
                if (IsOp(Peek, "("))
                {
                    k.Columns.AddRange(NameList(true));
                }
                SkipTail();
            }
            else if (Word("CHECK"))
            {
                k.Kind = "C";
                NotForReplication();
                k.Definition = Parenthesized();
            }
            else if (Word("DEFAULT"))
            {
                k.Kind = "D";
                if (IsOp(Peek, "("))
                {
                    k.Definition = Parenthesized();
                }
                else
                {
                    int from = _i;
                    Primary();
                    k.Definition = "(" + Slice(from, _i - 1) + ")";
                }
                if (Word("FOR"))
                {
                    k.Columns.Add(Ident());
                }
                if (Word("WITH"))
                {
                    ExpectWord("VALUES");
                }
            }
            else
            {
                k.Kind = "F";
                if (Word("FOREIGN"))
                {
                    ExpectWord("KEY");
                    k.Columns.AddRange(NameList(false));
                }
                ExpectWord("REFERENCES");
                k.RefTable = Name();
                if (IsOp(Peek, "("))
                {
                    k.RefColumns.AddRange(NameList(false));
                }
                while (IsWord(Peek, "ON") && (IsWord(PeekAt(1), "DELETE") || IsWord(PeekAt(1), "UPDATE")))
                {
                    Next();
                    bool delete = IsWord(Next(), "DELETE");
                    string action = Ident().ToUpperInvariant();
                    if (action == "NO" || action == "SET")
                    {
                        action += "_" + Ident().ToUpperInvariant();
                    }
                    if (delete)
                    {
                        k.OnDelete = action;
                    }
                    else
                    {
                        k.OnUpdate = action;
                    }
                }
                NotForReplication();
            }
            return k;
        }

        string Parenthesized()
        {
            int from = _i;
            ExpectOp("(");
            Expression();
            ExpectOp(")");
            return Slice(from, _i - 1);
        }

        void AlterTable(Stmt s)
        {
            s.Kind = "ALTER TABLE";
            s.Name = Name();
            if (Word("WITH"))
            {
                s.On = Word("CHECK");
                if (!s.On)
                {
                    ExpectWord("NOCHECK");
                }
            }
            if (IsWord(Peek, "CHECK") || IsWord(Peek, "NOCHECK"))
            {
                s.Option = Next().S.ToUpperInvariant();
                ExpectWord("CONSTRAINT");
                s.Columns.Add(Ident());
                return;
            }
            ExpectWord("ADD");
            do
            {
                if (IsConstraintStart())
                {
                    s.Constraints.Add(Constraint());
                }
                else
                {
                    s.ColumnDefs.Add(ColumnDefinition());
                }
            }
            while (Op(","));
        }

        // ---------- SELECT ----------

        Select SelectUnion()
        {
            var q = SelectCore();
            if (Word("UNION"))
            {
                q.UnionAll = Word("ALL");
                q.Union = SelectUnion();
            }
            return q;
        }

        Select SelectCore()
        {
            ExpectWord("SELECT");
            var q = new Select();
            if (Word("TOP"))
            {
                if (Op("("))
                {
                    q.Top = Expression();
                    ExpectOp(")");
                }
                else
                {
                    q.Top = Primary();
                }
            }
            do
            {
                var item = new SelectItem();
                if (Op("*"))
                {
                    item.Star = true;
                }
                else if (Peek.Kind == K.Ident && IsOp(PeekAt(1), ".") && IsOp(PeekAt(2), "*"))
                {
                    item.StarQual = Next().S;
                    _i += 2;
                    item.Star = true;
                }
                else
                {
                    item.E = Expression();
                    item.Alias = Alias();
                }
                q.Items.Add(item);
            }
            while (Op(","));
            if (Word("FROM"))
            {
                q.From.Add(TableSource());
                while (true)
                {
                    string join = Op(",") ? "CROSS" : Word("CROSS") ? "CROSS" : Word("INNER") ? "INNER" : Word("LEFT") ? "LEFT" : IsWord(Peek, "JOIN") ? "INNER" : null;
                    if (join == null)
                    {
                        break;
                    }
                    if (join == "LEFT")
                    {
                        Word("OUTER");
                    }
                    if (!IsOp(_toks[_i - 1], ","))
                    {
                        ExpectWord("JOIN");
                    }
                    var src = TableSource();
                    src.Join = join;
                    if (join != "CROSS")
                    {
                        ExpectWord("ON");
                        src.On = Expression();
                    }
                    q.From.Add(src);
                }
            }
            if (Word("WHERE"))
            {
                q.Where = Expression();
            }
            return q;
        }

        string Alias()
        {
            if (Word("AS"))
            {
                return Peek.Kind == K.Str ? (string)Next().Value : Ident();
            }
            if (Peek.Kind == K.Ident && (Peek.Quoted || !Reserved.Contains(Peek.S)))
            {
                return Next().S;
            }
            return null;
        }

        Source TableSource()
        {
            var src = new Source();
            if (Op("("))
            {
                src.Sub = SelectUnion();
                ExpectOp(")");
            }
            else
            {
                src.Name = Name();
            }
            src.Alias = Alias();
            if (IsWord(Peek, "WITH") && IsOp(PeekAt(1), "("))
            {
                Next();
                SkipParens();
            }
            return src;
        }

        // ---------- expressions ----------

        public static Expr ParseExpression(string text)
        {
            var p = new Parser(text);
            var e = p.Expression();
            if (p.Peek.Kind != K.End)
            {
                throw p.Syntax();
            }
            return e;
        }

        Expr Expression()
        {
            var e = AndExpr();
            while (Word("OR"))
            {
                e = new Bin { Op = "OR", L = e, R = AndExpr() };
            }
            return e;
        }

        Expr AndExpr()
        {
            var e = NotExpr();
            while (Word("AND"))
            {
                e = new Bin { Op = "AND", L = e, R = NotExpr() };
            }
            return e;
        }

        Expr NotExpr()
        {
            return Word("NOT") ? new Unary { Op = "NOT", E = NotExpr() } : Comparison();
        }

        Expr Comparison()
        {
            var e = Additive();
            if (Peek.Kind == K.Op && (Peek.S == "=" || Peek.S == "<>" || Peek.S == "!=" || Peek.S == "<" || Peek.S == ">" || Peek.S == "<=" || Peek.S == ">="))
            {
                var op = Next().S;
                return new Bin { Op = op == "!=" ? "<>" : op, L = e, R = Additive() };
            }
            if (Word("IS"))
            {
                var t = new Test { Op = "ISNULL", E = e, Negate = Word("NOT") };
                ExpectWord("NULL");
                return t;
            }
            bool negate = IsWord(Peek, "NOT") && IsWord(PeekAt(1), "IN");
            if (negate)
            {
                Next();
            }
            if (Word("IN"))
            {
                var t = new Test { Op = "IN", E = e, Negate = negate };
                ExpectOp("(");
                do
                {
                    t.Items.Add(Expression());
                }
                while (Op(","));
                ExpectOp(")");
                return t;
            }
            return e;
        }

        Expr Additive()
        {
            var e = Multiplicative();
            while (IsOp(Peek, "+") || IsOp(Peek, "-"))
            {
                e = new Bin { Op = Next().S, L = e, R = Multiplicative() };
            }
            return e;
        }

        Expr Multiplicative()
        {
            var e = Primary();
            while (IsOp(Peek, "*") || IsOp(Peek, "/") || IsOp(Peek, "%"))
            {
                e = new Bin { Op = Next().S, L = e, R = Primary() };
            }
            return e;
        }

        Expr Primary()
        {
            var t = Peek;
            if (Op("-"))
            {
                return new Unary { Op = "-", E = Primary() };
            }
            if (Op("+"))
            {
                return Primary();
            }
            if (t.Kind == K.Num || t.Kind == K.Str || t.Kind == K.Bin)
            {
                Next();
                return new Lit { Value = t.Value, Ansi = t.Ansi };
            }
            if (t.Kind == K.Var)
            {
                Next();
                return new Variable { Name = t.S.ToUpperInvariant() };
            }
            if (Op("("))
            {
                Expr e = IsWord(Peek, "SELECT") ? new SubQuery { Query = SelectUnion() } : Expression();
                ExpectOp(")");
                return e;
            }
            if (Word("NULL"))
            {
                return new Lit();
            }
            if (t.Kind != K.Ident || (!t.Quoted && Reserved.Contains(t.S) && !IsOp(PeekAt(1), "(")))
            {
                throw Syntax();
            }
            if (IsOp(PeekAt(1), "(") && !t.Quoted)
            {
                var call = new Call { Name = Next().S.ToUpperInvariant() };
                Next();
                if (call.Name == "CAST")
                {
                    call.Args.Add(Expression());
                    ExpectWord("AS");
                    call.Type = Type();
                }
                else if (call.Name == "CONVERT")
                {
                    call.Type = Type();
                    while (Op(","))
                    {
                        call.Args.Add(Expression());
                    }
                }
                else if (Op("*"))
                {
                    call.Star = true;
                }
                else if (!IsOp(Peek, ")"))
                {
                    do
                    {
                        call.Args.Add(Expression());
                    }
                    while (Op(","));
                }
                ExpectOp(")");
                if (Word("OVER"))
                {
                    SkipParens();
                }
                return call;
            }
            var name = Name();
            return new ColRef { Name = name[name.Length - 1], Qual = name.Length > 1 ? name[name.Length - 2] : null };
        }
    }
}
