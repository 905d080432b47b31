using AsyncClient.DataTypes.Full;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// A tab of the SQL advanced search form (standard, related data, SQL query) as the common form drives it.
    /// </summary>
    public interface ICommonSqlSearchControl
    {
        bool SearchEnable { get; }
        bool ClearEnable { get; }
        CommonSqlSearchControl.WarningType WarningMsgType { get; }
        UGSearchControl.SqlSearchMods SqlSearchMode { get; }
        string EnterSearchParamsText { get; }
        string SearchCanBeSlowText { get; }
        string InvalidFieldsText { get; }

        void StartSearch();
        void Clear();
        void FocusControl();
        void OnSqlTextChanged(string text);
        void Prefill(ItemInfo itemInfo);
    }
}
