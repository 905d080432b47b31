using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// Named set of file masks ("Exchange databases" = *.edb), read from a "text|masks|text|masks" filter string.
    /// </summary>
    public class FilterDescription
    {
        private readonly List<Regex> _masks = new List<Regex>();

        public FilterDescription(string displayText, string[] masks)
        {
            DisplayText = displayText;
            var list = new List<string>();
            foreach (string mask in masks)
            {
                string m = mask.Trim();
                if (m.Length == 0)
                    continue;
                list.Add(m);
                _masks.Add(new Regex("^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase));
            }
            Masks = list.ToArray();
        }

        public string DisplayText { get; private set; }

        public string[] Masks { get; private set; }

        public bool IsCustom { get; set; }

        /// <summary>
        /// True when the filter lets every file through ("All files").
        /// </summary>
        public bool IsEmpty
        {
            get { return Array.TrueForAll(Masks, m => m == "*" || m == "*.*"); }
        }

        public bool Matches(string fileName)
        {
            return IsEmpty || _masks.Exists(r => r.IsMatch(fileName));
        }

        public override string ToString()
        {
            return DisplayText;
        }

        public static List<FilterDescription> CreateFromString(string filter)
        {
            var result = new List<FilterDescription>();
            string[] parts = (filter ?? string.Empty).Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                result.Add(new FilterDescription(parts[i], parts[i + 1].Split(';')));
            }
            return result;
        }
    }
}
