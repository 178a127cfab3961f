namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// The base of the entities that the server reports changes of by id.
    /// </summary>
    public abstract class EntityBase
    {
        public int Id { get; set; }
    }

    public class HostGroup : EntityBase
    {
    }

    public class Feed : EntityBase
    {
    }

    public class News : EntityBase
    {
    }
}
