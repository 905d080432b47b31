/*
 * Turns a user's search text into parsed search criteria, and keeps the field and key metadata
 * that the parsing and checks depend on. ParseKeysXml or LoadKeysXml fills the shared _fields,
 * _keys and _fKeys lists, and UpdateParserRules passes the non-calculated field names to the
 * scanner, so metadata must be loaded before queries are parsed or validated. A query string first
 * goes through SimplifyQuery, which rewrites inequalities and distributes AND over bracketed OR
 * groups by editing and re-parsing the tree. CreateTreeForBackEnd then strips the connective
 * tokens, and CreateSqlSearchCriterionsList turns each AND group into a SqlSearchCriterion.
 * IsValidQuery chains these steps and checks each value against its field's validation pattern
 * through a static result cache, while the remaining members drive auto-completion, a debug form,
 * search tabs and notifications through the UGController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TinyPG.Sql;
using LordaRio.ServiceClasses;
using LordaRio.UI;
using System.Xml;
using LordaRio.UI.Controls;
using LordaRio.UI.Common;
using System.Text.RegularExpressions;
using LordaRio.UI.UserForms;
using TinyPG.Controls;
using AsyncClient.DataTypes.Full;

using ParseTree = TinyPG.Sql.ParseTree;
using ParseNode = TinyPG.Sql.ParseNode;
using Scanner = TinyPG.Sql.Scanner;
using Parser = TinyPG.Sql.Parser;

namespace LordaRio.UI
{
    public class SqlSearchController
    {
        /// <summary>
        /// Cache of validation results shared by every instance. The key pairs a field descriptor
        /// "Id|Type|RegExp" with the tested value. FieldIsValid keeps at most one entry per
        /// descriptor, so only the most recently tested value for a field is remembered.
        /// </summary>
        private static readonly Dictionary<KeyValuePair<string, string>, bool> FieldsValidStates = new Dictionary<KeyValuePair<string, string>, bool>();

        /// <summary>
        /// Initialised with an empty handler, so raising it never meets a null delegate even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler FieldsChanged = (a, b) => { };

        /// <summary>
        /// Builds a new list on each read that holds only the non-calculated entries of _fields.
        /// Callers may change the returned list without touching the stored one, but the KeyField
        /// objects themselves are shared.
        /// </summary>
        public List<KeyField> Fields
        {
            get
            {
                List<KeyField> fields = new List<KeyField>();

                foreach (KeyField field in _fields)
                    if (!field.IsCalculated)
                        fields.Add(field);

                return fields;
            }
        }

        /// <summary>
        /// The same filtered list as Fields, with each entry boxed as object for consumers that
        /// take untyped lists.
        /// </summary>
        public List<object> FieldsObject
        {
            get
            {
                return Fields.ConvertAll(obj => (object)obj);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes made by callers affect the keys
        /// that QueryIsSimple scores against.
        /// </summary>
        public List<Key> Keys
        {
            get
            {
                return _keys;
            }
        }

        /// <summary>
        /// Rebuilt on each read, keeping only foreign keys whose source fields are all
        /// non-calculated.
        /// </summary>
        public List<ForeignKey> FKeys
        {
            get
            {
                List<ForeignKey> fKeys = new List<ForeignKey>();
                foreach (ForeignKey fKey in _fKeys)
                    if (!fKey.ContainsCalculatedField)
                        fKeys.Add(fKey);

                return fKeys;
            }
        }

        /// <summary>
        /// Removes duplicates from FKeys with ForeignKey.Equals and keeps the first key of each
        /// group. Keys count as duplicates when they list the same KeyField instances in the same
        /// order, whatever their names or tables.
        /// </summary>
        public List<ForeignKey> DifferentFKeys
        {
            get
            {
                List<ForeignKey> list = new List<ForeignKey>();
                foreach (ForeignKey fKey in FKeys)
                {
                    if (!ContainsFKey(list, fKey))
                        list.Add(fKey);
                }
                return list;
            }
        }

        /// <summary>
        /// For a field marked IsNull, CreateSqlSearchCriterionsList turns this literal into a null
        /// criterion value instead of a string.
        /// </summary>
        private const string NullValue = "NULL";

        /// <summary>
        /// The parser holds the scanner created with it in the constructor, so UpdateParserRules
        /// changes the tokens that every later Parse call on this controller sees.
        /// </summary>
        public Parser SqlParser { get; private set; }
        private Scanner _scanner;

        /// <summary>
        /// These metadata lists are replaced wholesale by ParseKeysXml or LoadKeysXml. GetFieldById
        /// and GetFieldByName search _fields, so parsing keys and foreign keys depends on _fields
        /// being filled first.
        /// </summary>
        private List<KeyField> _fields = new List<KeyField>();
        private List<Key> _keys = new List<Key>();
        private List<ForeignKey> _fKeys = new List<ForeignKey>();

        /// <summary>
        /// Created lazily by InitializeDebugForm and reused after that.
        /// </summary>
        private LordaRio.UI.UserForms.SqlDebugForm _debugForm;

        public NodeInfo SearchNode;

        /// <summary>
        /// IntKeys of parent nodes whose search results are still awaited. CheckSearchNode removes
        /// one for each arriving result and posts the search status only once the list is empty.
        /// </summary>
        public List<int> RelatedSearchQueryIntKeys = new List<int>();

        private readonly UGController _controller;

        /// <summary>
        /// Pending group search. CheckRelatedSearch collects arriving result nodes here until their
        /// number matches the number of requests, then opens one tab for all of them and starts a
        /// fresh RelatedSearch.
        /// </summary>
        public RelatedSearch RelatedWaitSearch;

        /// <summary>
        /// Fixed set of comparison operators, each with a display name and its SQL text. Instances
        /// are compared by reference, for example in QueryIsSimple, so only these static objects
        /// should be assigned to a SingleQuery.
        /// </summary>
        public class Conditions
        {
            /// <summary>
            /// Creates a new list on each read with the SQL text of every operator except Unknown,
            /// in the order =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=, LIKE.
            /// </summary>
            public static List<string> ConditionsList
            {
                get
                {
                    return new List<string>
                    {
                        Equals.Value,
                        NotEquals.Value,
                        Smaller.Value,
                        Larger.Value,
                        SmallerEquals.Value,
                        LargerEquals.Value,
                        Like.Value
                    };
                }
            }

            public class Condition
            {
                public string Name;
                public string Value;
                public Condition(string name, string value)
                {
                    Name = name;
                    Value = value;
                }
            }

            /// <summary>
            /// Default for a SingleQuery whose operator was not recognised. Leaving this value in
            /// place makes IsNotFull return false.
            /// </summary>
            public static Condition Unknown = new Condition("Unknown", "");
            public static Condition Equals = new Condition("Equals", "=");
            public static Condition NotEquals = new Condition("NotEquals", "<>");
            public static Condition Larger = new Condition("Larger", ">");
            public static Condition Smaller = new Condition("Smaller", "<");
            public static Condition LargerEquals = new Condition("LargerEquals", ">=");
            public static Condition SmallerEquals = new Condition("SmallerEquals", "<=");
            public static Condition Like = new Condition("Like", "LIKE");
        }

        /// <summary>
        /// One field, operator and value comparison that CreateSearchQueryList reads from the parse
        /// tree.
        /// </summary>
        public class SingleQuery
        {
            public string FieldName;
            public Conditions.Condition Condition = Conditions.Unknown;
            public string Value;

            /// <summary>
            /// Returns true only when the field name, a recognised operator and a non-empty value
            /// are all present, and false as soon as any of them is missing. CreateSearchQueryList
            /// keeps only the queries for which it returns true.
            /// </summary>
            public bool IsNotFull()
            {
                if (string.IsNullOrEmpty(FieldName) || Condition == Conditions.Unknown || string.IsNullOrEmpty(Value))
                    return false;
                return true;
            }   
        }

        /// <summary>
        /// Metadata for one searchable field, read from a Field XML element. Indexed is set only
        /// when the field appears in some Key, and RegExp gets a "(NULL)|" prefix when the field
        /// accepts NULL.
        /// </summary>
        public class KeyField
        {
            public string Id;
            public string Name;
            public string Type;
            public bool Enable;
            public bool Indexed;
            public string RegExp;
            public bool IsCalculated;
            public bool IsNull;


            /// <summary>
            /// True for character, text, xml, uniqueidentifier and date or time column types,
            /// compared case-insensitively, and false when Type is null. For these types
            /// FieldIsValid strips surrounding quotes and spaces from the value before matching it.
            /// </summary>
            public bool NeedsQuotes
            {
                get
                {
                    return (string.Equals(Type, "char", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "varchar", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "text", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "nvarchar", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "ntext", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "xml", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "uniqueidentifier", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "date", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "time", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "datetime2", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "datetimeoffset", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "smalldatetime", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Type, "datetime", StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// One column of a foreign key: the local KeyField it starts from, plus the id and name of
        /// the referenced column.
        /// </summary>
        public class RefKeyField
        {
            public KeyField SourceField;
            public int RefId;
            public string RefName;
        }

        /// <summary>
        /// Foreign key read from an FKey element. GetSameTablesKeysList groups keys by TableId.
        /// </summary>
        public class ForeignKey
        {
            public string Name;
            public ulong TableId;
            public List<RefKeyField> Fields = new List<RefKeyField>();

            /// <summary>
            /// Two keys are equal only when both have the same non-zero number of fields and each
            /// position holds the same KeyField object; names, TableId and referenced columns are
            /// ignored. Example: two keys on [A, B] are equal, a key on [B, A] is not equal to
            /// them, and two empty keys are not equal.
            /// </summary>
            public bool Equals(ForeignKey fKey)
            {
                if (Fields.Count == fKey.Fields.Count && Fields.Count > 0)
                {
                    bool isEquals = true;
                    for (int i = 0; i < Fields.Count; i++)
                    {
                        if (Fields[i].SourceField != fKey.Fields[i].SourceField)
                        {
                            isEquals = false;
                            break;
                        }
                    }
                    if (isEquals)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// True when any source field is calculated, which hides the key from FKeys.
            /// </summary>
            public bool ContainsCalculatedField
            {
                get
                {
                    foreach (RefKeyField field in Fields)
                        if (field.SourceField.IsCalculated)
                            return true;

                    return false;
                }
            }
        }

        /// <summary>
        /// State of a group search that spans several requests. ControlOwned is set to the tab slot
        /// only when the tab is opened.
        /// </summary>
        public class RelatedSearch
        {
            public ControlOwned ControlOwned;
            public NodeInfo SourceNode;
            public List<SqlSearchRequest> RequestsList = new List<SqlSearchRequest>();
            public List<NodeInfo> ReceivedNodes = new List<NodeInfo>();
        }

        /// <summary>
        /// Result of ParseKeysXml. IsEmpty looks only at Fields, so a document that has fields but
        /// no keys still counts as loaded.
        /// </summary>
        public class KeysXml
        {
            public List<KeyField> Fields = new List<KeyField>();
            public List<Key> Keys = new List<Key>();
            public List<ForeignKey> FKeys = new List<ForeignKey>();

            public bool IsEmpty
            {
                get
                {
                    return Fields.Count == 0;
                }
            }
        }

        /// <summary>
        /// A named set of fields. ParseKeys keeps only keys whose Fields list is not empty.
        /// </summary>
        public struct Key
        {
            public string Id;
            public string Name;
            public List<KeyField> Fields;
        }

        /// <summary>
        /// Slot number of the latest search tab, sent with SelectTab. AddSearchTab raises it before
        /// opening a tab, CheckRelatedSearch uses it and then raises it, and RefreshSearchCounter
        /// resets it to zero.
        /// </summary>
        public int SearchCounter;

        /// <summary>
        /// Creates one scanner and parser pair per controller. Field names passed later to
        /// UpdateParserRules affect every parse made through this controller.
        /// </summary>
        public SqlSearchController(UGController controller)
        {
            _scanner = new Scanner();
            SqlParser = new Parser(_scanner);
            _controller = controller;
        }

        /// <summary>
        /// Prefixes every message with the class name so that entries from this controller can be
        /// told apart in the shared log.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, String.Format("[SqlSearchController]{0}", text), true);
        }

        /// <summary>
        /// Проверка на валидность дерева СУБД 
        /// </summary>
        /// <param name="queryString">строка запроса</param>
        /// <returns></returns>
        public bool IsValidQueryTree(string queryString)
        {
            // An empty query counts as a valid tree here, whereas IsValidQuery rejects it.
            if (String.IsNullOrEmpty(queryString)) return true;

            ParseTree tree = SqlParser.Parse(queryString);

            return tree.Errors.Count == 0;
        }

        /// <summary>
        /// Проверка на валидность запроса
        /// </summary>
        /// <param name="queryString">строка запроса</param>
        /// <returns></returns>
        public bool IsValidQuery(string queryString)
        {
            // A query passes only if the simplified string parses, every comparison names a known
            // field and a supported operator, and every value passes its field's validation
            // pattern.
            if (String.IsNullOrEmpty(queryString))
                return false;

            // SimplifyQuery returns text that does not parse unchanged, so a syntax error in the
            // input still shows up in the errors of this tree.
            ParseTree tree = CreateTreeForBackEnd(queryString);
            if (tree.Errors.Count > 0)
                return false;

            bool hasErrors = false;
            List<SqlSearchCriterion> searchCriterionsList = CreateSqlSearchCriterionsList(tree, ref hasErrors);
            if (hasErrors)
                return false;

            return QueryValuesIsValid(searchCriterionsList);
        }

        /// <summary>
        /// Упрощение запроса
        /// </summary>
        /// <param name="queryString">Строка запроса</param>
        /// <returns></returns>
        public string SimplifyQuery(string queryString)
        {
            // A query that does not parse is returned unchanged, and its errors appear when the
            // caller parses it again.
            if (!IsValidQueryTree(queryString))
                return queryString;

            //уберем неравенства
            string replacedQuery = SimplifyNotEquals(queryString);
            //уберем скобки
            replacedQuery = RemoveParentheses(replacedQuery);

            return replacedQuery;
        }

        /// <summary>
        /// Уберем неравенства
        /// Заменим выражение с неравенством на два их объединением: A<>B = A<B OR A>B
        /// </summary>
        /// <param name="queryString">строка запроса</param>
        /// <returns></returns>
        private string SimplifyNotEquals(string queryString)
        {
            // Rewrites every comparison of the form field <> value as (field < value OR field >
            // value) directly in the parse tree, then prints the tree back to text. Example: Age
            // <> 5 becomes a bracketed Age < 5 OR Age > 5, and the text of the new nodes comes
            // from ParseNode.ToString.
            if (!IsValidQueryTree(queryString))
                return queryString;

            ParseTree tree = SqlParser.Parse(queryString);

            // Only comparisons shaped exactly as FIELDNAME NOTEQUALS VALUE are collected; any
            // other use of <> is left alone.
            List<ParseNode> notEqualsNodes = GetNotEqualsNodes(tree.Nodes[0]);

            // Replaced nodes no longer hold a NOTEQUALS child, so the rescan after the first pass
            // normally finds nothing and ends the loop.
            while (notEqualsNodes.Count > 0)
            {
                foreach (ParseNode compareExprNode in notEqualsNodes)
                {
                    // The key and value nodes are captured before the children are cleared. Only
                    // their token text is reused in the new nodes.
                    ParseNode keyNode = compareExprNode.Nodes[0];
                    ParseNode valueNode = compareExprNode.Nodes[2];

                    compareExprNode.Nodes.Clear(); //удалим вершины

                    //добавим вершины
                    compareExprNode.Nodes.Add(compareExprNode.CreateNode(new Token { Type = TokenType.BROPEN, Text = "(" }, "("));
                    //OrExpr
                    ParseNode orExprNode = compareExprNode.CreateNode(new Token { Type = TokenType.OrExpr }, "");
                    // Builds an OrExpr with two AndExpr branches, each holding one CompareExpr.
                    // This is the OrExpr, AndExpr, CompareExpr nesting that
                    // GetParenthesesExprNodes and CreateSqlSearchCriterionsList walk.
                    ParseNode andExprNode1 = orExprNode.CreateNode(new Token { Type = TokenType.AndExpr }, "");
                    ParseNode compareExprNode1 = andExprNode1.CreateNode(new Token { Type = TokenType.CompareExpr }, "");
                    // The field and value text is copied unchanged into both comparisons, so
                    // quotes and square brackets survive the rewrite.
                    compareExprNode1.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.FIELDNAME, Text = keyNode.Token.Text }, keyNode.Token.Text));
                    compareExprNode1.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.SMALLER, Text = "<" }, "<"));
                    compareExprNode1.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.VALUE, Text = valueNode.Token.Text }, valueNode.Token.Text));
                    andExprNode1.Nodes.Add(compareExprNode1);

                    ParseNode andExprNode2 = orExprNode.CreateNode(new Token { Type = TokenType.AndExpr }, "");
                    ParseNode compareExprNode2 = andExprNode2.CreateNode(new Token { Type = TokenType.CompareExpr }, "");
                    compareExprNode2.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.FIELDNAME, Text = keyNode.Token.Text }, keyNode.Token.Text));
                    compareExprNode2.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.LARGER, Text = ">" }, ">"));
                    compareExprNode2.Nodes.Add(compareExprNode1.CreateNode(new Token { Type = TokenType.VALUE, Text = valueNode.Token.Text }, valueNode.Token.Text));
                    andExprNode2.Nodes.Add(compareExprNode2);

                    // The OR token between the two branches makes the printed text a valid
                    // disjunction that parses again.
                    orExprNode.Nodes.Add(andExprNode1);
                    orExprNode.Nodes.Add(orExprNode.CreateNode(new Token { Type = TokenType.OR, Text = "OR" }, "OR"));
                    orExprNode.Nodes.Add(andExprNode2);

                    // The CompareExpr now holds BROPEN, OrExpr and BRCLOSE, which is exactly the
                    // shape GetParenthesesExprNodes looks for. RemoveParentheses can therefore
                    // distribute the surrounding AND terms over it.
                    compareExprNode.Nodes.Add(orExprNode);
                    compareExprNode.Nodes.Add(compareExprNode.CreateNode(new Token { Type = TokenType.BRCLOSE, Text = ")" }, ")"));
                }

                notEqualsNodes = GetNotEqualsNodes(tree.Nodes[0]);
            }

            // Only the text is returned, and callers parse it again rather than reuse the edited
            // tree.
            string newQueryString = tree.Nodes[0].ToString();
            return newQueryString;
        }

        /// <summary>
        /// Получим выражения с неравенствами
        /// </summary>
        /// <param name="root">Стартовый узел дерева</param>
        /// <returns></returns>
        private List<ParseNode> GetNotEqualsNodes(ParseNode root)
        {
            List<ParseNode> notEqualsNodes = new List<ParseNode>();
            // Searches depth-first from the children of root; root itself is not tested. A null
            // root gives an empty list.
            if (root == null) return notEqualsNodes;

            foreach (ParseNode node in root.Nodes)
            {
                if (node.Token.Type == TokenType.CompareExpr)
                {
                    if (node.Nodes.Count == 3 && node.Nodes[0].Token.Type == TokenType.FIELDNAME && 
                        node.Nodes[1].Token.Type == TokenType.NOTEQUALS && node.Nodes[2].Token.Type == TokenType.VALUE)
                    {
                        notEqualsNodes.Add(node);
                    }
                }
                // The search also descends into matched nodes, so nested matches are returned too,
                // each parent before its children.
                notEqualsNodes.AddRange(GetNotEqualsNodes(node));
            }

            return notEqualsNodes;
        }

        /// <summary>
        /// Уберем скобки
        /// </summary>
        /// <param name="queryString">строка запроса</param>
        /// <returns></returns>
        private string RemoveParentheses(string queryString)
        {
            // Distributes an AND over a bracketed OR group, one group per pass, until no such
            // group remains, which leaves a plain OR of AND terms. Example: A = 1 AND (B = 2 OR C
            // = 3) becomes A = 1 AND B = 2 OR A = 1 AND C = 3.
            if (!IsValidQueryTree(queryString))
                return queryString;

            ParseTree tree = SqlParser.Parse(queryString);

            // Only the first match is handled in each pass, because the tree is rebuilt from text
            // afterwards and the other node references would belong to the old tree.
            List<ParseNode> parenthesesExprNodes = GetParenthesesExprNodes(tree.Nodes[0]);
            while (parenthesesExprNodes.Count > 0)
            {
                ParseNode parenthesesExprNode = parenthesesExprNodes[0];
                ParseNode exprNode = parenthesesExprNode.Nodes[1];
                // The direct AndExpr children of the inner OrExpr are the alternatives; in the
                // example they are B = 2 and C = 3. If there are none, the loop stops and the
                // remaining brackets stay.
                List<ParseNode> compareExprNodes = GetNodes(exprNode, TokenType.AndExpr);

                if (compareExprNodes.Count != 0)
                {
                    // This is the AndExpr that holds the bracketed term, in the example A = 1 AND
                    // ( ... ). After the term is removed and Trim is called with AND, it keeps
                    // only A = 1 as the common prefix.
                    ParseNode currentAndExprNode = parenthesesExprNode.Parent;
                    //удалим хвостовой AND
                    currentAndExprNode.Nodes.Remove(parenthesesExprNode);
                    currentAndExprNode.Trim(TokenType.AND);

                    // The enclosing OrExpr gives up this AndExpr, and Trim is called with OR so
                    // that the removal does not leave a stray OR at its end.
                    ParseNode preOrExprNode = currentAndExprNode.Parent; //вершина OrExpr, выше текущего узла andExprNode
                                                                         //удалим лишний хвостовой OR
                    preOrExprNode.Nodes.Remove(currentAndExprNode);
                    preOrExprNode.Trim(TokenType.OR);

                    //формируем новые выражения
                    List<ParseNode> newAndExpressions = new List<ParseNode>();
                    foreach (ParseNode compareNode in compareExprNodes)
                    {
                        // Each alternative gets its own clone of the common prefix. When the
                        // brackets were the only term, the clone is empty and no AND separator is
                        // added.
                        ParseNode andExprClone = currentAndExprNode.Clone();
                        if (andExprClone.Nodes.Count > 0) //разделим условия AND пробелами, если умные классы их не расставил
                        {
                            ParseNode spaceNodeAnd = andExprClone.CreateNode(new Token { Type = TokenType.AND, Text = "AND" },
                                                                                  "AND");
                            andExprClone.Nodes.Add(spaceNodeAnd);
                        }
                        // The alternative's AndExpr is nested inside the clone. The nesting
                        // disappears when the printed text is parsed again.
                        andExprClone.Nodes.Add(compareNode);
                        newAndExpressions.Add(andExprClone);
                    }

                    //добавляем новые выражения в цикле
                    foreach (ParseNode newAndExpression in newAndExpressions)
                    {
                        // An OR separator goes before each new term whenever the OrExpr already
                        // has children, and that includes new terms added earlier in this loop.
                        if (preOrExprNode.Nodes.Count > 0)
                        {
                            ParseNode spaceNodeOr = preOrExprNode.CreateNode(new Token { Type = TokenType.OR, Text = "OR" },
                                                                                  "OR");
                            preOrExprNode.Nodes.Add(spaceNodeOr); //разделим условия OR пробелами, если умные классы их не расставил

                        }

                        preOrExprNode.Nodes.Add(newAndExpression);
                    }

                    // Printing and re-parsing normalises the edited tree and gives fresh nodes for
                    // the next search.
                    string newQueryString = tree.Nodes[0].ToString();
                    tree = SqlParser.Parse(newQueryString);

                    parenthesesExprNodes = GetParenthesesExprNodes(tree.Nodes[0]);
                }
                else break;
            }

            string replacedQuery = tree.Nodes[0].ToString();
            return replacedQuery;
        }

        /// <summary>
        /// Подготовим дерево для бекэнда
        /// единственные допустимые вершины: AndExpr, CompareExpr, OrExpr, FIELDNAME, COMPAREOPERATOR, VALUE
        /// </summary>
        public ParseTree CreateTreeForBackEnd(string queryString)
        {
            // An empty query gives an empty ParseTree with no nodes, which
            // CreateSqlSearchCriterionsList turns into an empty list.
            if (String.IsNullOrEmpty(queryString))
                return new ParseTree();

            // The query is simplified first, so the tree that reaches the backend holds only ORs
            // of AND groups, with no inequalities and no distributable brackets.
            string simplifiedQueryString = SimplifyQuery(queryString);
            ParseTree tree = SqlParser.Parse(simplifiedQueryString);

            ParseNode root = tree.Nodes[0];
            // Removing the AND, OR and EOF tokens leaves the root, then an OrExpr, then AndExpr
            // groups of CompareExpr nodes, each with field, operator and value.
            // CreateSqlSearchCriterionsList indexes into exactly this layout.
            RemoveNodes(root, new List<TokenType>() { TokenType.AND, TokenType.OR, TokenType.EOF });

            return tree;
        }

        /// <summary>
        /// Удаление определенных узлов дерева
        /// </summary>
        /// <param name="root">Головной узел</param>
        /// <param name="tokens">Типы узлов, которые необходимо удалить</param>
        private void RemoveNodes(ParseNode root, List<TokenType> tokens)
        {
            // Nodes to remove are collected and only removed after the loop, so root.Nodes is not
            // changed while it is being enumerated. The recursion also visits nodes that are about
            // to be removed.
            if (root == null || root.Nodes.Count == 0) return;

            List<ParseNode> removeNodes = new List<ParseNode>();
            foreach (ParseNode node in root.Nodes)
            {
                if (tokens.Contains(node.Token.Type))
                {
                    removeNodes.Add(node);
                }

                RemoveNodes(node, tokens);
            }

            foreach (ParseNode removeNode in removeNodes)
            {
                root.Nodes.Remove(removeNode);
            }
        }

        /// <summary>
        /// Выводим дерево в лог
        /// </summary>
        private string DumpTree(ParseNode root, int indent)
        {
            // Produces one line per node, indented with one dash per depth level and showing the
            // token type and quoted text. For a node at depth 2, the line starts with "--".
            string result = "";
            string indentText = "";
            for (int i = 0; i < indent; i++)
                indentText += "-";
            result += String.Format("{2}{0} '{1}'\n", root.Token.Type, root.Token.Text, indentText);
            indent++;
            foreach (ParseNode node in root.Nodes)
                result += DumpTree(node, indent);
            return result;
        }

        /// <summary>
        /// Получим выражения ( (OrExpr) ), где в скобках только одно OrExpr
        /// </summary>
        /// <param name="root">Стартовый узел дерева</param>
        /// <returns></returns>
        private List<ParseNode> GetParenthesesExprNodes(ParseNode root)
        {
            // Matches a CompareExpr made of BROPEN, OrExpr and BRCLOSE whose OrExpr holds no
            // further OrExpr. CountTokens counts the OrExpr itself, hence the test for exactly
            // one. A group that contains another bracketed OR group is therefore skipped until the
            // inner group has been flattened.
            List<ParseNode> parenthesesExprNodes = new List<ParseNode>();
            if (root == null) return parenthesesExprNodes;

            foreach (ParseNode node in root.Nodes)
            {
                if (node.Token.Type == TokenType.CompareExpr)
                {
                    if (node.Nodes.Count == 3 && node.Nodes[0].Token.Type == TokenType.BROPEN && 
                        node.Nodes[1].Token.Type == TokenType.OrExpr && CountTokens(node.Nodes[1], TokenType.OrExpr) == 1 &&
                        node.Nodes[2].Token.Type == TokenType.BRCLOSE)
                    {
                        parenthesesExprNodes.Add(node);
                    }
                }
                parenthesesExprNodes.AddRange(GetParenthesesExprNodes(node));
            }

            return parenthesesExprNodes;
        }

        /// <summary>
        /// Есть ли в вершине определенный токен?
        /// </summary>
        /// <param name="node">вершина</param>
        /// <param name="tokenType">тип токена, который ищем</param>
        /// <returns></returns>
        private bool HasToken(ParseNode node, TokenType tokenType)
        {
            // True when the node itself or any of its descendants has the given type.
            return CountTokens(node, tokenType) > 0;
        }

        /// <summary>
        /// Количество вершин определенного типа в определенном узле
        /// </summary>
        /// <param name="node">узел для проверки</param>
        /// <param name="tokenType">тип токена, который ищем</param>
        /// <returns></returns>
        private int CountTokens(ParseNode node, TokenType tokenType)
        {
            // Counts the node itself and all its descendants of the given type. A null node counts
            // as zero.
            int count = 0;
            if (node == null) return count;

            if (node.Token.Type == tokenType)
                count++;

            foreach (ParseNode childNode in node.Nodes)
            {
                count += CountTokens(childNode, tokenType);
            }
            return count;
        }

        /// <summary>
        /// Получим узлы, которые являются дочерними для родительского определенного узла
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="tokenType"></param>
        /// <returns></returns>
        private List<ParseNode> GetNodes(ParseNode parentNode, TokenType tokenType)
        {
            // Looks at direct children only, not deeper descendants. A null parent gives null
            // rather than an empty list.
            if (parentNode == null) return null;

            List<ParseNode> childNodes = new List<ParseNode>();
            foreach (ParseNode node in parentNode.Nodes)
            {
                if (node.Token.Type == tokenType)
                {
                    childNodes.Add(node);
                }
            }

            return childNodes;
        }

        /// <summary>
        /// Сигнализируем подписчикам о том, что список полей изменился
        /// </summary>
        public void OnFieldsChanged()
        {
            // Subscribers are notified only when this method is called. Assigning new metadata
            // through LoadKeysXml or ParseKeysXml does not raise the event by itself.
            if (FieldsChanged != null)
                FieldsChanged(this, new EventArgs());
        }

        /// <summary>
        /// Заполним поля класса данными
        /// </summary>
        /// <param name="keysXml"></param>
        public void LoadKeysXml(KeysXml keysXml)
        {
            // Takes the lists from keysXml by reference, so later changes to that object's lists
            // show up here too. Nothing is validated and no event is raised.
            _fields = keysXml.Fields;
            _keys = keysXml.Keys;
            _fKeys = keysXml.FKeys;
        }

        /// <summary>
        /// Получим из XML файла информацию об предопределенных полях, ключах и внешних ключах
        /// </summary>
        /// <param name="xml"></param>
        public KeysXml ParseKeysXml(string xml)
        {
            // Expected layout: a Search root with Fields/Field (ID, Name, Type, Validation,
            // IsCalculated, IsNull), optional Keys/Key (ID, Name, Fields/ID), and optional
            // FKeys/FKey (Name, TableId, Fields/Field with SrcID, RefName, RefID).
            KeysXml keysXml = new KeysXml();
            try
            {
                XmlDocument document = new XmlDocument();
                // With XmlResolver set to null, loading does not fetch external DTDs or entities.
                document.XmlResolver = null;
                document.LoadXml(xml);

                XmlNode searchNode = document.SelectSingleNode("Search");
                // Any exception, including an XML syntax error, is caught below and logged. The
                // returned KeysXml then holds whatever was filled before the failure, which may be
                // only empty lists.
                if (searchNode == null)
                    throw new Exception("Missing 'Search' node");

                XmlNode fieldsNode = searchNode.SelectSingleNode("Fields");
                if (fieldsNode == null || !fieldsNode.HasChildNodes)
                    throw new Exception("Missing 'Fields' node");

                List<KeyField> fields = ParseFields(fieldsNode);
                // _fields is set before keys and foreign keys are parsed, because GetFieldById,
                // which both use, looks fields up in _fields and not in the local list.
                _fields = keysXml.Fields = fields;

                XmlNode keysNode = searchNode.SelectSingleNode("Keys");
                // Missing keys only log a warning and leave _keys unchanged, so keys from an
                // earlier load stay in use.
                if (keysNode != null && keysNode.HasChildNodes)
                {
                    List<Key> keys = ParseKeys(keysNode);
                    _keys = keysXml.Keys = keys;
                }
                else
                    Log(LogType.LT_WARNING, "Missing 'Keys' node");

                List<ForeignKey> fKeys = new List<ForeignKey>();
                XmlNode fKeysNode = searchNode.SelectSingleNode("FKeys");
                if (fKeysNode != null && fKeysNode.HasChildNodes)
                    fKeys = ParseFKeys(fKeysNode);
                // Once this point is reached, the foreign keys are replaced, by an empty list when
                // the FKeys node is absent.
                _fKeys = keysXml.FKeys = fKeys;
            }
            catch (Exception ex)
            {
                // An exception thrown after the fields were read leaves _fields updated, while
                // _keys or _fKeys may still hold the earlier data.
                Log(LogType.LT_ERROR, String.Format("ParseKeysXml error: {0}", ex.Message + "  " + ex.StackTrace));
            }

            return keysXml;
        }

        /// <summary>
        /// Обновляем правила парсера в соответствии c ключевыми(предопределенными) полями
        /// </summary>
        public void UpdateParserRules()
        {
            // Fields is never null and skips calculated fields, so only non-calculated names
            // become scanner rules. When there are no such fields, the scanner is left as it is.
            if (Fields == null || Fields.Count == 0) return;

            List<string> fieldNames = new List<string>();
            foreach (KeyField field in Fields)
            {
                fieldNames.Add(field.Name);
            }
            SqlParser.UpdateScannerRules(fieldNames);
        }

        /// <summary>
        /// Unknown child elements are ignored, and missing ones leave the KeyField defaults;
        /// IsCalculated and IsNull are set only for the exact text "1". The NULL prefix is applied
        /// to RegExp as it stands when IsNull is read: with a Validation of \d+ read first, the
        /// pattern becomes (NULL)|\d+, while a Validation element that comes after IsNull replaces
        /// the prefixed pattern.
        /// </summary>
        private List<KeyField> ParseFields(XmlNode fieldsNode)
        {
            List<KeyField> fields = new List<KeyField>();
            foreach (XmlNode fieldNode in fieldsNode.ChildNodes)
            {
                if (fieldNode.Name == "Field")
                {
                    KeyField field = new KeyField();
                    foreach (XmlNode elementNode in fieldNode.ChildNodes)
                    {
                        if (elementNode.Name == "ID")
                            field.Id = elementNode.InnerText;
                        if (elementNode.Name == "Name")
                            field.Name = elementNode.InnerText;
                        if (elementNode.Name == "Type")
                            field.Type = elementNode.InnerText;
                        if (elementNode.Name == "Validation")
                            field.RegExp = elementNode.InnerText;
                        if (elementNode.Name == "IsCalculated")
                        {
                            if (elementNode.InnerText == "1")
                                field.IsCalculated = true;
                        }
                        if (elementNode.Name == "IsNull")
                        {
                            if (elementNode.InnerText == "1")
                            {
                                field.IsNull = true;
                                field.RegExp = String.Concat("(NULL)|", field.RegExp);
                            }
                        }
                    }
                    fields.Add(field);
                }
            }
            return fields;
        }

        /// <summary>
        /// A key whose Fields element is missing or lists no IDs is skipped with a warning. An
        /// unknown field ID throws from ParseKeyFields and stops the whole ParseKeysXml run.
        /// </summary>
        private List<Key> ParseKeys(XmlNode keysNode)
        {
            List<Key> keys = new List<Key>();
            foreach (XmlNode keyNode in keysNode.ChildNodes)
            {
                if (keyNode.Name == "Key")
                {
                    Key key = new Key();
                    key.Fields = new List<KeyField>();
                    foreach (XmlNode elementNode in keyNode.ChildNodes)
                    {
                        if (elementNode.Name == "ID")
                            key.Id = elementNode.InnerText;
                        if (elementNode.Name == "Name")
                            key.Name = elementNode.InnerText;
                        if (elementNode.Name == "Fields" && elementNode.HasChildNodes)
                            key.Fields.AddRange(ParseKeyFields(elementNode));
                    }
                    if (key.Fields.Count > 0)
                        keys.Add(key);
                    else
                        Log(LogType.LT_WARNING, String.Format("Key {0} does not contain fields.", key.Name));
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns the shared KeyField objects from _fields, not copies, and marks each one as
        /// Indexed, so the flag is also visible through Fields.
        /// </summary>
        private List<KeyField> ParseKeyFields(XmlNode fieldNode)
        {
            List<KeyField> fields = new List<KeyField>();
            foreach (XmlNode node in fieldNode.ChildNodes)
            {
                if (node.Name == "ID")
                {
                    string fieldId = node.InnerText;
                    KeyField field = GetFieldById(fieldId);
                    if (field == null)
                        throw new Exception("Can't find field by id: " + fieldId);
                    field.Indexed = true;
                    fields.Add(field);
                }
            }
            return fields;
        }

        /// <summary>
        /// Each FKey is parsed in its own try block, so a non-numeric TableId or RefID, or an
        /// unknown SrcID, drops only that key with an error logged, and the rest are still read.
        /// The method is public and can be called on its own, but it still resolves SrcID against
        /// _fields.
        /// </summary>
        public List<ForeignKey> ParseFKeys(XmlNode fKeysNode)
        {
            List<ForeignKey> fKeys = new List<ForeignKey>();
            foreach (XmlNode fKeyNode in fKeysNode.ChildNodes)
            {
                if (fKeyNode.Name == "FKey")
                {
                    try
                    {
                        ForeignKey fKey = new ForeignKey();
                        foreach (XmlNode node in fKeyNode.ChildNodes)
                        {
                            if (node.Name == "Name")
                                fKey.Name = node.InnerText;
                            else if (node.Name == "TableId")
                                fKey.TableId = Convert.ToUInt64(node.InnerText);
                            else if (node.Name == "Fields")
                            {
                                foreach (XmlNode fieldNode in node.ChildNodes)
                                {
                                    if (fieldNode.Name == "Field")
                                    {
                                        RefKeyField field = new RefKeyField();
                                        foreach (XmlNode fieldParamNode in fieldNode.ChildNodes)
                                        {
                                            if (fieldParamNode.Name == "SrcID")
                                            {
                                                string fieldId = fieldParamNode.InnerText;
                                                field.SourceField = GetFieldById(fieldId);
                                                if (field.SourceField == null)
                                                    throw new Exception("Can't find field by id: " + fieldId);
                                            }
                                            else if (fieldParamNode.Name == "RefName")
                                                field.RefName = fieldParamNode.InnerText;
                                            else if (fieldParamNode.Name == "RefID")
                                                field.RefId = Convert.ToInt32(fieldParamNode.InnerText);
                                        }
                                        fKey.Fields.Add(field);
                                    }
                                }
                            }
                        }
                        // A key that ends up with no fields is left out and only logged.
                        if (fKey.Fields.Count > 0)
                            fKeys.Add(fKey);
                        else
                            Log(LogType.LT_WARNING, String.Format("FKey {0} does not contain fields.", fKey.Name));
                    }
                    catch (Exception ex)
                    {
                        Log(LogType.LT_ERROR, String.Format("ParseFKey error: {0}", ex.Message + "  " + ex.StackTrace));
                    }
                }
            }
            return fKeys;
        }

        /// <summary>
        /// Получим поле(объект класса KeyField) по идентификатору
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private KeyField GetFieldById(string id)
        {
            // Compares Id exactly and case-sensitively. The first match wins, and null means there
            // is no such field.
            foreach (KeyField field in _fields)
                if (field.Id == id)
                    return field;
            return null;
        }

        /// <summary>
        /// Получим поле(объект класса KeyField) по имени
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private KeyField GetFieldByName(string name)
        {
            // Accepts names with or without surrounding square brackets through
            // CompareFieldsNames. The first match wins.
            foreach (KeyField field in _fields)
                if (CompareFieldsNames(name, field.Name))
                    return field;
            return null;
        }

        /// <summary>
        /// Инициализируем форму отладки
        /// </summary>
        private void InitializeDebugForm()
        {
            // Creates the form once per controller, and later calls reuse it.
            if (_debugForm != null) return;

            _debugForm = new SqlDebugForm(this);
        }

        /// <summary>
        /// The form is shown owned by the first open application form, so at least one form must be
        /// open.
        /// </summary>
        public void ShowDebugForm()
        {
            if (_debugForm == null)
                InitializeDebugForm();

            _debugForm.Show(Application.OpenForms[0]);
        }

        /// <summary>
        /// Creates the form if needed and refreshes its tree for the given query; this method
        /// itself does not call Show.
        /// </summary>
        public void UpdateDebugForm(string queryString)
        {
            if (_debugForm == null)
                InitializeDebugForm();

            _debugForm.UpdateTree(queryString);
        }

        /// <summary>
        /// Создадим общий список всех групп критериев
        /// Группы состоят из AND-выражений (пересечение (&) групп критериев(AND-выражений))
        /// </summary>
        /// <param name="parseTree">Дерево разбора</param>
        /// <returns></returns>
        public List<SqlSearchCriterion> CreateSqlSearchCriterionsList(ParseTree parseTree)
        {
            // Overload for callers that do not need the error flag.
            bool hasErrors = false;
            return CreateSqlSearchCriterionsList(parseTree, ref hasErrors);
        }

        /// <summary>
        /// Each AndExpr becomes one SqlSearchCriterion holding its comparisons, and the list as a
        /// whole is the OR of these groups. Example: A = 1 AND B = 2 OR C = 3 gives two criteria,
        /// the first with two comparisons. hasErrors is only ever set to true here and never reset,
        /// so a flag passed in as true stays true.
        /// </summary>
        public List<SqlSearchCriterion> CreateSqlSearchCriterionsList(ParseTree parseTree, ref bool hasErrors)
        {
            List<SqlSearchCriterion> resultList = new List<SqlSearchCriterion>();

            // An empty tree, such as the one CreateTreeForBackEnd returns for an empty string,
            // gives an empty list.
            if (parseTree == null || parseTree.Nodes.Count == 0 || parseTree.Nodes[0].Nodes.Count == 0)
                return resultList;

            // Each child of the first OrExpr is treated as an AND group without its token type
            // being checked.
            foreach (ParseNode andExpressionNode in parseTree.Nodes[0].Nodes[0].Nodes)
            {
                List<mSqlSearchCriterion> criterions = new List<mSqlSearchCriterion>();
                foreach (ParseNode compareExprNode in andExpressionNode.Nodes)
                {
                    // Anything other than a CompareExpr with three children, for example a bracket
                    // group left after simplification, marks an error and is skipped.
                    if (compareExprNode.Nodes.Count == 3 && compareExprNode.Token.Type == TokenType.CompareExpr)
                    {
                        mSqlSearchCriterion cr = new mSqlSearchCriterion();
                        KeyField field = null;
                        foreach (ParseNode node in compareExprNode.Nodes)
                        {
                            if (node.Token.Type == TokenType.FIELDNAME)
                            {
                                // An unknown field name breaks out of this loop and leaves fieldId
                                // empty. The comparison is then flagged and dropped by the check
                                // below.
                                field = GetFieldByName(node.Token.Text);
                                if (field == null)
                                {
                                    hasErrors = true;
                                    Log(LogType.LT_ERROR, 
                                        String.Format("Can't find field. Field name: {0}", node.Token.Text));
                                    break;
                                }
                                cr.fieldId = field.Id;
                                
                            }
                            else if (TokenIsContiotion(node.Token.Type))
                            {
                                // Only the six operators that TokenIsContiotion accepts are
                                // stored. NOTEQUALS is not among them, so a <> that survived
                                // simplification leaves condition empty and is reported as an
                                // error.
                                cr.condition = node.Token.Text;
                            }
                            else if (node.Token.Type == TokenType.VALUE)
                            {
                                string criterionValue = node.Token.Text;
                                // For a nullable field, the bare text NULL becomes a null value.
                                // This relies on the field node being read before the value, which
                                // the field, operator, value order guarantees.
                                if (field != null && field.IsNull && criterionValue == NullValue)
                                    cr.value = null;
                                else
                                {
                                    // Surrounding single quotes are stripped before unescaping;
                                    // for the text 'abc' the value becomes abc.
                                    if (criterionValue.StartsWith("\'") && criterionValue.EndsWith("\'"))
                                        criterionValue = criterionValue.Substring(1, criterionValue.Length - 2);
                                    criterionValue = StringEscaper.UnescapeString(criterionValue);
                                    cr.value = criterionValue;
                                }
                            }
                        }
                        // A comparison needs a field and an operator to be kept. A missing value
                        // is allowed here and is checked later through QueryValuesIsValid.
                        if (!string.IsNullOrEmpty(cr.fieldId) && !string.IsNullOrEmpty(cr.condition))
                            criterions.Add(cr);
                        else
                        {
                            hasErrors = true;
                        }
                    }
                    else
                    {
                        hasErrors = true;
                    }
                }
                // The group is added even when all its comparisons were rejected, so each AndExpr
                // gives exactly one criterion.
                resultList.Add(new SqlSearchCriterion(criterions));
            }
            return resultList;
        }

        /// <summary>
        /// тип данного токена - условие ?
        /// </summary>
        /// <param name="tokenType"></param>
        /// <returns></returns>
        private static bool TokenIsContiotion(TokenType tokenType)
        {
            // Going by the Conditions mapping in CreateSearchQueryList, LARGERTHAN and SMALLERTHAN
            // are the >= and <= operators.
            if (tokenType == TokenType.LARGER || tokenType == TokenType.SMALLER || tokenType == TokenType.EQUALS
                || tokenType == TokenType.LARGERTHAN || tokenType == TokenType.SMALLERTHAN || tokenType == TokenType.LIKE)
                return true;

            return false;
        }

        /// <summary>
        /// Проверка, является ли запрос простым
        /// </summary>
        /// <param name="parseTree"></param>
        /// <returns></returns>
        public bool QueryIsSimple(ParseTree parseTree)
        {
            // A query is simple when every AND group fully covers some key with equality tests.
            // The tree needs a root with at least one child, because CreateSearchQueryList indexes
            // Nodes[0].Nodes[0] without checking.
            IEnumerable<List<SingleQuery>> searchQueryList = CreateSearchQueryList(parseTree);
            return QueryIsSimple(searchQueryList);
        }

        /// <summary>
        /// Проверка, является ли запрос простым
        /// </summary>
        /// <param name="searchQueryList"></param>
        /// <returns></returns>
        private bool QueryIsSimple(IEnumerable<List<SingleQuery>> searchQueryList)
        {
            // An empty group list counts as simple.
            foreach (List<SingleQuery> queryList in searchQueryList)
            {
                if (!QueryIsSimple(queryList))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка, является ли запрос простым
        /// </summary>
        /// <param name="queryList"></param>
        /// <returns></returns>
        private bool QueryIsSimple(List<SingleQuery> queryList)
        {
            // A group is simple when, for some key, the score over the key's fields equals the
            // number of comparisons in the group. A key field compared with = adds 1; the first
            // key field compared with another operator adds 0.5 and stops the scan of that key;
            // key fields that are not compared add nothing.
            double queryCounter = queryList.Count;
            foreach (Key key in Keys)
            {
                double keyCounter = 0;
                foreach (KeyField keyField in key.Fields)
                {
                    bool isFind = false;
                    foreach (SingleQuery singleQuery in queryList)
                    {
                        // Only the first comparison naming a key field counts for it. A second
                        // comparison on the same field still counts in queryCounter, so it
                        // prevents that key from matching.
                        if (CompareFieldsNames(singleQuery.FieldName, keyField.Name))
                        {
                            if (singleQuery.Condition == Conditions.Equals)
                            {
                                keyCounter++;
                                break;
                            }
                            else
                            {
                                keyCounter += 0.5;
                                isFind = true;
                                break;
                            }
                        }
                    }

                    //если поле найдено с условием, отличным от равенства, то остальные поля ключа не проверяем
                    if (isFind) break;
                }

                // Example with key (A, B): A = 1 AND B = 2 scores 2 against 2 comparisons and is
                // simple; A = 1 AND B > 2 scores 1.5 against 2 and is not; A = 1 AND C = 5 scores
                // 1 against 2 and is not. Halves and whole numbers are exact in double, so Equals
                // compares them without rounding trouble.
                if (keyCounter.Equals(queryCounter))//если счетчик ключа равен счетчику запроса, то этот ключ считаем основным
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Сравним наименование поля, введенное или обработанное парсером с полем ключа
        /// </summary>
        /// <param name="parseName"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        private bool CompareFieldsNames(string parseName, string keyName)
        {
            // Example: the parsed name [Price] matches the field name Price, and Price matches
            // itself. The match is case-sensitive.
            return parseName == keyName || RemoveBrackets(parseName) == keyName;
        }

        private static string RemoveBrackets(string field)
        {
            // The name must be longer than two characters, so [] is kept as it is, and the field
            // must not be null.
            if (field.StartsWith("[") && field.EndsWith("]") && field.Length > 2)
                return field.Substring(1, field.Length - 2);
            return field;
        }

        /// <summary>
        /// Построим список запросов, обработанных парсером
        /// </summary>
        /// <param name="parseTree"></param>
        /// <returns></returns>
        private IEnumerable<List<SingleQuery>> CreateSearchQueryList(ParseTree parseTree)
        {
            // Builds one list per AndExpr child of the first OrExpr, mapping each operator token
            // to a Conditions entry. Token types are checked, so separator tokens are skipped, and
            // groups left empty are dropped.
            List<List<SingleQuery>> resultList = new List<List<SingleQuery>>();
            foreach (ParseNode andExpressionNode in parseTree.Nodes[0].Nodes[0].Nodes)
            {
                if (andExpressionNode.Token.Type == TokenType.AndExpr)
                {
                    List<SingleQuery> queryList = new List<SingleQuery>();
                    foreach (ParseNode compareExprNode in andExpressionNode.Nodes)
                    {
                        if (compareExprNode.Token.Type == TokenType.CompareExpr && compareExprNode.Nodes.Count == 3)
                        {
                            SingleQuery singleQuery = new SingleQuery();
                            foreach (ParseNode node in compareExprNode.Nodes)
                            {
                                if (node.Token.Type == TokenType.FIELDNAME)
                                    singleQuery.FieldName = node.Token.Text;
                                else if (node.Token.Type == TokenType.VALUE)
                                    singleQuery.Value = node.Token.Text;
                                else if (node.Token.Type == TokenType.LARGER)
                                    singleQuery.Condition = Conditions.Larger;
                                else if (node.Token.Type == TokenType.SMALLER)
                                    singleQuery.Condition = Conditions.Smaller;
                                else if (node.Token.Type == TokenType.LARGERTHAN)
                                    singleQuery.Condition = Conditions.LargerEquals;
                                else if (node.Token.Type == TokenType.SMALLERTHAN)
                                    singleQuery.Condition = Conditions.SmallerEquals;
                                else if (node.Token.Type == TokenType.EQUALS)
                                    singleQuery.Condition = Conditions.Equals;
                                else if (node.Token.Type == TokenType.NOTEQUALS)
                                    singleQuery.Condition = Conditions.NotEquals;
                                else if (node.Token.Type == TokenType.LIKE)
                                    singleQuery.Condition = Conditions.Like;
                            }
                            // IsNotFull returns true for complete comparisons, so only those with
                            // a field, an operator and a value are kept.
                            if (singleQuery.IsNotFull())
                                queryList.Add(singleQuery);
                        }
                    }
                    if (queryList.Count > 0)
                        resultList.Add(queryList);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Проверяем валидность поля запроса с помощью регулярного выражения
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool FieldIsValid(KeyField field, string value)
        {
            // The cache key combines the field's id, type and pattern with the raw value, so a
            // changed pattern or type for the same id misses the cache.
            var key1 = new KeyValuePair<string, string>(field.Id + "|" + field.Type + "|" + field.RegExp, value);
            // The cache is checked before the rules below, so a stored result is returned as it
            // is.
            if (FieldsValidStates.ContainsKey(key1))
                return FieldsValidStates[key1];

            // A field with no pattern is invalid. The pattern "No", with or without the NULL
            // prefix added in ParseFields, accepts any value. None of these early results are
            // cached.
            if (String.IsNullOrEmpty(field.RegExp)) return false;
            if (field.RegExp == "No" || field.RegExp == "(NULL)|No")
                return true;

            // IsNullOrEmpty is also true for null, so this accepts a null or empty value for every
            // field, whether or not IsNull is set.
            if (field.IsNull && value == null || String.IsNullOrEmpty(value))
                return true;

            try
            {
                // The match is case-insensitive and runs on a cleaned value: quotes and spaces are
                // trimmed for quoted types, then the value is unescaped and special characters are
                // stripped. The value is valid only when the pattern finds exactly one match that
                // covers the whole cleaned value. Example: with the pattern \d+, the value 123
                // gives the single match 123 and passes, while 12a3 gives two matches and fails.
                Regex regex = new Regex(field.RegExp, RegexOptions.IgnoreCase);
                if (field.NeedsQuotes)
                    value = value.Trim('\"', '\'', ' ');
                value = StringEscaper.UnescapeString(value);
                value = StringEscaper.StripSpecialChars(value);
                MatchCollection matches = regex.Matches(value);

                bool result = (matches.Count == 1 && matches[0].Value == value);

                // Entries for the same field descriptor but a different value are removed before
                // the new one is added, so the cache holds one value per descriptor and does not
                // grow with each new value tested. The keys are copied out first so the dictionary
                // is not modified while it is enumerated.
                var enumerator = FieldsValidStates.Keys.GetEnumerator();
                var keys = new List<KeyValuePair<string, string>>();

                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Key.Equals(key1.Key))
                        keys.Add(new KeyValuePair<string, string>(enumerator.Current.Key, enumerator.Current.Value));
                }

                foreach (var key in keys)
                {
                    FieldsValidStates.Remove(key);
                }

                FieldsValidStates.Add(key1, result);

                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Обновим список авто-завершений
        /// </summary>
        /// <param name="keywordComplete"></param>
        /// <param name="queryString"></param>
        public void UpdateSqlAutoComplete(SqlAutoComplete keywordComplete, string queryString)
        {
            // The parser works out the tokens that may come next in the text, and its
            // NextTokenType is copied to the control before the list is filled.
            List<string> nextTerms = SqlParser.GetNextTokens(queryString);
            keywordComplete.NextTokenType = SqlParser.NextTokenType;
            // When there are no candidates, the popup is hidden and emptied.
            if (nextTerms == null || nextTerms.Count == 0)
            {
                MethodInvoker hide = () =>
                {
                    keywordComplete.Visible = false;
                    keywordComplete.WordList.Items.Clear();
                };

                // When called from another thread, the control changes are marshalled onto the
                // control's UI thread with Invoke, which blocks until the action has run there.
                if (keywordComplete.InvokeRequired)
                    keywordComplete.Invoke(hide);
                else
                    hide();
                return;
            }

            // The word list is rebuilt from scratch and the popup is resized to fit. Visibility is
            // not changed here.
            MethodInvoker action = () =>
            {
                keywordComplete.WordList.Items.Clear();
                foreach (string nextTerm in nextTerms)
                {
                    Logger.WriteDebug("UpdateSqlAutoComplete adding " + nextTerm, false);
                    keywordComplete.WordList.Items.Add(nextTerm);
                }
                keywordComplete.UpdateFormSize();
            };

            if (keywordComplete.InvokeRequired)
                keywordComplete.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Проверка на валидность каждого поля критериев поиска
        /// </summary>
        /// <param name="searchСriterionsList">список критериев поиска</param>
        /// <returns></returns>
        public bool QueryValuesIsValid(List<SqlSearchCriterion> searchCriterionsList)
        {
            // Criteria whose field id is unknown are skipped rather than treated as failures. The
            // first invalid value ends the check with false, and an empty list counts as valid.
            foreach (SqlSearchCriterion searchCriterion in searchCriterionsList)
            {
                foreach (mSqlSearchCriterion criterion in searchCriterion.Criterions)
                {
                    KeyField field = GetFieldById(criterion.fieldId);
                    if (field != null)
                    {
                        bool result = FieldIsValid(field, criterion.value);
                        if (!result) return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// есть ли в списке ключей данный ключ?
        /// </summary>
        /// <param name="fKeysList"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsFKey(List<ForeignKey> fKeysList, ForeignKey key)
        {
            // Linear search with ForeignKey.Equals, so a key counts as contained when a stored key
            // has the same source fields in the same order.
            foreach (ForeignKey currentKey in fKeysList)
            {
                if (currentKey.Equals(key))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// получим ключи с идентичными полями
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<ForeignKey> GetSameKeys(ForeignKey key)
        {
            // Searches all stored foreign keys, including those with calculated fields that FKeys
            // hides. The argument itself is included if it is stored and has fields.
            List<ForeignKey> resultList = new List<ForeignKey>();
            foreach (ForeignKey currentKey in _fKeys)
            {
                if (currentKey.Equals(key))
                    resultList.Add(currentKey);
            }
            return resultList;
        }

        /// <summary>
        /// получим список групп ключей, сгруппированных по ID таблиц
        /// </summary>
        /// <param name="fKeys"></param>
        /// <returns></returns>
        public List<List<ForeignKey>> GetSameTablesKeysList(List<ForeignKey> fKeys)
        {
            // Groups keys by TableId, and each group keeps the input order. Keys on tables 5, 7
            // and 5 give one group of two keys and one group of one.
            List<List<ForeignKey>> resultList = new List<List<ForeignKey>>();

            Dictionary<ulong, List<ForeignKey>> dictionary = new Dictionary<ulong, List<ForeignKey>>();
            foreach (ForeignKey fKey in fKeys)
            {
                if (dictionary.ContainsKey(fKey.TableId))
                    dictionary[fKey.TableId].Add(fKey);
                else
                    dictionary.Add(fKey.TableId, new List<ForeignKey> { fKey });
            }

            resultList.AddRange(dictionary.Values);

            return resultList;
        }

        public bool CheckSearchNode(List<NodeInfo> nodes)
        {
            // Only a single search result node is handled; anything else returns false with no
            // side effects.
            if (nodes.Count != 1 || !UGTree.NodeIsSearch(nodes[0]))
                return false;

            // Looks up the node the search was run on, through the parent of the result's object
            // id in the main tree. If found, its info and name are copied onto the result before
            // the tab is updated.
            UGTreeNode node = (UGTreeNode)_controller.Request(UGCommand.FindNode, ((ObjId)nodes[0].Description).Parent, ControlOwned.Main.ToString());
            if (node != null)
            {
                nodes[0].SqlSearchSourceNode = node.NodeInfo;
                nodes[0].Name = node.NodeInfo.Name;
            }

            EditSearchTab(nodes[0], nodes[0].SearchId);

            // The parent's IntKey is removed from the pending list. Once no related searches
            // remain, a search status carrying the result's SearchId is posted.
            if (RelatedSearchQueryIntKeys.Contains(((ObjId)nodes[0].Description).Parent.IntKey))
                RelatedSearchQueryIntKeys.Remove(((ObjId)nodes[0].Description).Parent.IntKey);

            if (RelatedSearchQueryIntKeys.Count == 0)
            {
                UGStatusInfo status = new UGStatusInfo(StatusMessagePriority.MP_SEARCH, -1, -1, string.Empty, false, nodes[0].SearchId);
                _controller.SetStatus(status);
            }

            // The message id is 10000 plus SearchId, so search 3 posts message 10003 and the ids
            // of different searches stay apart. The text names the source node when that node is
            // found.
            UGTreeNode sourceNode = (UGTreeNode)_controller.Request(UGCommand.GetNodeById, ((ObjId)nodes[0].Description).FullKey.ParentId, ControlOwned.Main.ToString());
            string messageText = string.Format(ProductManager.ReadResource("App/Strings/SearchStrings/drsql/SqlSearch/SearchComplete"),
                                                   nodes[0].SearchId + (sourceNode == null ? string.Empty : " (" + sourceNode.Name + ")"));
            _controller.Notify(UGCommand.AddMessage,
                               new NotificationMessage((NotificationMessage.MessageId)(10000 + nodes[0].SearchId),
                                   NotificationMessage.MessageTypes.MT_INFORMATION,
                                   messageText,
                                   string.Empty, true, true), "");

            return true;
        }

        /// <summary>
        /// Проверим, нужно ли обновить вкладку группового поиска
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private bool CheckRelatedSearch(NodeInfo node)
        {
            // Returns true when the node answers one of the pending requests, matched by the
            // request's Id against the node's parent Id. Returns false when no group search is
            // pending, nothing matches, or an exception is logged.
            try
            {
                if (RelatedWaitSearch == null) return false;

                foreach (SqlSearchRequest searchRequest in RelatedWaitSearch.RequestsList)
                {
                    if (((BaseId)searchRequest.Id).Id == node.Description.obj_id.Parent.Id)
                    {
                        RelatedWaitSearch.ReceivedNodes.Add(node);
                        // When every request has an answer, one tab is opened for the whole group.
                        // SearchCounter is used first and raised afterwards here, while
                        // AddSearchTab raises it first.
                        if (RelatedWaitSearch.RequestsList.Count == RelatedWaitSearch.ReceivedNodes.Count)
                        {
                            //открываем вкладку
                            RelatedWaitSearch.ControlOwned = (ControlOwned)SearchCounter;
                            _controller.Notify(UGCommand.AddSqlSearchTab, RelatedWaitSearch, "");
                            _controller.Notify(UGCommand.SelectTab, SearchCounter, "");
                            SearchCounter++;

                            // A fresh RelatedSearch replaces the completed one, so later nodes are
                            // not added to a finished group.
                            RelatedWaitSearch = new RelatedSearch();
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(LogType.LT_ERROR, "CheckRelatedSearch error: " + ex.Message + "  " + ex.StackTrace);
            }
            return false;
        }

        public void RefreshSearchCounter()
        {
            // Clears the controller's search list and restarts tab numbering at zero.
            _controller.SqlSearchList.Clear();
            SearchCounter = 0;
        }

        public void EditSearchTab(NodeInfo node, int searchId)
        {
            try
            {
                // Sends the search id and the node together with the edit command. Errors are
                // logged and not rethrown.
                NotifyArgs args = new NotifyArgs(searchId, node);
                _controller.Notify(UGCommand.EditSqlSearchTab, args, "");
            }
            catch (Exception ex)
            {
                Log(LogType.LT_ERROR, "AddSearchNode error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void AddSearchTab(NodeInfo node)
        {
            try
            {
                // SearchCounter is raised first, so SelectTab receives the new value. If an
                // exception follows, the counter stays raised.
                SearchCounter++;
                _controller.Notify(UGCommand.AddSqlSearchTab, node, "");
                _controller.Notify(UGCommand.SelectTab, SearchCounter, "");
            }
            catch (Exception ex)
            {
                Log(LogType.LT_ERROR, "AddSearchNode error: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        public void AddSearchTab()
        {
            try
            {
                // Works like the overload above but opens an empty search tab with no node
                // attached.
                SearchCounter++;
                _controller.Notify(UGCommand.AddSqlSearchTab, null, "");
                _controller.Notify(UGCommand.SelectTab, SearchCounter, "");
            }
            catch (Exception ex)
            {
                Log(LogType.LT_ERROR, "AddSearchNode error: " + ex.Message + "  " + ex.StackTrace);
            }
        }
    }
}
