namespace LordaRio.UI
{
    public partial class UGController : AsyncClient.IClientHost
    {
    }
}
