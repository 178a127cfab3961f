/*
 * Exposes account, payment, product, news, feed and application requests as async methods. Each
 * method forwards one request through the Dispatcher and returns the reply. Every method runs the
 * same sequence: check the dispatcher, optionally MessagePack-serialize its arguments, create a
 * sync operation named by a command type and an operation code, start it, await completion, then
 * deserialize result slot 0 into the declared model. User, payment, computer and product calls use
 * CommandType.UserManagement with UserOperations codes, while news, feed and application calls use
 * CommandType.ApplicationInformation with ApplicationManagement codes. The methods share only the
 * Dispatcher, so they can be called in any order.
 */
using GizmoShell;
using System;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using TransformLib;
using SharedLib.Dispatcher;
using MessagePack;
using SharedLib.Commands;
using Win32API;
using Gizmo.Web.Api.Models;
using Gizmo.UI;
using NetLib;

namespace Client
{
    [Export(typeof(IClient))]
    [Export(typeof(IProcessMonitor))]
    [Export(typeof(GizmoClient))]
    [Export(typeof(IClinetCompositionService))]
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, Gizmo.Client.IGizmoClient, Gizmo.Client.IImageService
    {
        #region Gizmo.Client.IGizmoClient
        /// <summary>
        /// Starts a password recovery from an email address. The payload is the email encoded alone
        /// as a single MessagePack string, not wrapped in a model object.
        /// </summary>
        public async Task<PasswordRecoveryStartResultModelByEmail?> UserPasswordRecoveryByEmailStartAsync(string email, CancellationToken cancellationToken = default)
        {
            // This check comes ahead of serialization and CreateSyncOperation, so any exception it
            // raises occurs before work is done or an operation exists.
            Dispatcher.ThrowIfInvalidDispatcher();

            // Passing null options makes MessagePack use its default options. The cancellation
            // token is also passed to the serializer, so cancellation can be seen here, before any
            // operation is created.
            byte[] m_email = MessagePackSerializer.Serialize(email, null, cancellationToken);
            // The request is named by the pair of CommandType.UserManagement and the
            // recovery-start code, and the serialized bytes are its single argument.
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Authorization_UserPasswordRecoveryByEmailStart, m_email);

            // Both awaits in this method use ConfigureAwait(false), so the code after each await
            // does not resume on the caller's synchronization context.
            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            // The result is read only after this await returns, so it sees the operation after
            // completion rather than while it is still in flight.
            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            // Reads result index 0 and deserializes it as the recovery-start model. The second
            // argument is false in every method of this class.
            return op.GetMessagePackResult<PasswordRecoveryStartResultModelByEmail>(0, false);
        }
        /// <summary>
        /// Completes a recovery with the token, confirmation code and new password. Unlike the
        /// start call, it returns a non-nullable result code enum.
        /// </summary>
        public async Task<Gizmo.PasswordRecoveryCompleteResultCode> UserPasswordRecoveryCompleteAsync(string token, string confirmationCode, string password, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            // The three strings go to CreateSyncOperation as separate arguments, not
            // pre-serialized. Only their position (token, code, password) tells them apart, so
            // reordering them here would swap their meaning.
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Authorization_UserPasswordRecoveryComplete, token, confirmationCode, password);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<Gizmo.PasswordRecoveryCompleteResultCode>(0, false);
        }

        /// <summary>
        /// Fetches a profile with an operation that carries no argument, so nothing in this method
        /// selects which profile comes back.
        /// </summary>
        public async Task<UserProfileModel?> UserProfileGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserProfileGet);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<UserProfileModel>(0, false);
        }

        /// <summary>
        /// Sends a profile update and returns the UpdateResult held in result slot 0.
        /// </summary>
        public async Task<UpdateResult?> UserProfileUpdateAsync(UserProfileModelUpdate userProfile, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            // The whole update model is serialized into one byte array with default MessagePack
            // options and sent as the only argument.
            var m_userProfile = MessagePackSerializer.Serialize(userProfile, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserProfileUpdate, m_userProfile);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<UpdateResult>(0, false);
        }
        /// <summary>
        /// Changes a password by sending the old and new values together in one request.
        /// </summary>
        public async Task<UpdateResult?> UserPasswordUpdateAsync(string oldPassword, string newPassword, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            // The passwords travel as a two-element array, old at index 0 and new at index 1. For
            // example, ("old1", "new2") becomes ["old1", "new2"]. Swapping the arguments at a call
            // site swaps them in the payload too.
            var m_userPassword = MessagePackSerializer.Serialize(new string[] { oldPassword, newPassword }, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserPasswordUpdate, m_userPassword);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<UpdateResult>(0, false);
        }
        /// <summary>
        /// Reads the balance through an argument-less UserManagement operation and deserializes
        /// slot 0 as the balance model.
        /// </summary>
        public async Task<UserBalanceModel?> UserBalanceGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.User_UserBalanceGet);

            // These awaits omit ConfigureAwait(false), so when a synchronization context is
            // present the code after them resumes on it. Most of the methods below follow this
            // form as well.
            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserBalanceModel>(0, false);
        }
        /// <summary>
        /// Creates a payment intent from a deposit parameters model. This method and the next use
        /// ConfigureAwait(false), like the password and profile calls above.
        /// </summary>
        public async Task<PaymentIntentCreateResultModel?> PaymentIntentCreateAsync(PaymentIntentCreateParametersDepositModel parameters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            // The parameters model is serialized whole and sent as the operation's single
            // argument.
            var m_parameters = MessagePackSerializer.Serialize(parameters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Payments_PaymentIntentCreate, m_parameters);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<PaymentIntentCreateResultModel>(0, false);
        }
        /// <summary>
        /// Reads the online payments configuration with no arguments, deserializing slot 0 into the
        /// configuration model.
        /// </summary>
        public async Task<PaymentOnlineConfigurationModel?> OnlinePaymentsConfigurationGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Payments_OnlinePaymentsConfigurationGet);

            await op.StartAsync(cancellationToken).ConfigureAwait(false);

            await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);

            return op.GetMessagePackResult<PaymentOnlineConfigurationModel>(0, false);
        }

        /// <summary>
        /// Reads a usage session through a Computer_ operation code. The command type is still
        /// UserManagement, so the command type does not follow the code's name prefix.
        /// </summary>
        public async Task<UserUsageSessionModel?> UserUsageSessionGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Computer_UserUsageSessionGet);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserUsageSessionModel>(0, false);
        }
        /// <summary>
        /// Reads a reservation by pairing the Computer_ reservation code with
        /// CommandType.UserManagement, the same pairing as the usage-session call.
        /// </summary>
        public async Task<ClientReservationModel?> ClientReservationGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.Computer_ClientReservationGet);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<ClientReservationModel>(0, false);
        }

        /// <summary>
        /// This is the first of several list-and-detail pairs. This overload sends a filter model
        /// and gets a paged list back, while the int overload below fetches one item by id under a
        /// separate detail code.
        /// </summary>
        public async Task<PagedList<NewsModel>?> NewsGetAsync(NewsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            // News requests switch to CommandType.ApplicationInformation with
            // ApplicationManagement codes. Both parts of the pair name the request, so changing
            // either one addresses a different operation.
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.Application_NewsGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<NewsModel>>(0, false);
        }
        /// <summary>
        /// Fetches a single news item by id. Because this overload differs from the list overload
        /// only by parameter type, an int argument selects this path.
        /// </summary>
        public async Task<NewsModel?> NewsGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            // The id is serialized alone as a MessagePack integer rather than inside a filter
            // object, and it is sent under the NewsGetDetail code.
            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.Application_NewsGetDetail, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<NewsModel>(0, false);
        }

        /// <summary>
        /// Returns feeds as a paged list chosen by the serialized filter, under the
        /// ApplicationInformation command type.
        /// </summary>
        public async Task<PagedList<FeedModel>?> FeedsGetAsync(FeedsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.Application_FeedGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<FeedModel>>(0, false);
        }

        /// <summary>
        /// Product groups and products go back to CommandType.UserManagement with UserProducts_
        /// codes, even though they use the same filter-and-paged-list form as the news calls.
        /// </summary>
        public async Task<PagedList<UserProductGroupModel>?> UserProductGroupsGetAsync(UserProductGroupsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserProducts_UserProductGroupsGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserProductGroupModel>>(0, false);
        }
        /// <summary>
        /// Sends the product filter and reads the paged product list from slot 0.
        /// </summary>
        public async Task<PagedList<UserProductModel>?> UserProductsGetAsync(UserProductsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserProducts_UserProductsGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserProductModel>>(0, false);
        }
        /// <summary>
        /// Looks up one product group by id, which is serialized alone as the single argument.
        /// </summary>
        public async Task<UserProductGroupModel?> UserProductGroupGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserProducts_UserProductGroupGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserProductGroupModel>(0, false);
        }
        /// <summary>
        /// Looks up one product by id, under the single-product code rather than the group code
        /// used just above.
        /// </summary>
        public async Task<UserProductModel?> UserProductGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserProducts_UserProductGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserProductModel>(0, false);
        }

        /// <summary>
        /// Payment methods use UserPayments_ codes under UserManagement. A filter returns a paged
        /// list, and an id returns one method in the next overload-free method.
        /// </summary>
        public async Task<PagedList<UserPaymentMethodModel>?> UserPaymentMethodsGetAsync(UserPaymentMethodsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserPayments_UserPaymentMethodsGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserPaymentMethodModel>>(0, false);
        }
        /// <summary>
        /// Fetches one payment method by its serialized id.
        /// </summary>
        public async Task<UserPaymentMethodModel?> UserPaymentMethodGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.UserPayments_UserPaymentMethodGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserPaymentMethodModel>(0, false);
        }

        /// <summary>
        /// Enterprises, categories, applications, executables and links all use
        /// CommandType.ApplicationInformation with UserApplications_ codes. Each has a filter list
        /// call followed by an id lookup.
        /// </summary>
        public async Task<PagedList<UserApplicationEnterpriseModel>?> UserApplicationEnterprisesGetAsync(UserApplicationEnterprisesFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationEnterprisesGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserApplicationEnterpriseModel>>(0, false);
        }
        /// <summary>
        /// Fetches one enterprise by id. Its code differs from the list call's code only by the
        /// plural, so the two are easy to mix up when editing.
        /// </summary>
        public async Task<UserApplicationEnterpriseModel?> UserApplicationEnterpriseGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationEnterpriseGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserApplicationEnterpriseModel>(0, false);
        }

        /// <summary>
        /// Sends the category filter and reads back a paged category list.
        /// </summary>
        public async Task<PagedList<UserApplicationCategoryModel>?> UserApplicationCategoriesGetAsync(UserApplicationCategoriesFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationCategoriesGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserApplicationCategoryModel>>(0, false);
        }
        /// <summary>
        /// Fetches one category by its serialized id.
        /// </summary>
        public async Task<UserApplicationCategoryModel?> UserApplicationCategoryGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationCategoryGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserApplicationCategoryModel>(0, false);
        }

        /// <summary>
        /// Sends the application filter and returns a paged list of application models.
        /// </summary>
        public async Task<PagedList<UserApplicationModel>?> UserApplicationsGetAsync(UserApplicationsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationsGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserApplicationModel>>(0, false);
        }
        /// <summary>
        /// Fetches one application by id under the singular application code.
        /// </summary>
        public async Task<UserApplicationModel?> UserApplicationGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserApplicationModel>(0, false);
        }

        /// <summary>
        /// Sends the executable filter and returns a paged list of executable models.
        /// </summary>
        public async Task<PagedList<UserExecutableModel>?> UserExecutablesGetAsync(UserExecutablesFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserExecutablesGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserExecutableModel>>(0, false);
        }
        /// <summary>
        /// Fetches one executable by its serialized id.
        /// </summary>
        public async Task<UserExecutableModel?> UserExecutableGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserExecutableGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserExecutableModel>(0, false);
        }

        /// <summary>
        /// Sends the link filter and returns a paged list of link models.
        /// </summary>
        public async Task<PagedList<UserApplicationLinkModel>?> UserApplicationLinksGetAsync(UserApplicationLinksFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_filters = MessagePackSerializer.Serialize(filters, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationLinksGet, m_filters);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserApplicationLinkModel>>(0, false);
        }
        /// <summary>
        /// Fetches one application link by id, following the same sequence as every other lookup
        /// here.
        /// </summary>
        public async Task<UserApplicationLinkModel?> UserApplicationLinkGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();

            var m_id = MessagePackSerializer.Serialize(id, null, cancellationToken);
            var op = Dispatcher.CreateSyncOperation(CommandType.ApplicationInformation, ApplicationManagement.UserApplications_UserApplicationLinkGet, m_id);

            await op.StartAsync(cancellationToken);

            await op.WaitCompleteAsync(cancellationToken);

            // As in every method of this class, only result slot 0 is read, and the generic
            // argument decides which type that slot is deserialized into.
            return op.GetMessagePackResult<UserApplicationLinkModel>(0, false);
        }
        #endregion
    }
}
