/*
 * Pairs a syncer with a deployment profile and reports the syncer's progress counters, reading
 * them afresh on each access.
 */
using CyClone.Core;
using SharedLib;
using SharedLib.Applications;
using System;

namespace Client
{
    public class ExecutionContextSyncInfo : IExecutionContextSyncInfo, Gizmo.Client.IAppExecutionContextSyncInfo
    {
        IDeploymentProfile profile;
        IcySync syncer;

        public ExecutionContextSyncInfo(IcySync syncer, IDeploymentProfile profile)
        {
            Syncer = syncer ?? throw new ArgumentNullException(nameof(syncer));
            Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        }

        public IcySync Syncer { get => syncer; protected set => syncer = value; }
        public IDeploymentProfile Profile { get => profile; protected set => profile = value; }
        /// <summary>
        /// Falls back to 0 if a subclass sets Syncer to null.
        /// </summary>
        public long TotalWritten => Syncer?.TotalWritten ?? 0;
        /// <summary>
        /// Yields 0 unless the syncer is a cyStructureSync, so other IcySync types report no total.
        /// </summary>
        public long Total => (Syncer as cyStructureSync)?.Total ?? 0;
    }
}
