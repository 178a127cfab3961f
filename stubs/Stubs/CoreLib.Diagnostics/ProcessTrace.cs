// Stand-in for CoreLib.Diagnostics' ProcessTrace and ICoreProcess (outside library, not available): the
// system-wide process start/stop trace (an OS event session; none is opened here) and a traced process.
namespace CoreLib.Diagnostics;

public class ProcessTrace
{
}

public interface ICoreProcess
{
}
