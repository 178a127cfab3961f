using CyClone.Core;
using Gizmo.UI.Services;
using SharedLib;
using SharedLib.Applications;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Client;

/// <summary>
/// The states an execution context reports, as the new and old state of <see cref="ExecutionContextStateArgs"/>.
/// </summary>
public enum ContextExecutionState
{
    None,
    Deploying,
    Starting,
    Running,
    Exited,
    Aborting,
    Aborted,
    Failed,
    Released,
    Destroyed,
}

/// <summary>
/// Runs one executable of an application: deploys its files, starts its process and follows the process until it ends.
/// </summary>
public class ExecutionContext : Gizmo.Client.IAppExeExecutionContext
{
    private readonly ApplicationProfile _application;
    private readonly GizmoClient _client;
    private readonly ILocalizationService _localizationService;
    private readonly object _stateLock = new();
    private ContextExecutionState _state;
    private CancellationTokenSource _executionSource;
    private Task _executionTask = Task.CompletedTask;
    private Process _process;

    public ExecutionContext(Executable executable, ApplicationProfile application, GizmoClient client, ILocalizationService localizationService)
    {
        Executable = executable;
        _application = application;
        _client = client;
        _localizationService = localizationService;
    }

    /// <summary>
    /// Raised on each state change; a deployment reports an <see cref="ExecutionContextSyncInfo"/>, a started process
    /// its id, an ended one its exit code and a failure its message as the state object.
    /// </summary>
    public event EventHandler<ExecutionContextStateArgs> ExecutionStateChaged;

    public Executable Executable { get; }

    public bool IsStarted => _state != ContextExecutionState.None;

    /// <summary>
    /// Deploying or starting; the process does not run yet.
    /// </summary>
    public bool IsExecuting => _state is ContextExecutionState.Deploying or ContextExecutionState.Starting;

    public bool IsAlive => _state == ContextExecutionState.Running;

    public bool IsEnded => _state is ContextExecutionState.Exited or ContextExecutionState.Aborted or ContextExecutionState.Failed;

    public bool IsAborting => _state == ContextExecutionState.Aborting;

    public bool IsReleased => _state == ContextExecutionState.Released;

    public bool IsDestroyed => _state == ContextExecutionState.Destroyed;

    /// <summary>
    /// Deploys and starts the executable. A running process is started again only for a multi run executable.
    /// </summary>
    public Task ExecuteAsync(CancellationToken cancellationToken = default)
    {
        lock (_stateLock)
        {
            if (!_executionTask.IsCompleted || IsReleased || IsDestroyed || (IsAlive && !Executable.MultiRun))
                return _executionTask;

            _executionSource?.Dispose();
            _executionSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = _executionSource.Token;
            _executionTask = Task.Run(() => ExecuteCoreAsync(token));
            return _executionTask;
        }
    }

    /// <summary>
    /// Stops a deployment or start in progress; with wait, returns once it has stopped.
    /// </summary>
    public void Abort(bool wait)
    {
        var executionTask = _executionTask;
        if (!IsExecuting)
            return;

        SetState(ContextExecutionState.Aborting);
        _executionSource.Cancel();
        if (wait)
            executionTask.Wait();
    }

    /// <summary>
    /// Ends the running process, and its children where the executable says so.
    /// </summary>
    public void Kill()
    {
        var process = _process;
        if (IsAlive)
            process.Kill(Executable.KillChildren);
    }

    /// <summary>
    /// Lets the context go and leaves its process running.
    /// </summary>
    public void Release()
    {
        Abort(true);
        SetState(ContextExecutionState.Released);
        _process?.Dispose();
    }

    /// <summary>
    /// Ends what the context runs and lets it go.
    /// </summary>
    public void Destroy()
    {
        Abort(true);
        Kill();
        SetState(ContextExecutionState.Destroyed);
        _process?.Dispose();
        _executionSource?.Dispose();
    }

