// Stand-in for CyClone.Security's cyAccessList (outside library, not available): the parties (the
// client's dispatchers) given one kind of access to a share.
namespace CyClone.Security;

public class cyAccessList : List<object>
{
    public FileAccess Access { get; set; }
}
