// Stand-in for the shared library's command enums (SharedLib.Commands, outside library, not available): the
// command groups and the operations of each group that the client sends to the server, and those the server
// sends to the client.
namespace SharedLib.Commands
{
    public enum CommandType
    {
        EventNotify,
        LogManagement,
        UserManagement,
        UserDataOperation,
        ApplicationInformation,
        ApplicationManagement,
        PowerManagement,
        ClientSettingsManagement,
        ClientOperations,
        ClientModuleManagement,
        SecurityManagement,
        ServiceToClient,
    }

    public enum UserOperations
    {
        Authorization_UserPasswordRecoveryByEmailStart,
        Authorization_UserPasswordRecoveryComplete,
        User_UserProfileGet,
        User_UserProfileUpdate,
        User_UserPasswordUpdate,
        User_UserBalanceGet,
        Payments_PaymentIntentCreate,
        Payments_OnlinePaymentsConfigurationGet,
        Computer_UserUsageSessionGet,
        Computer_ClientReservationGet,
        UserProducts_UserProductGroupsGet,
        UserProducts_UserProductsGet,
        UserProducts_UserProductGroupGet,
        UserProducts_UserProductGet,
        UserPayments_UserPaymentMethodsGet,
        UserPayments_UserPaymentMethodGet,
        UserHostGroupsGet,
        UserHostGroupGet,
        UserPopularProductsGet,
        UserOrdersGet,
        UserProductAvailabilityCheck,
        UserOrderCreate,
        NextHostReservationGet,
        ClientOptionsGet,
        AssistanceRequestTypesGet,
        AssistanceRequestTypeGet,
        AssistanceRequestCreate,
        AssistanceRequestAnyPendingGet,
        AssistanceRequestPendingCancel,
        UserUsageTimeLevelsGet,
        UserCreditLimitGet,
        ImageGet,
        ImageHashGet,
        Authorization_UserLogin,
        User_UserLockEnter,
        User_UserLockExit,
        UserHomePathGet,
        GroupConfigurationGet,
    }

    public enum ApplicationManagement
    {
        Application_NewsGet,
        Application_NewsGetDetail,
        Application_FeedGet,
        UserApplications_UserApplicationEnterprisesGet,
        UserApplications_UserApplicationEnterpriseGet,
        UserApplications_UserApplicationCategoriesGet,
        UserApplications_UserApplicationCategoryGet,
        UserApplications_UserApplicationsGet,
        UserApplications_UserApplicationGet,
        UserApplications_UserExecutablesGet,
        UserApplications_UserExecutableGet,
        UserApplications_UserApplicationLinksGet,
        UserApplications_UserApplicationLinkGet,
        UserPersonalFilesGet,
        UserPersonalFileGet,
        UserPopularApplicationsGet,
        UserPopularExecutablesGet,
        AppExeExecutionGraphGet,
        AppProfilesSet,
    }

    public enum LogManagement
    {
        Add,
    }

    public enum ClientSettingsManagement
    {
        SettingsSet,
        SettingsValueSet,
        SettingsValueGet,
        GroupConfigurationReset,
    }

    public enum ClientOperations
    {
        Restart,
        Stop,
        IdSet,
        OutOfOrderSet,
        MaintenanceSet,
    }

    public enum ClientModuleManagement
    {
        Uninstall,
    }

    public enum SecurityManagement
    {
        SecurityProfilesSet,
    }

    public enum ServiceToClient
    {
        EventNotify,
        ReservationChange,
    }
}