    private async Task ExecuteCoreAsync(CancellationToken ct)
    {
        try
        {
            foreach (var profile in Executable.DeploymentProfiles)
            {
                ct.ThrowIfCancellationRequested();
                var syncer = new cyStructureSync(Expand(profile.Source), Expand(profile.Destination));
                SetState(ContextExecutionState.Deploying, new ExecutionContextSyncInfo(syncer, profile));
                await Task.Run(() => syncer.Sync(ct), ct);
            }

            ct.ThrowIfCancellationRequested();
            SetState(ContextExecutionState.Starting);
            ProcessTasks(false);
            var path = Expand(Executable.ExecutablePath);
            var process = new Process
            {
                StartInfo = new ProcessStartInfo(path, Expand(Executable.Arguments))
                {
                    // With no working directory the process starts in its own folder.
                    WorkingDirectory = string.IsNullOrWhiteSpace(Executable.WorkingDirectory) ? Path.GetDirectoryName(path) : Expand(Executable.WorkingDirectory),
                    UseShellExecute = Executable.ShellExecute,
                    // The run mode is the window style the process starts with (normal, hidden, minimized, maximized).
                    WindowStyle = (ProcessWindowStyle)Executable.RunMode,
                }
            };

            // A shell execute that hands the file to a process already running starts none to follow.
            if (!process.Start())
            {
                SetState(ContextExecutionState.Exited);
                return;
            }

            _process = process;
            SetState(ContextExecutionState.Running, process.Id);
            _ = process.WaitForExitAsync().ContinueWith(_ => OnProcessExited(process));
        }
        catch (OperationCanceledException)
        {
            SetState(ContextExecutionState.Aborted);
        }
        catch (Exception ex)
        {
            _client.LogAddError($"Execution of {Executable.ExecutableName} failed.", ex, LogCategories.EXECUTION);
            SetState(ContextExecutionState.Failed, _localizationService.GetString("GIZ_EXECUTION_FAILED", ex.Message));
        }
    }

    private void OnProcessExited(Process process)
    {
        // A released or destroyed context, or a process a later run replaced, reports nothing.
        if (process == _process && IsAlive)
        {
            ProcessTasks(true);
            SetState(ContextExecutionState.Exited, process.ExitCode);
        }
    }

    /// <summary>
    /// Runs the executable's own tasks before its process starts, or terminates them once it has ended; a failing task
    /// is logged and the launch goes on.
    /// </summary>
    private void ProcessTasks(bool terminate)
    {
        foreach (var task in Executable.Tasks.Where(t => t.ActivationType == ActivationType.Executable))
        {
            try
            {
                if (terminate)
                    task.Terminate();
                else
                    task.Execute();
            }
            catch (Exception ex)
            {
                _client.LogAddError($"Task {task.TaskName} {(terminate ? "termination" : "execution")} failed. Executable {Executable.ExecutableName}", ex, LogCategories.Task);
            }
        }
    }

    private void SetState(ContextExecutionState state, object stateObject = null)
    {
        ContextExecutionState oldState;
        lock (_stateLock)
        {
            oldState = _state;
            _state = state;
        }
        ExecutionStateChaged?.Invoke(this, new ExecutionContextStateArgs(Executable.ID, (int)state, (int)oldState, stateObject));
    }

    /// <summary>
    /// Fills in the app's names and the environment variables, as AppExePathGetAsync does.
    /// </summary>
    private string Expand(string value)
    {
        value = (value ?? string.Empty)
            .Replace("%ENTRYPUBLISHER%", _application.PublisherName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("%ENTRYDEVELOPER%", _application.DeveloperName ?? string.Empty, StringComparison.InvariantCultureIgnoreCase)
            .Replace("%ENTRYTITLE%", _application.Title ?? string.Empty, StringComparison.InvariantCultureIgnoreCase);
        return Environment.ExpandEnvironmentVariables(value);
    }
}
