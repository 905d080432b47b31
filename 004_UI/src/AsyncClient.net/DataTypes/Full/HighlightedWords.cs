using System.Collections.Generic;

namespace AsyncClient.DataTypes.Full
{
    public class HighlightedWords
    {
        public HighlightedWords()
        {
            FoundInSubject = new List<string>();
            FoundInBody = new List<string>();
            FoundInFrom = new List<string>();
            FoundInTo = new List<string>();
            FoundInCc = new List<string>();
            FoundInBcc = new List<string>();
            FoundInSent = new List<string>();
            FoundInAttachName = new List<string>();
            FoundInProperties = new List<string>();
        }

        public List<string> FoundInSubject { get; set; }
        public List<string> FoundInBody { get; set; }
        public List<string> FoundInFrom { get; set; }
        public List<string> FoundInTo { get; set; }
        public List<string> FoundInCc { get; set; }
        public List<string> FoundInBcc { get; set; }
        public List<string> FoundInSent { get; set; }
        public List<string> FoundInAttachName { get; set; }
        public List<string> FoundInProperties { get; set; }
        public int ResultsFoundIn { get; set; }
    }
}
