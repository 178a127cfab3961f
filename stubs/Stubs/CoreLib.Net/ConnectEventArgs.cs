// Stand-in for CoreLib.Net's ConnectEventArgs (outside library, not available): the args of a connect
// outcome event (NetworkBase.ConnectSuccessful, ConnectFailed); its handlers read nothing from it.
namespace CoreLib.Net;

public class ConnectEventArgs : EventArgs
{
}
