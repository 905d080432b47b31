// Stand-in for the product's update process and its update server: the server has no update, so every check ends with "no updates".
namespace Updater
{
    internal static class Program
    {
        private const int NoUpdates = 0;

        private static int Main(string[] args)
        {
            return NoUpdates;
        }
    }
}
