using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using LordaRio.UI.Controls;

namespace LordaRio.UI.UserControls
{
    public partial class UGTreeControl
    {
        /// <summary>
        /// Order of the tree nodes: by name, case-insensitive, numbers by their value.
        /// </summary>
        public class NodeSorter : IComparer, IComparer<TreeNode>
        {
            public int Compare(object x, object y)
            {
                return Compare(x as TreeNode, y as TreeNode);
            }

            public int Compare(TreeNode x, TreeNode y)
            {
                return Compare(GetName(x), GetName(y));
            }

            public static int Compare(string x, string y)
            {
                if (x == null || y == null)
                {
                    return string.CompareOrdinal(x, y);
                }
                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                    {
                        int startX = i, startY = j;
                        while (i < x.Length && char.IsDigit(x[i])) i++;
                        while (j < y.Length && char.IsDigit(y[j])) j++;
                        var numberX = x.Substring(startX, i - startX).TrimStart('0');
                        var numberY = y.Substring(startY, j - startY).TrimStart('0');
                        var result = numberX.Length != numberY.Length ? numberX.Length.CompareTo(numberY.Length) : string.CompareOrdinal(numberX, numberY);
                        if (result != 0)
                        {
                            return result;
                        }
                        continue;
                    }
                    var chars = string.Compare(x[i].ToString(), y[j].ToString(), true, CultureInfo.CurrentCulture);
                    if (chars != 0)
                    {
                        return chars;
                    }
                    i++;
                    j++;
                }
                return (x.Length - i).CompareTo(y.Length - j);
            }

            private static string GetName(TreeNode node)
            {
                if (node == null)
                {
                    return null;
                }
                var ugNode = node as UGTreeNode;
                return ugNode != null && ugNode.NodeInfo != null && ugNode.NodeInfo.Name != null ? ugNode.NodeInfo.Name : node.Text;
            }
        }
    }
}
