using CoreAudioApi;
using Gizmo.Client;
using Microsoft.Extensions.Logging;
using NetLib;
using SharedLib;
using System;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Win32API.Helpers;
using Windows.Media.SpeechSynthesis;
namespace Client;
/// <summary>
/// Gizmo Client class.
/// </summary>
public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
{
    /// <summary>
    /// Get shell windows handle.
    /// </summary>
    public IntPtr ShellWindowHandle
        => this._shellWindowHandle;
    /// <summary>
    /// Calculate executing programs count.
    /// </summary>
    /// <param name="ct">
    /// Cancellation token.
    /// </param>
    /// <returns>
    /// Returns tasks;
    /// Task result contains executing program count.
    /// </returns>
    public async Task<int> GetOpenedProgramsCountAsync(int callingExecutableId, CancellationToken ct)
    {
        // The lock is always released in finally, even when counting throws; a cancelled wait
        // throws before the lock is taken.
        await this._executionContextLock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            bool isNotCallingExecutable(ExecutionContext context)
                => context.Executable.ID != callingExecutableId;

            // A null context map counts as zero programs. The map is read under the
            // ExecutionContexts monitor that writers take.
            int result;
            lock (ExecutionContexts)
            {
                result = this._executionContexts?
                    .Values
                    .Where(isNotCallingExecutable)
                    .Where(static cx => cx.Executable.Options.HasFlag(ExecutableOptionType.TransferChargingStateControl) is false && (cx.IsAlive || cx.IsExecuting))
                    .Count() ?? 0;
            }

            return result;
        }
        finally
        {
            this._executionContextLock.Release();
        }
    }
    /// <summary>
    /// Set shell window coverage over screen.
    /// </summary>
    /// <param name="enterOptions">
    /// Option to pass when bringing shell window into full screen mode.
    /// Shell is how Host "contuoller panel" is showed.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token.
    /// </param>
    public async Task<FullScreenEnterResult> BringShellIntoFullScreenModeAsync(FullScreenEnterOptions? enterOptions, CancellationToken cancellationToken)
    {
        // With no logged-in user nothing is changed and the default result is returned.
        if (this.IsUserLoggedIn is false) { return FullScreenEnterResult.Default; }

        enterOptions ??= FullScreenEnterOptions.Default;

        try
        {
            // Waits for shell init with a timeout; on timeout the exception is logged and the
            // window is left as it is.
            await this._shellSourceInitTask.Task.WaitAsync(this._webViewInitWaitTimeout, cancellationToken).ConfigureAwait(false);
            if (this.ShellWindowHandle == IntPtr.Zero) { return FullScreenEnterResult.Default; }
            // Full screen covers the whole primary screen bounds, including the taskbar; exit
            // below uses the working area instead.
            WindowHelper.FitToBounds(this.ShellWindowHandle, System.Windows.Forms.Screen.PrimaryScreen.Bounds);
            if (enterOptions.TopMost) { WindowHelper.MakeTopMost(this.ShellWindowHandle); }
            WindowHelper.BringInFront(this.ShellWindowHandle);
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception exception)
        {
            this.Logger.LogError(exception, "Failed to bring shell window into full screen mode.");
        }

        return FullScreenEnterResult.Default;
    }
    /// <summary>
    /// Exit full shell window from full screen mode.
    /// </summary>
    /// <param name="exitOptions">
    /// Options to pass when exiting shell window from full screen mode.
    /// Shell is how Host "controller panel" is showed.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token.
    /// </param>
    public async Task<FullScreenExitResult> ExitShellFromFullScreenModeAsync(FullScreenExitOptions? exitOptions, CancellationToken cancellationToken)
    {
        if (this.IsUserLoggedIn is false) { return FullScreenExitResult.Default; }
        exitOptions ??= FullScreenExitOptions.Default;
        try
        {
            await this._shellSourceInitTask.Task.WaitAsync(this._webViewInitWaitTimeout, cancellationToken).ConfigureAwait(false);
            if (this.ShellWindowHandle == IntPtr.Zero) { return FullScreenExitResult.Default; }
            WindowHelper.FitToBounds(this.ShellWindowHandle, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);
            // A handle value of 1 is passed as the window to place the shell in front of.
            WindowHelper.BringInFrontOf(this.ShellWindowHandle, new IntPtr(1));
        }
        catch (Exception exception)
        {
            this.Logger.LogError(exception, "Failed to exit shell window full screen mode.");
        }
        return FullScreenExitResult.Default;
    }
    /// <summary>
    /// Announce user time audibly.
    /// </summary>
    private async Task DoAudibleUserTimeNoficiationAsync(CancellationToken ct)
    {
        // Only sessions that are actually audible are faded: a real process, active, not muted and
        // with volume above zero. The list is kept so the same sessions can be restored
        // afterwards.
        var audioSessions = this.GetAudioSessions()
            .Where(x =>
                x.ProcessId != default &&
                x.State == AudioSessionState.AudioSessionStateActive &&
                x.IsMuted == false &&
                x.Volume > 0f)
            .ToList();

        foreach (var session in audioSessions)
        {
            await this.VolumeFade(session.ProcessId, 0f, 10f);
        }

        try
        {
            using var synth = new SpeechSynthesizer();

            using var stream = await synth.SynthesizeTextToStreamAsync(this._notificationMessage);
            var bytes = new byte[stream.Size];
            var buffer = bytes.AsBuffer();
            // The synthesized stream is read in full into memory because SoundPlayer needs a
            // seekable .NET stream holding the complete WAV data.
            await stream.ReadAsync(buffer, (uint)stream.Size, Windows.Storage.Streams.InputStreamOptions.None);

            using var ms = new MemoryStream(bytes);
            using var player = new SoundPlayer(ms);
            // The client's own session is set to full level so the notice is heard while the
            // others are faded to zero.
            this.VolumeSetLevel(Win32API.Modules.Kernel32.GetCurrentProcessId(), 100f);
            // PlaySync blocks this thread until the whole notice has played, so the restore below
            // starts only after speech ends.
            player.PlaySync();
        }
        catch (Exception exception)
        {
            this.Logger.LogError(exception, "Audible user time noficiation error.");
        }

        // A fixed pause follows playback before other sounds come back.
        await Task.Delay(WINDOW_POSTION_LOCK_WAIT_SPAN);

        foreach (var session in audioSessions)
        {
            // Each session goes back to the volume captured before the fade; a session whose
            // volume is null is restored to 0.
            await this.VolumeFade(session.ProcessId, session.Volume.GetValueOrDefault(), 10f);
        }
    }
}
