/*
 * Forwards the client's data requests to the server through the dispatcher and answers a few
 * settings questions locally. Most request methods share one round trip: check the dispatcher,
 * MessagePack-serialize the argument if there is one, create a sync operation from a command type
 * and operation code, start it, wait for it to complete, and deserialize the MessagePack reply
 * into the return type. The settings-backed getters read Settings and return completed tasks
 * without contacting the server. The image methods add a disk cache under the settings data path,
 * and a semaphore lets only one image download run at a time. The stream, source and hash helpers
 * build on TryGetImageDataAsync and TryGetImageHashAsync.
 */
using callback.CBFSConnect;
using CoreLib;
using CyClone.Core.Process;
using Gizmo;
using Gizmo.Client;
using Gizmo.Client.UI;
using Gizmo.Client.UI.Services;
using Gizmo.Web.Api.Models;
using MessagePack;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IO;
using NetLib;
using NetLib.IO;
using Net.Codecrete.QrCodeGenerator;
using SharedLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TransformLib;
using CommandType = SharedLib.Commands.CommandType;
using IOPath = System.IO.Path;

namespace Client
{
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
    {
        #region PersonalFiles

        /// <summary>
        /// Sends the filter under ApplicationManagement.UserPersonalFilesGet and returns the
        /// server's paged list. ThrowIfInvalidDispatcher runs first, so an unusable dispatcher
        /// fails the call before any payload is built.
        /// </summary>
        public async Task<PagedList<UserPersonalFileModel>> UserPersonalFilesGetAsync(UserPersonalFilesFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.ApplicationManagement, ApplicationManagement.UserPersonalFilesGet, data);

            // Start must come before the wait, because WaitCompleteAsync waits on the reply to the
            // operation just started. The caller's token is passed to both steps, so cancellation
            // can end either one.
            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            // The reply is deserialized as the requested type, so this type must match what the
            // server sends for this operation code.
            return op.GetMessagePackResult<PagedList<UserPersonalFileModel>>();
        }

        /// <summary>
        /// Uses the same round trip as the list call, but the payload is only the
        /// MessagePack-serialized id.
        /// </summary>
        public async Task<UserPersonalFileModel> UserPersonalFileGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(id, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.ApplicationManagement, ApplicationManagement.UserPersonalFileGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<UserPersonalFileModel>();
        }

        #endregion

        #region Client Registration

