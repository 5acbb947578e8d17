/*
 * Declares an internal class that has no members.
 */
namespace CleanKeeper
{
    class CleanKeeperBot
    {
    }
}
