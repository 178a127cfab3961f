// Stand-in for the user API's list filters (Gizmo.Web.Api.Models, outside library, not available): each is
// MessagePack-serialised by the client as the argument of a list request.
using MessagePack;

namespace Gizmo.Web.Api.Models;

[MessagePackObject(true)] public class NewsFilter { }
[MessagePackObject(true)] public class FeedsFilter { }
[MessagePackObject(true)] public class UserProductGroupsFilter { }
[MessagePackObject(true)] public class UserProductsFilter { }
[MessagePackObject(true)] public class UserPopularProductsFilter { }
[MessagePackObject(true)] public class UserPaymentMethodsFilter { }
[MessagePackObject(true)] public class UserOrdersFilter { }
[MessagePackObject(true)] public class UserApplicationEnterprisesFilter { }
[MessagePackObject(true)] public class UserApplicationCategoriesFilter { }
[MessagePackObject(true)] public class UserApplicationsFilter { }
[MessagePackObject(true)] public class UserExecutablesFilter { }
[MessagePackObject(true)] public class UserApplicationLinksFilter { }
[MessagePackObject(true)] public class UserPopularApplicationsFilter { }
[MessagePackObject(true)] public class UserPopularExecutablesFilter { }
[MessagePackObject(true)] public class UserPersonalFilesFilter { }
[MessagePackObject(true)] public class UserHostGroupsFilter { }
[MessagePackObject(true)] public class AssistanceRequestTypeFilter { }
