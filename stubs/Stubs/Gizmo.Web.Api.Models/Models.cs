// Stand-in for the user API's models (Gizmo.Web.Api.Models, outside library, not available): the data the
// client sends to and receives from the server. The client only passes them through MessagePack, so they
// carry no members of their own here; the user profile is also the client's current user (Gizmo.IUserProfile).
using MessagePack;

namespace Gizmo.Web.Api.Models;

[MessagePackObject(true)] public class UserProfileModel : Gizmo.IUserProfile
{
    public bool IsGuest { get; set; }

    public DateTime BirthDate { get; set; }
}
[MessagePackObject(true)] public class UserProfileModelUpdate { }
[MessagePackObject(true)] public class UserBalanceModel { }
[MessagePackObject(true)] public class UserCreditLimitModel { }
[MessagePackObject(true)] public class UserUsageSessionModel { }
[MessagePackObject(true)] public class UserUsageTimeLevelModel { }
[MessagePackObject(true)] public class PasswordRecoveryStartResultModelByEmail { }
[MessagePackObject(true)] public class PaymentIntentCreateParametersDepositModel { }
[MessagePackObject(true)] public class PaymentIntentCreateResultModel { }
[MessagePackObject(true)] public class PaymentOnlineConfigurationModel { }
[MessagePackObject(true)] public class UserPaymentMethodModel { }
[MessagePackObject(true)] public class ClientReservationModel { }
[MessagePackObject(true)] public class NextHostReservationModel { }
[MessagePackObject(true)] public class NewsModel { }
[MessagePackObject(true)] public class FeedModel { }
[MessagePackObject(true)] public class UserProductGroupModel { }
[MessagePackObject(true)] public class UserProductModel { }
[MessagePackObject(true)] public class PopularProductModel { }
[MessagePackObject(true)] public class UserOrderModel { }
[MessagePackObject(true)] public class UserOrderModelCreate { }
[MessagePackObject(true)] public class UserOrderLineModelCreate { }
[MessagePackObject(true)] public class UserOrderCreateResultModel { }
[MessagePackObject(true)] public class UserApplicationEnterpriseModel { }
[MessagePackObject(true)] public class UserApplicationCategoryModel { }
[MessagePackObject(true)] public class UserApplicationModel { }
[MessagePackObject(true)] public class UserExecutableModel { }
[MessagePackObject(true)] public class UserApplicationLinkModel { }
[MessagePackObject(true)] public class PopularApplicationModel { }
[MessagePackObject(true)] public class PopularExecutableModel { }
[MessagePackObject(true)] public class UserPersonalFileModel { }
[MessagePackObject(true)] public class UserHostGroupModel { }
[MessagePackObject(true)] public class AssistanceRequestTypeModel { }
[MessagePackObject(true)] public class AssistanceRequestModelUserCreate { }
