/*
 * Resolves image files in a local content-addressed cache, builds the cache, skin and login
 * rotator paths from settings, turns database entities into the runtime profile objects the client
 * runs, and forwards log messages to the server. An image request first asks ImageHashGetAsync for
 * the expected hash and reuses a cached file of that name if there is one. Otherwise it downloads
 * the bytes through the Dispatcher, names the file by their SHA1 hex and writes it under the
 * cache. The Convert overloads call each other, so converting an AppExe also converts its CD
 * images, personal files, deployments, licenses and tasks. All logging overloads funnel into
 * LogAddMessage.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using CyClone.Core;
using Gizmo.Client;
using Gizmo.Client.UI;
using Gizmo.DAL.Entities;
using Gizmo.UI;
using Gizmo.UI.Services;
using IntegrationLib;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NetLib;
using SharedLib;
using SharedLib.Applications;
using SharedLib.Commands;
using SharedLib.Deployment;
using SharedLib.Dispatcher;
using SharedLib.Logging;
using SharedLib.Tasks;
using TransformLib;

namespace Client
{
    public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
    {
        #region Properties

        private IMappingsConfiguration PersonalDriveConfiguration { get; set; }

        #endregion

        /// <summary>
        /// Returns a path relative to CachePathGet(), such as Image/App/&lt;hash&gt;. Returns null
        /// when the dispatcher is invalid, no user is logged in or logging in, or the hash lookup,
        /// download or store fails. Returns an empty string when the image does not exist, so
        /// callers can tell "no image" from "failed".
        /// </summary>
        private async Task<string> GetRelativeImageFileNameAsync(ImageType imageType, int imageId, CancellationToken cancellationToken = default)
        {
            // Only defined enum values pass here, but the switch below names just App, AppExe and
            // Product. Any other defined value gets a null imageTypePath.
            if (!Enum.IsDefined<ImageType>(imageType))
            {
                throw new ArgumentException("Invalid image type.", nameof(imageType));
            }

            if (!Dispatcher.IsValid)
            {
                return null;
            }

            // Images are only fetched while a user is logging in or is logged in.
            if (!IsUserLoggedIn && !IsUserLoggingIn)
            {
                return null;
            }

            // Linking to the global token lets client-wide cancellation abort the lock wait, the
            // server call and the file write. The source is disposed when the method exits.
            using var linkedTokenSource = _globalCancellationService.GetLinkedTokenSource(cancellationToken);
            cancellationToken = linkedTokenSource.Token;


            // The lock is acquired before any cache access and released in the finally block. This
            // covers every early return below.
            await _appImageGetLock.WaitAsync(cancellationToken);
            try
            {
                string cacheFullPath = CachePathGet();
                string imageCacheFullPath = Path.Combine(cacheFullPath, "Image");
                string imageHash = null;

                // If the Image folder does not exist yet, for example on a first run, the hash
                // lookup is skipped and the image is downloaded directly.
                if (Directory.Exists(imageCacheFullPath))
                {
                    imageHash = await ImageHashGetAsync(imageType, imageId, cancellationToken).ConfigureAwait(false);
                    // A null hash means the lookup failed, so the method gives up. An empty hash
                    // means the image does not exist, and that answer is returned without
                    // downloading.
                    if (imageHash == null)
                    {
                        return null;
                    }

                    if (imageHash == string.Empty)
                    {
                        return string.Empty;
                    }
                }

                string imageTypePath = imageType switch
                {
                    ImageType.App => "App",
                    ImageType.AppExe => "AppExe",
                    ImageType.Product => "Product",
                    _ => null
                };

                // Files are named by hash, so an existing file with the expected hash is taken as
                // the current image and no download happens.
                if (!string.IsNullOrEmpty(imageHash))
                {

                    string cachedRealtiveImagePath = Path.Combine("Image", imageTypePath, imageHash);
                    string cachedFullImagePath = Path.Combine(cacheFullPath, cachedRealtiveImagePath);
                    if (File.Exists(cachedFullImagePath))
                    {
                        // ok
                        return cachedRealtiveImagePath;
                    }
                }

                byte[] imageData = null;
                try
                {
                    // The server call starts, then waits for completion. A result that is not a
                    // byte array leaves imageData null, which is treated as a failure below.
                    var op = Dispatcher.CreateSyncOperation(CommandType.UserManagement, UserOperations.ImageGet, imageType, imageId);
                    await op.StartAsync(cancellationToken).ConfigureAwait(false);
                    await op.WaitCompleteAsync(cancellationToken).ConfigureAwait(false);
                    imageData = op.DataObject as byte[];
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Could not obtain image from the server.");
                }

                if (imageData == null)
                {
                    // failed getting image form the server
                    return null;
                }

                if (imageData.Length == 0)
                {
                    //Server doesn't have the image
                    return string.Empty;
                }

                try
                {
                    using var provider = SHA1.Create();
                    // The file name comes from the downloaded bytes themselves, so identical
                    // images share one cache file.
                    imageHash = provider.ComputeHash(imageData).ToHex(true);
                    string realtiveImagePath = Path.Combine("Image", imageTypePath, imageHash);
                    string fullImagePath = Path.Combine(cacheFullPath, realtiveImagePath);

                    try
                    {
                        string destImgDir = Path.Combine(imageCacheFullPath, imageTypePath);
                        // CreateDirectory also creates the missing Image parent folder.
                        if (!Directory.Exists(destImgDir))
                        {
                            Directory.CreateDirectory(destImgDir);
                        }
                        await File.WriteAllBytesAsync(fullImagePath, imageData, cancellationToken).ConfigureAwait(false);
                    }
                    catch (IOException ex)
                    {
                        // The low 16 bits of HResult carry the Win32 error code. On a sharing
                        // violation the exception is swallowed and the path is still returned. Any
                        // other I/O error deletes a possibly partial file and rethrows into the
                        // outer handler, which logs it and ends with null.
                        if ((ex.HResult & 0xFFFF) != 32)
                        {
                            // anything other than ERROR_SHARING_VIOLATION (another process is/was writing to the file)
                            if (File.Exists(fullImagePath))
                            {
                                File.Delete(fullImagePath);
                            }

                            throw;
                        }
                    }

                    return realtiveImagePath;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed storing or calculating image hash.");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _appImageGetLock.Release();
            }

            // Reached only when hashing or storing failed and was logged.
            return null;
        }

        /// <summary>
        /// Uses the default client data path when DataPath is missing or whitespace. For example, a
        /// DataPath of D:\Data gives D:\Data\Cache.
        /// </summary>
        public string CachePathGet()
        {
            string dataPath = Settings?.DataPath;
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                dataPath = EntryPoint.DEFAULT_CLIENT_DATA_PATH;
            }

            return Path.Combine(dataPath, "Cache");
        }

        /// <summary>
        /// Unlike CachePathGet there is no fallback: a missing DataPath or SkinName yields null.
        /// For example, D:\Data with skin Dark gives D:\Data\Skins\Dark.
        /// </summary>
        public string GetCurrentSkinPath()
        {
            string dataPath = Settings?.DataPath;
            if (string.IsNullOrWhiteSpace(dataPath))
            {
                return null;
            }

            string skinName = Settings?.SkinName;
            if (string.IsNullOrWhiteSpace(skinName))
            {
                return null;
            }

            return Path.Combine(dataPath, "Skins", skinName);
        }

        /// <summary>
        /// A skin path is required even when a rotator path is configured. A configured path that
        /// exists wins. Otherwise skin\static\rotator is used if it exists. If neither exists, the
        /// configured value is returned unchanged, which may be null or point to a folder that is
        /// not there.
        /// </summary>
        public string GetCurrentRotatorPath()
        {
            string skinPath = GetCurrentSkinPath();
            if (string.IsNullOrWhiteSpace(skinPath))
            {
                return null;
            }

            // GetService returns null when the options monitor is not registered, and the method
            // then returns null.
            var optionsMonitor = _serviceProvider.GetService<IOptionsMonitor<LoginRotatorOptions>>();
            if (optionsMonitor == null)
            {
                return null;
            }

            string rotatorPath = optionsMonitor.CurrentValue.Path;
            if (!string.IsNullOrWhiteSpace(rotatorPath) && Directory.Exists(rotatorPath))
            {
                rotatorPath = optionsMonitor.CurrentValue.Path;
            }
            else
            {
                // if no static data is provided, check for skin relative path
                string defRotatorPath = Path.Combine(skinPath, "static", "rotator");
                if (Directory.Exists(defRotatorPath))
                {
                    rotatorPath = defRotatorPath;
                }
            }

            return rotatorPath;
        }

        #region Conversion

        /// <summary>
        /// Nullable ReleaseDate, DeveloperId and PublisherId become their type's default when
        /// absent. PublisherName and DeveloperName stay null unless the related entities are
        /// present on the entity.
        /// </summary>
        private ApplicationProfile Convert(Gizmo.DAL.Entities.App entity)
        {
            return new ApplicationProfile()
            {
                ID = entity.Id,
                AddDate = entity.CreatedTime,
                ReleaseDate = entity.ReleaseDate ?? default,
                Version = entity.Version,
                HaltOnError = entity.Options.HasFlag(AppOptionType.HaltOnError),
                AgeRating = entity.AgeRating,
                Category = entity.AppCategoryId,
                Title = entity.Title,
                Description = entity.Description,
                Developer = entity.DeveloperId ?? default,
                Publisher = entity.PublisherId ?? default,
                Guid = entity.Guid,
                PublisherName = entity.Publisher?.Name,
                DeveloperName = entity.Developer?.Name,
            };
        }

        /// <summary>
        /// Caption fills both ExecutableName and the visual caption. The option flags are split
        /// into booleans, and the raw Options value is also copied afterwards.
        /// </summary>
        private Executable Convert(AppExe entity)
        {
            var executable = new Executable()
            {
                ID = entity.Id,
                ExecutableName = entity.Caption,
                ExecutablePath = entity.ExecutablePath,
                Arguments = entity.Arguments,
                WorkingDirectory = entity.WorkingDirectory,
                RunMode = entity.RunMode,
                AutoLaunch = entity.Options.HasFlag(ExecutableOptionType.AutoLaunch),
                KillChildren = entity.Options.HasFlag(ExecutableOptionType.KillChildren),
                MonitorChildren = entity.Options.HasFlag(ExecutableOptionType.MonitorChildren),
                MultiRun = entity.Options.HasFlag(ExecutableOptionType.MultiRun),
                ShellExecute = entity.Options.HasFlag(ExecutableOptionType.ShellExecute),
                Modes = entity.Modes,
                ReservationType = entity.ReservationType,
                VisualOptions = { Accessible = entity.Accessible, Caption = entity.Caption, Description = entity.Description }
            };

            // CD images keep the entity's order. Personal files, deployments, licenses and tasks
            // are sorted by their link's UseOrder, so the client applies them in configured
            // sequence. Each item is built by the matching Convert overload.
            executable.VirtualImages.AddRange(entity.AppExeCdImages.Select(x => Convert(x)));
            executable.PersonalUserFiles.AddRange(entity.PersonalFiles.OrderBy(x => x.UseOrder).Select(x => Convert(x.PersonalFile)));
            executable.DeploymentProfiles.AddRange(entity.Deployments.OrderBy(x => x.UseOrder).Select(x => Convert(x.Deployment)));
            executable.LicenseProfiles.AddRange(entity.Licenses.OrderBy(x => x.UseOrder).Select(x => Convert(x.License)));
            executable.Tasks.AddRange(entity.Tasks.OrderBy(x => x.UseOrder).Select(x => Convert(x)));
            executable.Options = entity.Options;

            return executable;
        }

        /// <summary>
        /// StartImmediately maps to Immediate activation, and every other activation maps to
        /// Executable. Deactivation is always AfterLastClientProcess, whatever the entity holds.
        /// </summary>
        private PersonalUserFile Convert(PersonalFile entity)
        {
            return new PersonalUserFile()
            {
                ID = entity.Id,
                Name = entity.Name,
                SourcePath = entity.Source,
                MaxQuota = entity.MaxQuota,
                CompressionLevel = entity.CompressionLevel,
                CleanUp = entity.Options.HasFlag(PersonalUserFileOptionType.CleanUp),
                ActivationType = entity.Activation == PersonalFileActivationType.StartImmediately ? ActivationType.Immediate : ActivationType.Executable,
                DeactivationType = ActivationType.AfterLastClientProcess,
                IsStorable = entity.Options.HasFlag(PersonalUserFileOptionType.Storable),
                Guid = entity.Guid,
                Type = entity.Type,
                IncludeFiles = entity.IncludeFiles,
                IncludeDirectories = entity.IncludeDirectories,
                IncludeSubDirectories = entity.Options.HasFlag(PersonalUserFileOptionType.IncludeSubfolders),
                ExcludeFiles = entity.ExcludeFiles,
                ExcludeDirectories = entity.ExcludeDirectories,
                VisualOptions =
                {
                    Caption = entity.Caption,
                    Accessible = entity.Accessible
                }
            };

        }

        /// <summary>
        /// A field-for-field copy. The deployment's Options become DeployOptions.
        /// </summary>
        private SharedLib.Deployment.DeploymentProfile Convert(Gizmo.DAL.Entities.Deployment entity)
        {
            return new()
            {
                ComparisonLevel = entity.ComparisonLevel,
                DeployOptions = entity.Options,
                Destination = entity.Destination,
                ExcludeDirectories = entity.ExcludeDirectories,
                ExcludeFiles = entity.ExcludeFiles,
                IncludeDirectories = entity.IncludeDirectories,
                IncludeFiles = entity.IncludeFiles,
                Name = entity.Name,
                Guid = entity.Guid,
                Source = entity.Source,
                ID = entity.Id,
                RegistryString = entity.RegistryString
            };
        }

        /// <summary>
        /// PluginSettings is deserialized only when Settings is present and is null otherwise. Only
        /// enabled license keys are included, each with its value deserialized into a key object.
        /// </summary>
        private LicenseProfile Convert(License entity)
        {
            var license = new LicenseProfile()
            {
                Guid = entity.Guid,
                ID = entity.Id,
                ManagerPlugin = entity.Plugin,
                Name = entity.Name,
                PluginAssembly = entity.Assembly,
                PluginSettings = entity.Settings?.DeSerialize<IPluginSettings>() ?? null
            };

            license.Licenses.AddRange(entity.LicenseKeys.Where(x => x.IsEnabled).Select(
                x => new ApplicationLicense()
                {
                    ID = x.Id,
                    Comment = x.Comment,
                    Guid = x.Guid,
                    Key = x.Value.DeSerialize<IApplicationLicenseKey>()
                }));
            return license;
        }

        /// <summary>
        /// Task-specific fields are filled by the runtime type of TaskBase. A TaskBase matching
        /// none of the cases keeps the default TaskType and only carries ID, name and activation.
        /// </summary>
        private SharedLib.Tasks.Task Convert(AppExeTask entity)
        {
            var task = new SharedLib.Tasks.Task()
            {
                ID = entity.Id,
                TaskName = entity.TaskBase.Name,
                Activation = entity.Activation
            };

            // turn off task
            if (!entity.IsEnabled)
            {
                task.Activation = ActivationType.Disabled;
            }

            switch (entity.TaskBase)
            {
                // For junctions the destination goes in StartInfo.WorkingDirectory and the source
                // in Data. The terminate-on-app-exit flag is carried in CreateNoWindow.
                case TaskJunction junction:
                    task.TaskType = TaskType.Junction;
                    task.StartInfo.WorkingDirectory = junction.DestinationDirectory;
                    task.Data = junction.SourceDirectory;
                    task.StartInfo.CreateNoWindow = junction.Options.HasFlag(TaskJunctionOptionType.TerminatOnAppExit);

                    break;
                case TaskProcess process:
                    task.TaskType = TaskType.Process;
                    task.StartInfo.Arguments = process.Arguments;
                    task.StartInfo.FileName = process.FileName;
                    task.StartInfo.WaitForTermination = process.ProcessOptions.HasFlag(TaskProcessOptionType.WaitForTermination);
                    task.StartInfo.CreateNoWindow = process.ProcessOptions.HasFlag(TaskProcessOptionType.HideWindow);
                    task.StartInfo.Password = process.Password;
                    task.StartInfo.Username = process.Username;
                    task.StartInfo.WorkingDirectory = process.WorkingDirectory;
                    break;
                case TaskScript script:
                    task.TaskType = TaskType.Script;
                    task.ScriptType = script.ScriptType;
                    task.Data = script.Data;
                    task.StartInfo.WaitForTermination = script.ProcessOptions.HasFlag(TaskProcessOptionType.WaitForTermination);
                    task.StartInfo.CreateNoWindow = script.ProcessOptions.HasFlag(TaskProcessOptionType.HideWindow);
                    break;
                // For notifications the title replaces the task name and the message goes in Data.
                // StopOnClose is carried in WaitForTermination.
                case TaskNotification notification:
                    task.TaskType = TaskType.Notification;
                    task.TaskName = notification.Title;
                    task.Data = notification.Message;
                    task.StartInfo.WaitForTermination = notification.NotificationOptions.HasFlag(TaskNotificationOptionType.StopOnClose);
                    break;
            }

            return task;
        }

        /// <summary>
        /// The entity Id is used both for the image and for its mount options.
        /// </summary>
        private CDImage Convert(AppExeCdImage entity)
        {
            var image = new CDImage()
            {
                CDImagePath = entity.Path,
                ID = entity.Id,
                MountOptions = new MountOptions()
                {
                    CheckExitCode = entity.CheckExitCode,
                    ID = entity.Id,
                    MountOptions = entity.MountOptions,
                }
            };

            // DeviceId is stored as text. A null or non-numeric value leaves DeviceID at its
            // default.
            if (int.TryParse(entity.DeviceId, out int deviceId))
            {
                image.MountOptions.DeviceID = deviceId;
            }

            return image;
        }

        #endregion

        #region Logging

        /// <summary>
        /// Information-level entry with no category.
        /// </summary>
        public void LogAdd(String message)
        {
            LogAdd(message, LogCategories.None);
        }

        public void LogAdd(String message, LogCategories category)
        {
            LogAddMessage(message, category, EventTypes.Information);
        }

        /// <summary>
        /// Warning-level entry with no category.
        /// </summary>
        public void LogAddWarning(String message)
        {
            LogAddMessage(message, LogCategories.None, EventTypes.Warning);
        }

        public void LogAddWarning(String message, LogCategories category)
        {
            LogAddMessage(message, category, EventTypes.Warning);
        }

        /// <summary>
        /// Error entry without an exception object.
        /// </summary>
        public void LogAddError(String messgae, LogCategories category)
        {
            LogAddError(messgae, null, category);
        }

        public void LogAddError(String message, Exception ex, LogCategories category = LogCategories.None)
        {
            LogAddMessage(message, category, EventTypes.Error, ex);
        }

        /// <summary>
        /// The timestamp is local time at the call, not at delivery. Sending happens on the thread
        /// pool, so callers never wait on the server. If the dispatcher is invalid when the task
        /// runs, the message is dropped silently. A fault while sending is written to the local
        /// Logger instead.
        /// </summary>
        private void LogAddMessage(String message, LogCategories category, EventTypes type, Exception ex = null)
        {
            LogMessage logMessage = new()
            {
                Time = DateTime.Now,
                Category = category,
                Message = message,
                Type = type,
                Exception = ex
            };

            System.Threading.Tasks.Task.Run(() =>
            {
                if (Dispatcher.IsValid)
                {
                    ISyncOperation operation = Dispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, logMessage);
                    operation.StartEx();
                    operation.WaitCompleteEx();
                }
            }).ContinueWith(task => Logger.LogError(task.Exception, "Failed to log client message."), TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(false);
        }

        #endregion
    }
}
