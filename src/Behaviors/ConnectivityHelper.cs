/*
 * Checks network state through the MAUI Connectivity API, and defines an exception type for code
 * that cannot go on without internet access.
 */
using Microsoft.Maui.Networking;

namespace SelbeZo.Behaviors
{
    public class ConnectivityHelper
    {
        public static bool IsInternetConnected()
        {
            // Only full internet access counts as connected. Local-only, constrained, none and
            // unknown access all return false.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }
    }
    public class InternetConnectivityException : Exception
    {
        public InternetConnectivityException()
            : base("No internet connection available. Please check your internet connection.") { }

        public InternetConnectivityException(string message)
            : base(message) { }

        public InternetConnectivityException(string message, Exception innerException)
            : base(message, innerException) { }
    }
    }
