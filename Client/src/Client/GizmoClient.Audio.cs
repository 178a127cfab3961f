using CoreAudioApi;
using Gizmo.DAL.Entities;
using MessagePack;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
namespace Client;
/// <summary>
/// Gizmo Client class.
/// </summary>
public sealed partial class GizmoClient : NetworkBase, IClient, IProcessMonitor, IClinetCompositionService, IGizmoClient, IImageService
{
    /// <summary>
    /// The user time notice last shown, which the audible notice speaks.
    /// </summary>
    private string _notificationMessage;

    private const int VOLUME_FADE_STEP_SPAN = 50;

    /// <summary>
    /// Reads an executable with its app and everything it needs to run from the server.
    /// </summary>
    private async Task<AppExe> AppExeExecutionGraphGetAsync(int appExeId, CancellationToken cancellationToken = default)
    {
        Dispatcher.ThrowIfInvalidDispatcher();
        byte[] data = MessagePackSerializer.Serialize(appExeId, cancellationToken: cancellationToken);
        ISyncOperation op = Dispatcher.CreateSyncOperation(CommandType.ApplicationManagement, ApplicationManagement.AppExeExecutionGraphGet, data);

        await op.StartAsync(cancellationToken);
        await op.WaitCompleteAsync(cancellationToken);
        return op.GetMessagePackResult<AppExe>();
    }

    /// <summary>
    /// Destroys and removes the execution contexts of the specified executables.
    /// </summary>
    private void RemoveExecutionContextList(IEnumerable<int> exeIds, CancellationToken ct)
    {
        foreach (var exeId in exeIds)
        {
            ct.ThrowIfCancellationRequested();
            DestroyExecutionContext(exeId);
        }
    }

    /// <summary>
    /// Plays a wav file of the system's Media folder; "*" plays the spoken user time notice.
    /// </summary>
    private Task RunSystemWavFileAsync(string fileName)
    {
        if (fileName == "*")
            return DoAudibleUserTimeNoficiationAsync(CancellationToken.None);

        return Task.Run(() =>
        {
            using var player = new SoundPlayer(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media", fileName));
            player.PlaySync();
        });
    }

    private IEnumerable<AudioSession> GetAudioSessions()
        => AudioSessionEnumerator.GetSessions();

    /// <summary>
    /// Sets the volume of the process's audio sessions.
    /// </summary>
    private void VolumeSetLevel(uint processId, float level)
    {
        foreach (var session in GetAudioSessions().Where(x => x.ProcessId == processId))
        {
            session.Volume = level;
        }
    }

    /// <summary>
    /// Moves the volume of the process's audio sessions to the level, by step at a time.
    /// </summary>
    private async Task VolumeFade(uint processId, float level, float step)
    {
        foreach (var session in GetAudioSessions().Where(x => x.ProcessId == processId))
        {
            var volume = session.Volume.GetValueOrDefault();
            while (volume != level)
            {
                volume = volume < level ? Math.Min(volume + step, level) : Math.Max(volume - step, level);
                session.Volume = volume;
                await Task.Delay(VOLUME_FADE_STEP_SPAN);
            }
        }
    }
}
