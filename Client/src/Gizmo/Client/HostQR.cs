/*
 * Holds init-only identifiers for one host, with optional group, location and store values and a
 * guid that defaults to empty.
 */
using System;

namespace Gizmo.Client;

public sealed class HostQR
{
    public int Number { get; init; }
    public int HostId { get; init; }
    public int? HostGroupId { get; init; }
    public string HostGuid { get; init; } = String.Empty;
    public string? LocationId { get; init; }
    public string? StoreId { get; init; }
}
