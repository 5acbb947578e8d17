// MsStoreRunner: the helper program SmartProtect's Protector.LaunchMsStoreRunner copies to the temp folder and starts
// when the Store purchase needs another process; it buys the licence whose store id Protector wrote to MsStoreRunnerId.txt.
using System.IO;
using SmartProtect;

namespace MsStoreRunner
{
    class Program
    {
        static void Main()
        {
            string idFile = Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt");
            string storeId = File.Exists(idFile) ? File.ReadAllText(idFile).Trim() : null;
            File.Delete(idFile);
            Protector.Instance.MsStore_UnlockFromExtern(storeId);
        }
    }
}
