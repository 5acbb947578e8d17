namespace CleanKeeper
{
    class CleanKeeperBot
    {
    }
}
