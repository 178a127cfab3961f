/*
 * Dispatches messages through MessageDispatcherBase using a fixed set of command and operation
 * parsers registered at construction. Resetting also returns the protocol version and compression
 * level to zero.
 */
using CoreLib;
using CoreLib.Commanding;
using CyClone.Commanding;
using CyClone.Core;
using Gizmo.Client;
using Client.Parsers;
using Gizmo.Client.UI.ViewModels;
using SharedLib;
using SharedLib.Dispatcher;
using SharedLib.Operations;
using System.Net.Http;

namespace Client;

public class ClientDispatcher : MessageDispatcherBase, IMessageDispatcher, IBufferManager
{
    /// <summary>
    /// Both base flags are false, and the parser list is filled once here, in the order shown.
    /// </summary>
    public ClientDispatcher() : base(false, false)
    {
        this.Parsers.Add(new BenchmarkParser());
        this.Parsers.Add(new cyCommandParser());
        this.Parsers.Add(new VFSCommandParser());
        this.Parsers.Add(new ProcessOperationParser());
        this.Parsers.Add(new ImagingOperationsParser());
        this.Parsers.Add(new ApplicationCommandParser());
        this.Parsers.Add(new ClientModuleManagementCommandParser());
        this.Parsers.Add(new ClientSettingsCommandParser());
        this.Parsers.Add(new ClientSystemManagementCommandParser());
        this.Parsers.Add(new ClientSystemMonitoringCommandParser());
        this.Parsers.Add(new PowerManagementCommandParser());
        this.Parsers.Add(new SecurityCommandParser());
        this.Parsers.Add(new ClientOperationsCommandParser());
        this.Parsers.Add(new TaskOperationParser());
        this.Parsers.Add(new ServiceToClientCommandParser());
    }

    protected override void OnReset(SharedLib.Commands.OperationState state)
    {
        // The base reset runs first, then ProtocolVersion and CompressionLevel are set to 0, so
        // values from before the reset do not carry over.
        base.OnReset(state);
        this.ProtocolVersion = 0;
        this.CompressionLevel = 0;
    }
}
