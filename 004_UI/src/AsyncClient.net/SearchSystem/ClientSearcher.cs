using System.Collections.Generic;
using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    /// <summary>
    /// The searcher UGClient hands to OnStartedSearch: runs the query in the engine and gives the hits one by one.
    /// </summary>
    internal class ClientSearcher : Searcher
    {
        private readonly UGClient _client;
        private readonly Queue<SearchResultInfo> _results = new Queue<SearchResultInfo>();

        public ClientSearcher(UGClient client)
        {
            _client = client;
        }

        public override void DoSearch(FindQuery query)
        {
            _results.Clear();
            foreach (SearchResultInfo hit in _client.Search(query))
                _results.Enqueue(hit);
        }

        public override bool GetNextSearchValue(ref SearchResultInfo item)
        {
            if (_results.Count == 0)
                return false;
            item = _results.Dequeue();
            return true;
        }
    }
}
