// Stand-in for CoreLib's IBufferManager (outside library, not available): a marker the client's dispatcher
// declares; nothing in the program calls a member through it.
namespace CoreLib;

public interface IBufferManager
{
}
