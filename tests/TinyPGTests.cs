using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LordaRio.UI;
using LordaRio.UI.Controls;
using TinyPG.Controls;
using TinyPG.Sql;
using Xunit;

namespace Tests
{
    public class TinyPGTests
    {
        private const string KeysXml =
            "<Search><Fields>" +
            "<Field><ID>1</ID><Name>Subject</Name><Type>nvarchar</Type><Validation>No</Validation></Field>" +
            @"<Field><ID>2</ID><Name>Size</Name><Type>int</Type><Validation>\d+</Validation><IsNull>1</IsNull></Field>" +
            "<Field><ID>3</ID><Name>Sender</Name><Type>nvarchar</Type><Validation>No</Validation></Field>" +
            "<Field><ID>4</ID><Name>Sender Name</Name><Type>nvarchar</Type><Validation>No</Validation></Field>" +
            "</Fields></Search>";

        private static SqlSearchController CreateController()
        {
            var controller = new SqlSearchController(null);
            controller.ParseKeysXml(KeysXml);
            controller.UpdateParserRules();
            return controller;
        }

        [Fact]
        public void Query_BecomesBackEndCriteria()
        {
            var controller = CreateController();
            const string query = @"Size>=10 AND [Sender Name]like'%o\'b%' OR Sender Name='x' AND Size=NULL";

            Assert.True(controller.IsValidQuery(query));
            ParseTree tree = controller.CreateTreeForBackEnd(query);
            Assert.Empty(tree.Errors);
            Assert.All(tree.Nodes[0].Nodes[0].Nodes, n => Assert.Equal(TokenType.AndExpr, n.Token.Type));

            bool hasErrors = false;
            var criteria = controller.CreateSqlSearchCriterionsList(tree, ref hasErrors);
            Assert.False(hasErrors);
            var groups = criteria.Select(c => string.Join(";", c.Criterions.Select(cr => cr.fieldId + cr.condition + (cr.value ?? "<null>")))).ToList();
            Assert.Equal(new List<string> { "2>=10;4LIKE%o'b%", "4=x;2=<null>" }, groups);
        }

        [Theory]
        [InlineData("Size = 1 or Subject LIKE 'a' AND (Sender='b' OR Size<>2)", true)]
        [InlineData("Size>=", false)]
        [InlineData("Size 10", false)]
        [InlineData("Foo=1", false)]
        [InlineData("(Size=1", false)]
        [InlineData("Size=1)", false)]
        [InlineData("Subject='open", false)]
        [InlineData("Size=1 AND", false)]
        public void IsValidQueryTree_FollowsGrammar(string query, bool valid)
        {
            Assert.Equal(valid, CreateController().IsValidQueryTree(query));
        }

        [Fact]
        public void SimplifyQuery_RewritesToReparsableDnf()
        {
            var controller = CreateController();

            Assert.Equal("Subject < 'a' AND Size = 1 OR Subject < 'a' AND Sender Name = 'b' OR " +
                         "Subject > 'a' AND Size = 1 OR Subject > 'a' AND Sender Name = 'b'",
                         controller.SimplifyQuery("Subject<>'a' AND (Size=1 OR Sender Name='b')"));
            Assert.Equal("Size = 1 AND Size = 2 AND Subject = 'a' OR Size = 1 AND Size = 2 AND Subject = 'b'",
                         controller.SimplifyQuery("Size=1 AND (Subject='a' OR Subject='b') AND Size=2"));
        }

        [Theory]
        [InlineData("", "Subject|Size|Sender|Sender Name", TokenType.FIELDNAME)]
        [InlineData("Size=1 AND Sen", "Subject|Size|Sender|Sender Name", TokenType.FIELDNAME)]
        [InlineData("Sender Name ", "=|<>|<|>|<=|>=|LIKE", TokenType.EQUALS)]
        [InlineData("SubjectLI", "=|<>|<|>|<=|>=|LIKE", TokenType.EQUALS)]
        [InlineData("Size=", "", TokenType.VALUE)]
        [InlineData("Size>=10 ", "AND|OR", TokenType.AND)]
        [InlineData("(Size=1 ", "AND|OR|)", TokenType.AND)]
        public void GetNextTokens_ListsWhatMayFollow(string text, string words, TokenType next)
        {
            Parser parser = CreateController().SqlParser;
            Assert.Equal(words, string.Join("|", parser.GetNextTokens(text)));
            Assert.Equal(next, parser.NextTokenType);
        }

        [Fact]
        public void AutoComplete_PicksWordWithKeyboard()
        {
            var controller = CreateController();
            var editor = new RichTextBoxPlain();
            var popup = new SqlAutoComplete(editor);
            editor.AutoCompleteControl = popup;
            editor.Text = "Size=1 AND Sen";
            editor.SelectionStart = editor.Text.Length;
            controller.UpdateSqlAutoComplete(popup, editor.Text);

            Press(editor, "OnKeyUp", Keys.N);
            Assert.True(popup.Visible);
            Assert.Equal("Sender", popup.WordList.SelectedItem);
            Press(editor, "OnKeyDown", Keys.Down);
            Press(editor, "OnKeyDown", Keys.Enter);

            Assert.False(popup.Visible);
            Assert.Equal("Size=1 AND Sender Name", editor.Text);
            popup.Dispose();
        }

        private static void Press(Control control, string method, Keys key)
        {
            TestHost.Call(control, method, new KeyEventArgs(key));
        }
    }
}
