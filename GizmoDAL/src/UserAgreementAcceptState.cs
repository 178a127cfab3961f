/*
 * Fixed numeric values mark an agreement as unanswered, accepted or rejected; None is 0, which is
 * also the enum's default value.
 */
namespace Gizmo.DAL
{
    public enum UserAgreementAcceptState
    {
        None = 0,
        Accepted = 1,
        Rejected = 2,
    }
}
