using AsyncClient.DataTypes.Full;
using LordaRio.ServiceClasses;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Ids of the tree nodes the UI makes itself (no engine object behind them).
    /// </summary>
    public static class BaseIdManager
    {
        public static BaseId GetApplicationId()
        {
            return new BaseId { Type = (uint)ObjectType.Application };
        }
    }
}
