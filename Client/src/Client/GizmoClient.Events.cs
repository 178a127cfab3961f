/*
 * Turns server notifications and internal state changes into the client's public events, and keeps
 * a registry of execution contexts keyed by executable id. The Raise methods copy the event
 * delegate, then either call each subscriber on its own and log its exception, or invoke the whole
 * chain once inside a try. The ProcessEventArgs overloads translate server-side argument types
 * (balance, usage session, orders, entity changes, API messages) into client event args, and some
 * of them also start user notifications. Execution contexts live in a lazily created dictionary
 * whose reads and writes take the dictionary's own monitor, while the async methods also serialize
 * on _executionContextLock. GetExecutionContext registers a context, hooks its state-change
 * forwarding and raises a collection Add; DestroyExecutionContext unhooks it, removes it and
 * raises a Remove.
 */
using Gizmo;
using Gizmo.Client;
using Gizmo.DAL;
using Gizmo.DAL.Entities;
using Gizmo.UI.Services;
using Gizmo.Web.Api.Messaging;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SharedLib;
using SharedLib.Applications;
using SharedLib.Commands;
using SharedLib.Configuration;
using SharedLib.Pipe.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Client
{
    [Export(typeof(IClient))]
    [Export(typeof(IProcessMonitor))]
    [Export(typeof(GizmoClient))]
    [Export(typeof(IClinetCompositionService))]
    public sealed partial class GizmoClient : NetLib.NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
    {
        #region Events

        private void RaiseAppPoriflesChange(bool isInitial = false)
        {
            // Copying the event into a local means a subscriber that unsubscribes on another
            // thread cannot null the delegate between the check and the loop.
            var currentHandler = AppProfilesChange;
            if (currentHandler != null)
            {
                var args = new ProfilesChangeEventArgs(isInitial);
                // Calling each delegate from the invocation list on its own means one throwing
                // subscriber is logged and the remaining subscribers still run. A plain Invoke
                // would stop the chain at the first exception.
                foreach (EventHandler<ProfilesChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("AppProfilesChanged handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseSecuirtyPoriflesChanged(bool isInitial = false)
        {
            var currentHandler = SecurityProfilesChange;
            if (currentHandler != null)
            {
                // One args instance is shared by all subscribers, so a handler that changes it
                // affects the handlers after it.
                var args = new ProfilesChangeEventArgs(isInitial);
                foreach (EventHandler<ProfilesChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("SecurityProfilesChanged handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseGroupConfigurationChanged()
        {
            var currentHandler = GroupConfigurationChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<GroupConfigurationChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        // A fresh args object is built for each subscriber here, unlike the other
                        // raisers, which share one instance.
                        handler(this, new GroupConfigurationChangeEventArgs());
                    }
                    catch (Exception ex)
                    {
                        LogAddError("GroupConfigurationChanged handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseUserPasswordChange(string newPassword)
        {
            var currentHandler = UserPasswordChange;
            if (currentHandler != null)
            {
                // Every subscriber receives the new password string in the args.
                var args = new UserPasswordChangeEventArgs(newPassword);
                foreach (EventHandler<UserPasswordChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("UserPasswordChange handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseUserProfileChange(IUserProfile newUserProfile, IUserProfile oldUserProfile)
        {
            var currentHandler = UserProfileChange;
            if (currentHandler != null)
            {
                var args = new UserProfileChangeArgs(newUserProfile, oldUserProfile);
                foreach (EventHandler<UserProfileChangeArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("UserProfileChange handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseLoginStateChange(object sender, UserLoginStateChangeEventArgs args)
        {
            try
            {
                // Invoking the multicast delegate directly means the first handler that throws
                // stops the later handlers. The exception is only logged and does not reach the
                // caller.
                LoginStateChange?.Invoke(sender, args);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Login state change event handler error.");
            }
        }     

        /// <summary>
        /// Raised when <see cref="ExecutionContext"/> is added to internal execution contexts list or removed from it.
        /// </summary>
        private void RaiseContextCollectionChange(object sender, CollectionChangeEventArgs args)
        {
            // GetExecutionContext and DestroyExecutionContext call this while they hold the
            // ExecutionContexts monitor, so subscribers run under that lock.
            var currentHandler = ExecutionContextCollectionChange;
			if (currentHandler != null)
            {
                foreach (EventHandler<CollectionChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(sender, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("ExecutionContextCollectionChange handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }

            }
        }

        /// <summary>
        /// Forwards the <see cref="ExecutionContext.ExecutionStateChaged"/> event to public event handlers assigned to <see cref="ExecutionContextStateChange" />.
        /// </summary>
        private void RaiseContextStateChange(object sender, ExecutionContextStateArgs e)
        {
            var currentHandler = ExecutionContextStateChange;
            // The args are rebuilt from the context's values as the client-level type, so
            // subscribers get the sender of the context event but not its original args object.
            // They are built even when nobody is subscribed.
            var args = new ClientExecutionContextStateArgs(e.ExecutableId, e.NewState, e.OldState, e.StateObject);
            if (currentHandler != null)
            {
                foreach (EventHandler<ClientExecutionContextStateArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(sender, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("ExecutionContextStateChage proxy handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }

            }
        }

        private void RaiseLanguageChange(string settingLanguage, string preferedUILanguage)
        {
            try
            {
                // The whole chain is invoked once, so a throwing handler stops the later ones. The
                // error is only logged.
                LanguageChange?.Invoke(this, new LanguageChangeEventArgs(settingLanguage, preferedUILanguage));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Language change event handler error.");
            }
        }

        internal void RaiseReservationChange()
        {
            try
            {
                // The args carry no data, so subscribers must query the current reservation state
                // themselves.
                var eventArgs = new ReservationChangeEventArgs();
                ReservationChange?.Invoke(this, eventArgs);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Reservation change event handler error.");
            }
        }

        /// <summary>
        /// gracePeriodTime defaults to 0, so leaving the grace period can be raised with just the
        /// flag.
        /// </summary>
        private void RaiseGracePeriodChange(bool isInGracePeriod, int gracePeriodTime = 0)
        {
            var args = new GracePeriodChangeEventArgs()
            {
                IsInGracePeriod = isInGracePeriod,
                GracePeriodTime = gracePeriodTime
            };

            var currentHandler = GracePeriodChange;
            if (currentHandler != null)
            {
                foreach (EventHandler<GracePeriodChangeEventArgs> handler in currentHandler.GetInvocationList())
                {
                    try
                    {
                        handler(this, args);
                    }
                    catch (Exception ex)
                    {
                        LogAddError("GracePeriodChange handler exception occoured.", ex, LogCategories.EXCEPTION);
                    }
                }
            }
        }

        private void RaiseUserLockChange(bool isLocked)
        {
            try
            {
                var eventArgs = new UserLockChangeEventArgs()
                {
                    IsLocked = isLocked
                };
                // The chain is invoked once inside the try, so the first handler that throws ends
                // delivery to the rest.
                UserLockChange?.Invoke(this, eventArgs);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Lock state change event handler error.");
            }
        }

        private void RaiseConnectionStateChnage(ConnectionStateEventArgs args)
        {
            // This raiser has no try/catch, so an exception from a handler reaches the caller,
            // unlike most raisers here.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            ConnectionStateChange?.Invoke(this, args);
        }

        private Task EventNotifyOfAsync(ClientEventTypes type, EventArgs args)
        {
            // The null check runs before the task starts, so a null argument throws to the caller
            // synchronously instead of faulting the task.
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            return Task.Factory.StartNew(() =>
            {
                // When the dispatcher is not valid the work item returns at once and nothing is
                // sent.
                if (!Dispatcher.IsValid)
                {
                    return;
                }

                // The event type and the args go into one object array as the operation's
                // parameters. StartEx followed by WaitCompleteEx blocks the pool thread until the
                // dispatch completes.
                var operation = Dispatcher.CreateSyncOperation(CommandType.EventNotify, new object[] { type, args });
                operation.StartEx();
                operation.WaitCompleteEx();
            }).ContinueWith(t => LogAddError("EventNotifyOfAsync failed.", t.Exception, LogCategories.DISPATCHER), TaskContinuationOptions.OnlyOnFaulted);
        }

        internal void ProcessEventArgs(ServerService.UserBalanceEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // The balance event is raised for every call, including one with a null Balance,
            // before any notification logic runs.
            var eventArgs = new UserBalanceEventArgs(args.UserId, args.Balance);
            UserBalanceChange?.Invoke(this, eventArgs);
            var balance = args.Balance;
            if (balance == null)
            {
                return;
            }

            // The available credited time is divided by 60 to get minutes. The value stays null
            // when AvailableCreditedTime is null.
            var timeLeft = (balance.AvailableCreditedTime / 60);
            // The variable is written before the null check, so a null time clears it to an empty
            // string instead of leaving a stale value.
            Environment.SetEnvironmentVariable("USERMINUTESLEFT", timeLeft?.ToString() ?? string.Empty);
            if (timeLeft == null) { return; }

            int minutesLeft = (int)timeLeft;
            // With zero or negative minutes the method returns without touching any notification
            // flags.
            if (minutesLeft <= 0) { return; }

            if (Settings.TimeNotifications != null && Settings.TimeNotifications.Count > 0)
            {
                // At most one notification is sent per balance update, even when several
                // thresholds are crossed at once. Every crossed threshold is still marked as
                // notified.
                var hasNotified = false;
                // Go thru all activated times input and check if any notificationn should be sent.
                foreach (var notification in Settings.TimeNotifications)
                {
                    var timeleftWarningMinutes = notification.TimeLeftWarning;
                    var notificationType = notification.TimeLeftWarningType;
                    // Entries with warning type None or a non-positive threshold are skipped
                    // entirely and get no tracking flag.
                    if (notificationType != TimeLeftWarningType.None && timeleftWarningMinutes > 0)
                    {
                        // Flags are keyed by threshold minutes, so two settings with the same
                        // threshold share one flag, and the first matching entry decides the
                        // notification type.
                        if (!_userTimeNotifications.ContainsKey(timeleftWarningMinutes))
                        {
                            _userTimeNotifications.Add(timeleftWarningMinutes, false);
                        }
                        // For example, with thresholds 10 and 5 and minutesLeft 8: threshold 10
                        // notifies once and is flagged, and threshold 5 stays unflagged. At
                        // minutesLeft 4, threshold 10 is already flagged, so threshold 5 sends the
                        // notification.
                        if (minutesLeft <= timeleftWarningMinutes)
                        {
                            // Notify only once.
                            if (!_userTimeNotifications[timeleftWarningMinutes])
                            {
                                if (!hasNotified)
                                {
                                    // The notification runs without being awaited; only a fault is
                                    // observed, and it is logged.
                                    NotifyUserTimeAsync(minutesLeft, notificationType).ContinueWith(x => Logger.LogError(x.Exception, "User time notification error."), TaskContinuationOptions.OnlyOnFaulted);
                                    hasNotified = true;
                                }
                                _userTimeNotifications[timeleftWarningMinutes] = true;
                            }
                        }
                        else
                        {
                            // Once time rises above a threshold again, for example after more
                            // credit is added, its flag is cleared so the warning can fire on the
                            // next crossing.
                            _userTimeNotifications[timeleftWarningMinutes] = false;
                        }
                    }
                }
            }
        }

        internal void ProcessEventArgs(UsageSessionChangeEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The server args object is passed through to subscribers unchanged.
            UsageSessionChange?.Invoke(this, args);
        }

        internal void ProcessEventArgs(ServerService.AppRatedEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
        }

        internal void ProcessEventArgs(ServerService.AppStatEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
        }

        internal void ProcessEventArgs(IEntityEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // Type tests run in order and only the first match is handled. Entity types not listed
            // here are accepted silently without raising any event.
            if (args is EntityEventArgs<AppEnterprise> appEnterpriseArgs)
            {
                ProcessClientEvent<AppEnterpriseChangeEventArgs, AppEnterprise>(AppEnterpriseChange, appEnterpriseArgs);
            }
            else if (args is EntityEventArgs<AppCategory> categoryEventArgs)
            {
                ProcessClientEvent<AppCategoryChangeEventArgs, AppCategory>(AppCategoryChange, categoryEventArgs);
            }
            else if (args is EntityEventArgs<HostGroup> groupEventArgs)
            {
                ProcessClientEvent<HostGroupChangeEventArgs, HostGroup>(HostGroupChange, groupEventArgs);
            }
            else if (args is EntityEventArgs<App> appEventArgs)
            {
                ProcessClientEvent<AppChangeEventArgs, App>(AppChange, appEventArgs);
            }
            else if (args is EntityEventArgs<AppExe> appExeEventArgs)
            {
                ProcessClientEvent<AppExeChangeEventArgs, AppExe>(AppExeChange, appExeEventArgs);
            }
            else if (args is EntityEventArgs<Feed> feedEventArgs)
            {
                ProcessClientEvent<FeedChangeEventArgs, Feed>(FeedChange, feedEventArgs);
            }
            else if (args is EntityEventArgs<News> newsEventArgs)
            {
                ProcessClientEvent<NewsChangeEventArgs, News>(NewsChange, newsEventArgs);
            }
            else if (args is EntityEventArgs<AppLink> appLinkEventArgs)
            {
                ProcessClientEvent<AppLinkChangeEventArgs, AppLink>(AppLinkChange, appLinkEventArgs);
            }
            else if (args is EntityEventArgs<PersonalFile> personalFileEventArgs)
            {
                ProcessClientEvent<PersonalFileChangeEventArgs, PersonalFile>(PersonalFileChange, personalFileEventArgs);
            }
        }

        private void ProcessClientEvent<TArgs, TData>(EventHandler<TArgs> clientEvent, EntityEventArgs<TData> dto)
            where TArgs : ModificationEventArgs
            where TData : EntityBase
        {
            // Altered items are read from AddedItems, the same collection used for additions.
            // Event types other than these three raise nothing.
            switch (dto.Type)
            {
                case EntityEventType.ADDED:
                    InvokeClientEvent(ModificationType.Add, clientEvent, dto.AddedItems);
                    break;
                case EntityEventType.ALTERED:
                    InvokeClientEvent(ModificationType.Alter, clientEvent, dto.AddedItems);
                    break;
                case EntityEventType.REMOVED:
                    InvokeClientEvent(ModificationType.Remove, clientEvent, dto.RemovedItems);
                    break;
            }
        }

        private void InvokeClientEvent<TArgs, TData>(ModificationType modificationType, EventHandler<TArgs> clientEvent, IEnumerable<TData> data)
            where TArgs : ModificationEventArgs
             where TData : EntityBase
        {
            // One event is raised per item, carrying only its Id and the modification type. A null
            // collection makes the foreach throw NullReferenceException.
            foreach (var item in data)
            {
                // Activator.CreateInstance needs TArgs to have a constructor taking (Id,
                // ModificationType). If it has none, this fails at runtime with
                // MissingMethodException rather than at compile time.
                clientEvent?.Invoke(this, (TArgs)Activator.CreateInstance(typeof(TArgs), item.Id, modificationType));
            }
        }

        internal void ProcessEventArgs(ServerService.OrderStatusChangeEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
            // The two OrderStatus enums are converted by numeric value, so their members must keep
            // matching values.
            var newStatus = (Gizmo.OrderStatus)args.NewStatus;

            // Raise Event.
            var eventArgs = new OrderStatusChangeEventArgs(args.UserId, args.OrderId, newStatus, args.OldStatus != null ? (Gizmo.OrderStatus)args.OldStatus : null);
            // The status event is raised for every change, before and regardless of any user
            // notification below.
            OrderStatusChange?.Invoke(this, eventArgs);

            // A timeout is notified only when the order was previously started. Rejected and
            // started orders are notified whatever their previous status.
            if (args.NewStatus == SharedLib.OrderStatus.ORDER_TIMEDOUT && args.OldStatus == SharedLib.OrderStatus.ORDERED_STARTED)
            {
                NotifyOrderStatusAsync(SharedLib.OrderStatus.ORDER_TIMEDOUT).ContinueWith(t =>
                {
                }, TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(false);
            }
            else if (args.NewStatus == SharedLib.OrderStatus.ORDERED_REJECTED)
            {
                NotifyOrderStatusAsync(SharedLib.OrderStatus.ORDERED_REJECTED).ContinueWith(t =>
                {
                }, TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(false);
            }
            else if (args.NewStatus == SharedLib.OrderStatus.ORDERED_STARTED)
            {
                NotifyOrderStatusAsync(SharedLib.OrderStatus.ORDERED_STARTED).ContinueWith(t =>
                {
                }, TaskContinuationOptions.OnlyOnFaulted).ConfigureAwait(false);
            }
        }

        internal void ProcessAPIEventMessage(IAPIEventMessage apiEventMessage)
        {
            if (apiEventMessage == null)
            {
                throw new ArgumentNullException(nameof(apiEventMessage));
            }

            // Raise raw message event.
            OnAPIEventMessage?.Invoke(this, apiEventMessage);

            // Filtered events.
            if (apiEventMessage is UserEnabledChangedEventMessage userEnabledChangedMessage && userEnabledChangedMessage.Disabled)
            {
                Current.OnEnterUserBan();
            }
        }

        #endregion

        #region Execution Context Accessor

        /// <summary>
        /// Gets the execution context storage, creating it on first access.
        /// </summary>
        private Dictionary<int, ExecutionContext> ExecutionContexts
        {
            // The getter returns the same instance on every call after the first. The dictionary
            // object itself serves as the monitor that guards context access.
            get
            {
                if (_executionContexts == null)
                {
                    _executionContexts = new Dictionary<int, ExecutionContext>();
                }
                return _executionContexts;
            }
        }

        /// <summary>
        /// The map from int to int is created on first access. IsMarkedPersonalUserFile checks only
        /// its keys.
        /// </summary>
        private Dictionary<int, int> MarkedPersonalUserFiles
        {
            get
            {
                if (_markedPersonalFiles == null)
                {
                    _markedPersonalFiles = new Dictionary<int, int>();
                }
                return _markedPersonalFiles;
            }
        }

        private Dictionary<int, int> MarkedDeployementProfiles
        {
            get
            {
                if (_markedDeployments == null)
                {
                    _markedDeployments = new Dictionary<int, int>();
                }
                return _markedDeployments;
            }
        }
        #endregion

        #region Execution Context

        /// <summary>
        /// This takes only the dictionary monitor, not _executionContextLock, so it can run while
        /// an async operation holds the semaphore.
        /// </summary>
        public bool TryGetExecutionContext(int appExeId, out ExecutionContext cx)
        {
            cx = null;
            lock (ExecutionContexts)
            {
                return ExecutionContexts.TryGetValue(appExeId, out cx);
            }
        }

        public async Task<AsyncContextResult> GetExecutionContextAsync(int appExeId, CancellationToken ct)
        {
            // An already registered context is returned without taking the semaphore.
            if (TryGetExecutionContext(appExeId, out ExecutionContext cx))
            {
                return new AsyncContextResult(cx, true);
            }

            // Fetch from server otherwise.
            await _executionContextLock.WaitAsync(ct);
            try
            {
                // Two callers that both miss the cache each fetch the graph in turn.
                // GetExecutionContext then returns the already registered context to the second
                // caller instead of creating a duplicate.
                var appExeProfile = await AppExeExecutionGraphGetAsync(appExeId);
                SharedLib.Applications.Executable executable = Convert(appExeProfile);
                SharedLib.Applications.ApplicationProfile application = Convert(appExeProfile.App);
                var ctx = GetExecutionContext(executable, application);
                // A fetch or conversion failure is logged and reported as (null, false) instead of
                // being thrown.
                return new AsyncContextResult(ctx, ctx != null);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error getting execution context.");
                return new AsyncContextResult(null, false);
            }
            finally
            {
                _executionContextLock.Release();
            }
        }

        /// <summary>
        /// Gets the execution context for the specified executable, creating and registering it if none exists yet.
        /// </summary>
        public ExecutionContext GetExecutionContext(SharedLib.Applications.Executable executable, SharedLib.Applications.ApplicationProfile application)
        {
            // Null profiles throw NullReferenceException, not ArgumentNullException, so callers
            // catching the latter will not see these.
            if (executable == null)
            {
                throw new NullReferenceException($"Executable profile may not be null.");
            }
            if (application == null)
            {
                throw new NullReferenceException($"Application profile may not be null.");
            }

            ExecutionContext ctx = null;
            lock (ExecutionContexts)
            {
                // Lookup is by executable ID only. An existing context is returned even if a
                // different application profile is passed.
                if (ExecutionContexts.ContainsKey(executable.ID))
                {
                    ctx = ExecutionContexts[executable.ID];
                }
                else
                {
                    ctx = new ExecutionContext(executable, application, this, _localizationService)
                    {
                    };
                    // The state handler is attached before the context is added and published, so
                    // subscribers never see a registered context whose state changes are not
                    // forwarded.
                    ctx.ExecutionStateChaged += RaiseContextStateChange;
                    ExecutionContexts.Add(executable.ID, ctx);
                    // The Add event is raised inside the lock, so its handlers run while the
                    // registry is locked.
                    RaiseContextCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, ctx));
                }
            }

            return ctx;
        }

        /// <summary>
        /// Destroys or releases the <see cref="ExecutionContext"/> for the specified <see cref="SharedLib.Applications.Executable"/> and removes it.
        /// </summary>
        public void DestroyExecutionContext(int exeId, bool release = false, int waitFinalizeTime = 0)
        {
            TraceWrite("Entering DestroyExecutionContext");
            lock (ExecutionContexts)
            {
                TraceWrite("Entered DestroyExecutionContext");
                if (ExecutionContexts.TryGetValue(exeId, out ExecutionContext ctx))
                {
                    TraceWrite("Execution context found, exe name : " + (ctx.Executable?.ExecutableName ?? "Unknown"));
                    try
                    {
                        // The release flag chooses Release instead of Destroy. The IsReleased and
                        // IsDestroyed checks skip a second call on a context already in that
                        // state.
                        if (release)
                        {
                            if (!ctx.IsReleased)
                            {
                                TraceWrite($"Releasing execution context, exe id : {exeId}");
                                ctx.Release();
                                TraceWrite($"Released execution context, exe id : {exeId}");
                            }
                            else
                            {
                                TraceWrite($"Execution context already released, exe id : {exeId}");
                            }
                        }
                        else
                        {
                            if (!ctx.IsDestroyed)
                            {
                                TraceWrite($"Destroying execution context, exe id : {exeId}");
                                ctx.Destroy();
                                TraceWrite($"Destroyed execution context, exe id : {exeId}");
                            }
                            else
                            {
                                TraceWrite($"Execution context already destroyed, exe id : {exeId}");
                            }
                        }
                        // The state handler is detached before removal, so the removed context no
                        // longer raises client state events.
                        ctx.ExecutionStateChaged -= RaiseContextStateChange;

                        TraceWrite($"Removing execution context, exe id : {exeId}");
                        // If Release or Destroy throws, the catch skips the unhook, the removal
                        // and the Remove event. The context stays registered, and a later call
                        // retries it.
                        ExecutionContexts.Remove(exeId);
                        TraceWrite($"Removed execution context, exe id : {exeId}");
                        TraceWrite($"Raising execution context event, exe id : {exeId}");
                        RaiseContextCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, ctx));
                        TraceWrite($"Raised execution context event, exe id : {exeId}");
                    }
                    catch (Exception ex)
                    {
                        LogAddError("Context destruction failed.", ex, LogCategories.EXECUTION);
                    }
                }
                else
                {
                    TraceWrite($"Execution context not found, exe id : {exeId}");
                }
            }
        }

        public void DestroyContexts(bool release = false, int waitFinalizeTime = 0)
        {
            TraceWrite("Entering DestroyContexts");
            lock (ExecutionContexts)
            {
                TraceWrite("Entered DestroyContexts");
                // Keys are copied to an array because DestroyExecutionContext removes entries, and
                // enumerating the live key collection while removing would throw. Its nested lock
                // on the same dictionary succeeds because monitors are re-entrant.
                foreach (var id in ExecutionContexts.Keys.ToArray())
                {
                    DestroyExecutionContext(id, release, waitFinalizeTime);
                }
            }
            TraceWrite("Exiting DestroyContexts");
        }

        /// <summary>
        /// Forcibly kills all <see cref="ExecutionContext"/> objects that do not support custom user time spending calculation.
        /// </summary>
        public async Task ExecutionContextKillNonLimitedAsync(CancellationToken cancellationToken = default)
        {
            await _executionContextLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // The contexts are copied under the ExecutionContexts monitor that writers take.
                ICollection<ExecutionContext> contexts;
                // Only the copy is made under the monitor, so Abort and Kill run without holding
                // the dictionary lock.
                lock (ExecutionContexts)
                {
                    contexts = ExecutionContexts.Values.ToList();
                }
                // Contexts whose executable has the TimeBasedCost option are left running; all
                // others are aborted and killed.
                foreach (var item in contexts?.Where(context => !context.Executable.Options.HasFlag(ExecutableOptionType.TimeBasedCost)).ToList() ?? Enumerable.Empty<ExecutionContext>())
                {
                    try
                    {
                        // A cancellation thrown here passes the catch below, ending the loop and
                        // reaching the caller.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Abort(true) is skipped for a context already aborting, and an
                        // ArgumentException from it is ignored so Kill still runs.
                        try { if (!item.IsAborting) item.Abort(true); } catch (ArgumentException) { }
                        item.Kill();
                        continue;
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // A failure on one context is logged and the loop moves on to the next
                        // context.
                        Logger.LogError(ex, "Error killing execution context.");
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                _executionContextLock.Release();
            }
        }

        /// <summary>
        /// Gets active executable count.
        /// </summary>
        public async Task<int> ExecutionContextActiveCountGetAsync(int callingExecutableId, CancellationToken ct = default)
        {
            var activeList = new List<int>();
            var removeList = new List<int>();
            await _executionContextLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // This reads the dictionary under the ExecutionContexts monitor that
                // GetExecutionContext and DestroyExecutionContext take.
                lock (ExecutionContexts)
                {
                    var keys = _executionContexts?.Keys;
                    if (keys != null)
                    {
                        foreach (var key in keys)
                        {
                            if (_executionContexts.TryGetValue(key, out var context))
                            {
                                // A context counts as active only if it has started and has not
                                // ended. Ended or never-started contexts are collected for
                                // removal.
                                if (context.IsEnded || !context.IsStarted)
                                {
                                    removeList.Add(key);
                                }
                                else
                                {
                                    activeList.Add(key);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _executionContextLock.Release();
            }

            // The removal list is handed to RemoveExecutionContextList after the semaphore is
            // released.
            RemoveExecutionContextList(removeList, ct);

            // The caller's own executable is excluded from the count. For example, active ids {5,
            // 7} with callingExecutableId 5 give 1.
            return activeList.Count(x => x != callingExecutableId);
        }
        #endregion

        internal bool IsMarkedPersonalUserFile(int profileId)
        {
            // The lock uses the dictionary instance as its monitor, which the lazy property
            // creates on first use. Only key presence matters; the stored value is not read.
            lock (MarkedPersonalUserFiles)
            {
                return MarkedPersonalUserFiles.Keys.Contains(profileId);
            }
        }
    }
}
