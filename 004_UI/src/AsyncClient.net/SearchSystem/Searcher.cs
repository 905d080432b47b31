using AsyncClient.DataTypes.Full;

namespace AsyncClient.SearchSystem
{
    public abstract class Searcher
    {
        public abstract void DoSearch(FindQuery query);

        public abstract bool GetNextSearchValue(ref SearchResultInfo item);
    }
}
