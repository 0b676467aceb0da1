// Stand-in for Acr.UserDialogs (exist-only: imported, never called) and Acr.Logging (Log.Info,
// which writes nowhere without a configured logger, as here).
namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
    }
}

namespace Acr.Logging
{
    public static class Log
    {
        public static void Info(string category, string msg)
        {
        }
    }
}