        /// <summary>
        /// Answered locally from Settings. When Settings is null, the enum's default (zero) value
        /// is returned and the server is not contacted.
        /// </summary>
        public Task<Gizmo.RegistrationVerificationMethod> RegistrationVerificationMethodGetAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Settings?.RegistrationVerificationMethod ?? default(Gizmo.RegistrationVerificationMethod));
        }

        #endregion

        #region App

        #region Client Recovery

        /// <summary>
        /// Answered locally. When Settings or its value is missing, it falls back to
        /// UserRecoveryMethod.None.
        /// </summary>
        public Task<UserRecoveryMethod> PasswordRecoveryMethodGetAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Settings?.PasswordRecoveryMethod ?? UserRecoveryMethod.None);
        }

        #endregion Client Recovery

        #region HostGroups

        /// <summary>
        /// Host groups go under CommandType.UserDataOperation with a UserOperations code rather
        /// than ApplicationManagement, so each command type must stay paired with a code from its
        /// matching enum.
        /// </summary>
        public async Task<PagedList<UserHostGroupModel>> UserHostGroupsGetAsync(UserHostGroupsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserHostGroupsGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<PagedList<UserHostGroupModel>>();
        }

        /// <summary>
        /// Fetches one host group by id, serialized as the only payload.
        /// </summary>
        public async Task<UserHostGroupModel> UserHostGroupGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(id, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserHostGroupGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserHostGroupModel>();
        }

        #endregion

        #region Persistent Applications

        /// <summary>
        /// Returns the popular applications matching the filter. The reply is deserialized straight
        /// into an IEnumerable of the model.
        /// </summary>
        public async Task<IEnumerable<PopularApplicationModel>> UserPopularApplicationsGetAsync(UserPopularApplicationsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.ApplicationManagement, ApplicationManagement.UserPopularApplicationsGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<IEnumerable<PopularApplicationModel>>();
        }

        /// <summary>
        /// Same as the application query, with the executable filter and its own
        /// ApplicationManagement code.
        /// </summary>
        public async Task<IEnumerable<PopularExecutableModel>> UserPopularExecutablesGetAsync(UserPopularExecutablesFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.ApplicationManagement, ApplicationManagement.UserPopularExecutablesGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<IEnumerable<PopularExecutableModel>>();
        }

        /// <summary>
        /// Unlike the two popular queries above, products are requested through UserDataOperation
        /// and UserOperations.
        /// </summary>
        public async Task<IEnumerable<PopularProductModel>> UserPopularProductsGetAsync(UserPopularProductsFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserPopularProductsGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<IEnumerable<PopularProductModel>>();
        }

        #endregion

        #region QR Code Generation

        /// <inheritdoc />
        public async Task<HostQRCodeResult> HostQRCodeGenerateAsync(CancellationToken cancellationToken = default)
        {
            // Both option sets are resolved from the service provider on every call, outside the
            // try block. A missing registration therefore throws to the caller instead of
            // producing the empty result below.
            var options = _serviceProvider.GetRequiredService<IOptions<IntegrationOptions>>();
            var qrOptions = _serviceProvider.GetRequiredService<IOptions<HostQRCodeOptions>>();

            // Settings is also read outside the try block. Empty or whitespace-only location and
            // store ids are stored as null rather than as blank strings.
            var hostQr = new HostQR
            {
                HostId = Settings.HostId,
                HostGuid = Settings.HostGuid.ToString(),
                HostGroupId = Settings.HostGroupId,
                Number = Settings.Number,
                LocationId = string.IsNullOrWhiteSpace(options.Value.LocationId) ? null : options.Value.LocationId,
                StoreId = string.IsNullOrWhiteSpace(options.Value.StoreId) ? null : options.Value.StoreId,
            };

            try
            {
                using var jsonStream = new MemoryStream();
                // The host description is written as JSON into memory, using the class's
                // serializer options.
                await JsonSerializer.SerializeAsync(jsonStream, hostQr, _excludeNullableSerializationOptions, cancellationToken).ConfigureAwait(false);

                byte[] qrCodeBuffer = jsonStream.ToArray();
                // When IsBase64 is set, the JSON bytes are replaced by the UTF-8 bytes of their
                // Base64 text. For example, 30 JSON bytes become 40 ASCII characters, so the
                // payload grows by about a third.
                if (qrOptions.Value.IsBase64)
                {
                    string base64Payload = System.Convert.ToBase64String(qrCodeBuffer);
                    qrCodeBuffer = System.Text.Encoding.UTF8.GetBytes(base64Payload);
                }


                // The bytes are encoded in binary mode with low error correction and rendered as
                // an SVG string with a border of 0 modules.
                string hostQrCodeSvg = QrCode.EncodeBinary(qrCodeBuffer, QrCode.Ecc.Low)
                                                .ToSvgString(0);
                
                return new HostQRCodeResult { QRCode = hostQrCodeSvg };
            }
            catch (Exception exception)
            {
                // Any failure inside the try block, including cancellation during serialization,
                // is logged and reported as an empty QRCode string rather than thrown.
                Logger.LogError(exception, "QR code generation error.");
                return new HostQRCodeResult { QRCode = string.Empty };
            }
        }

        #endregion

        #region Orders

        /// <summary>
        /// Returns the user's orders page for the given filter.
        /// </summary>
        public async Task<PagedList<UserOrderModel>> UserOrdersGetAsync(UserOrdersFilter filters, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filters, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserOrdersGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<PagedList<UserOrderModel>>();
        }

        /// <summary>
        /// Sends a single order line to the server to check whether the product can be ordered,
        /// before an order is created.
        /// </summary>
        public async Task<UserProductAvailabilityCheckResult> UserProductAvailabilityCheckAsync(UserOrderLineModelCreate userOrderLineModelCreate, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(userOrderLineModelCreate, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserProductAvailabilityCheck, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<UserProductAvailabilityCheckResult>();
        }

        /// <summary>
        /// Sends the full order model and returns the server's create result.
        /// </summary>
        public async Task<UserOrderCreateResultModel> UserOrderCreateAsync(UserOrderModelCreate userOrderModelCreate, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(userOrderModelCreate, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserOrderCreate, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<UserOrderCreateResultModel>();
        }

        #endregion

        #region Client Registration

        /// <summary>
        /// Answered locally and is false when Settings is null.
        /// </summary>
        public Task<bool> IsClientRegistrationEnabledGetAsync(CancellationToken cancellationToken = default) => Task.FromResult(Settings?.IsClientRegistrationEnabled ?? false);

        #endregion

        #region Host Registration

        #endregion

        #region Hosts
        /// <summary>
        /// This overload sends no payload; the operation code alone identifies the request.
        /// </summary>
        public async Task<NextHostReservationModel> NextHostReservationGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.NextHostReservationGet);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<NextHostReservationModel>();
        }
        #endregion Hosts

        #region Reservations

        /// <summary>
        /// Copies the four login block and unblock values from Settings into a new options object
        /// and returns it as a completed task, with no server round trip.
        /// </summary>
        public Task<ClientReservationOptions> ReservationConfigurationGetAsync(CancellationToken cancellationToken = default)
        {
            var options = new ClientReservationOptions
            {
                EnableLoginBlock = Settings.EnableLoginBlock,
                LoginBlockTime = Settings.LoginBlockTime,
                EnableLoginUnblock = Settings.EnableLoginUnblock,
                LoginUnblockTime = Settings.LoginUnblockTime
            };

            return Task.FromResult(options);
        }

        #endregion Reservations

        #region Options

        /// <summary>
        /// Requests the client options with no payload and deserializes the reply.
        /// </summary>
        public async Task<ClientOptions> ClientOptionsGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.ClientOptionsGet);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<ClientOptions>();
        }

        #endregion Options

        #region Assistance

        /// <summary>
        /// Returns the paged assistance request types matching the filter.
        /// </summary>
        public async Task<PagedList<AssistanceRequestTypeModel>> AssistanceRequestTypesGetAsync(AssistanceRequestTypeFilter filter, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(filter, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.AssistanceRequestTypesGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<PagedList<AssistanceRequestTypeModel>>();
        }

        /// <summary>
        /// Fetches one assistance request type by id.
        /// </summary>
        public async Task<AssistanceRequestTypeModel> AssistanceRequestTypeGetAsync(int id, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(id, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.AssistanceRequestTypeGet, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<AssistanceRequestTypeModel>();
        }

        /// <summary>
        /// Sends the user's new assistance request and returns the server's create result.
        /// </summary>
        public async Task<CreateResult> AssistanceRequestCreateAsync(AssistanceRequestModelUserCreate assistanceRequestModelUserCreate, CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            byte[] data = MessagePackSerializer.Serialize(assistanceRequestModelUserCreate, cancellationToken: cancellationToken);
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.AssistanceRequestCreate, data);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<CreateResult>();
        }

        /// <summary>
        /// Has no payload. The server's MessagePack boolean tells whether the user has a pending
        /// assistance request.
        /// </summary>
        public async Task<bool> AssistanceRequestAnyPendingGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.AssistanceRequestAnyPendingGet);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<bool>();
        }

        /// <summary>
        /// Has no payload. The server decides which pending request to cancel and reports the
        /// outcome as an UpdateResult.
        /// </summary>
        public async Task<UpdateResult> AssistanceRequestPendingCancelAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.AssistanceRequestPendingCancel);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<UpdateResult>();
        }

        #endregion Assistance

        #region Session

        /// <summary>
        /// Returns the usage time levels as a concrete List deserialized from the reply.
        /// </summary>
        public async Task<List<UserUsageTimeLevelModel>> UserUsageTimeLevelsGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserUsageTimeLevelsGet);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);
            return op.GetMessagePackResult<List<UserUsageTimeLevelModel>>();
        }
        /// <summary>
        /// Fetches the current user's credit limit with no payload.
        /// </summary>
        public async Task<UserCreditLimitModel> UserCreditLimitGetAsync(CancellationToken cancellationToken = default)
        {
            Dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.UserCreditLimitGet);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.GetMessagePackResult<UserCreditLimitModel>();
        }

        #endregion

        /// <inheritdoc />
        public async Task<byte[]> TryGetImageDataAsync(int entityId, Gizmo.UI.ImageType type, CancellationToken cancellationToken = default)
        {

            // Without a valid dispatcher, the method returns null at once, and the cache is not
            // consulted either.
            if (!Dispatcher.IsValid)
            {
                return null;
            }

            // Images are served only while a user is logged in or logging in; otherwise the result
            // is null.
            if (!IsUserLoggedIn && !IsUserLoggingIn)
            {
                return null;
            }

            // The caller's token is linked through _globalCancellationService, so either source
            // can cancel the lock wait and the requests. The using statement disposes the linked
            // source when the method exits.
            using var userCancellationSource = _globalCancellationService.GetLinkedTokenSource(cancellationToken);
            CancellationToken userCancellationToken = userCancellationSource.Token;


            // The lock is taken before the try block. If the wait is cancelled, the finally block
            // does not run and nothing is released that was never acquired.
            await _appImageGetLock.WaitAsync(userCancellationToken).ConfigureAwait(false);

            try
            {
                // The disk cache is used only when DataPath is not blank. Otherwise the image is
                // downloaded and returned without being stored.
                string dataPath = Settings?.DataPath;
                string cachePath = null;
                bool cacheAccessible = false;

                if (string.IsNullOrWhiteSpace(dataPath) == false)
                {
                    if (Directory.Exists(dataPath) == false)
                    {
                        Directory.CreateDirectory(dataPath);
                    }

                    // Each image type gets its own cache subfolder. Any other type throws
                    // NotSupportedException, which the outer catch logs before the method returns
                    // null.
                    string imageTypeDirectory = type switch
                    {
                        Gizmo.UI.ImageType.App => "App",
                        Gizmo.UI.ImageType.AppExe => "AppExe",
                        Gizmo.UI.ImageType.Product => "Product",
                        _ => throw new NotSupportedException()
                    };

                    // For example, a data path of D:\Data and a product image give
                    // D:\Data\Cache\Image\Product.
                    cachePath = IOPath.Combine(dataPath, "Cache", "Image", imageTypeDirectory);
                    if (Directory.Exists(cachePath) == false)
                    {
                        Directory.CreateDirectory(cachePath);
                    }
                    // This is set once the folders exist, so the downloaded image is still stored
                    // even if the hash lookup below fails with a swallowed exception.
                    cacheAccessible = true;
                    try
                    {
                        // A null hash ends the call with null, so no image is downloaded.
                        byte[] hash = await TryGetImageHashAsync(entityId, type, userCancellationToken);
                        if (hash is null)
                        {
                            return null;
                        }

                        // The cached file is named by the hex form of the server's hash. A hit is
                        // only possible when that matches the hex SHA1 name used when the file was
                        // written below.
                        string cachedFileName = hash.ToHex(true);
                        string cachedFilePath = IOPath.Combine(cachePath, cachedFileName);
                        bool cachedFileExists = File.Exists(cachedFilePath);
                        if (cachedFileExists)
                        {
                            return File.ReadAllBytes(cachedFilePath);
                        }

                    }
                    catch (IOException)
                    {
                    }
                    catch (SharedLib.Dispatcher.Exceptions.OperationNotSupportedException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                        // IOException and OperationNotSupportedException are swallowed, so the
                        // code falls through to a download. Cancellation is rethrown so that it
                        // does not trigger a download.
                        throw;
                    }
                }
                // Type and entity id are passed as separate operation arguments here, not as a
                // MessagePack payload.
                ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.ImageGet, type, entityId);

                await op.StartAsync(userCancellationToken);
                await op.WaitCompleteAsync(userCancellationToken);

                // A reply that is not a byte array becomes null; nothing is cached and null is
                // returned.
                byte[] image = op.DataObject as byte[];
                if (image is not null)
                {
                    try
                    {
                        if (cacheAccessible)
                        {
                            // The file name is the hex SHA1 of the downloaded bytes, so a later
                            // call whose server hash has the same hex form reads the image from
                            // disk.
                            using var sha1 = SHA1.Create();

                            string fileName = sha1.ComputeHash(image).ToHex(true);
                            string filePath = IOPath.Combine(cachePath, fileName);

                            try
                            {
                                File.WriteAllBytes(filePath, image);
                            }
                            catch (IOException)
                            {
                                // A failed write deletes the partial file and rethrows to the
                                // surrounding catch.
                                File.Delete(filePath);
                                throw;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Cache storage errors are only logged; the downloaded image is still
                        // returned.
                        Logger.LogError(exception, "Error storing image to cache.");
                    }
                }

                return image;
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller, while the finally block still releases the
                // lock.
                throw;
            }
            catch (Exception exception)
            {
                // Other failures are logged, and the method returns null after the lock is
                // released.
                LogAddError("Could not obtain image data.", exception);
            }
            finally
            {
                _appImageGetLock.Release();
            }

            return null;
        }

        /// <inheritdoc />
        public async Task<byte[]> TryGetImageHashAsync(int entityId, Gizmo.UI.ImageType type,
            CancellationToken cancellationToken = default)
        {
            // Takes no lock and does no login check. The result is null when the dispatcher is
            // invalid or the reply is not a byte array.
            if (!Dispatcher.IsValid)
            {
                return null;
            }

            ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.UserDataOperation, UserOperations.ImageHashGet, type, entityId);

            await op.StartAsync(cancellationToken);
            await op.WaitCompleteAsync(cancellationToken);

            return op.DataObject as byte[];
        }

        /// <inheritdoc />
        public async ValueTask<Stream> ImageStreamGetAsync(Gizmo.UI.ImageType imageType, int imageId,
            CancellationToken cancellationToken)
        {
            try
            {
                byte[] data = await TryGetImageDataAsync(imageId, imageType, cancellationToken);
                // A null or empty result gives Stream.Null; otherwise the bytes come wrapped in a
                // stream from _memoryStreamManager.
                return data is null || data.Length == 0 ? Stream.Null : _memoryStreamManager.GetStream(data);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Could not create image stream.");
            }
            // Errors other than cancellation return null, which callers can tell apart from
            // Stream.Null for a missing image.
            return null;
        }

        /// <inheritdoc />
        public async ValueTask<string> ImageSourceGetAsync(Gizmo.UI.ImageType imageType, int imageId, CancellationToken cancellationToken)
        {
            try
            {
                // A null path gives null, an empty path gives an empty string, and any other path
                // is turned into the cache address below.
                string imageRelativePath = await GetRelativeImageFileNameAsync(imageType, imageId, cancellationToken);
                if (imageRelativePath is null)
                {
                    return null;
                }
                if (imageRelativePath == string.Empty)
                {
                    return string.Empty;
                }

                // Backslashes become forward slashes, so a relative path such as Image\App\ab12 is
                // appended as Image/App/ab12.
                return "https://cache/" + imageRelativePath.Replace("\\", "/");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Failed to produce relative image source path.");
            }

            return null;
        }

        /// <summary>
        /// Has three outcomes: the hex hash, an empty string when there is no hash or it has zero
        /// length, or null after a logged error. Cancellation is rethrown.
        /// </summary>
        private async Task<string> ImageHashGetAsync(Gizmo.UI.ImageType imageType, int imageId, CancellationToken cancellationToken)
        {
            try
            {
                byte[] hash = await TryGetImageHashAsync(imageId, imageType, cancellationToken);
                return hash is null || hash.Length == 0 ? string.Empty : hash.ToHex(true);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Could not obtain image hash.");
                return null;
            }
        }

        #endregion
    }
}
