// MsStoreRunner: the helper program SmartProtect's Protector.LaunchMsStoreRunner copies to the temp folder and starts
// when the Store purchase needs another process; Protector.MsStore_UnlockFromExtern buys the licence whose store id
// it wrote to MsStoreRunnerId.txt in the temp folder.
using SmartProtect;

namespace MsStoreRunner
{
    class Program
    {
        static void Main()
        {
            Protector.Instance.MsStore_UnlockFromExtern();
        }
    }
}
