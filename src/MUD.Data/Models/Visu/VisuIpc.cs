/*
 * Required Sn, a non-nullable MfgDate defaulting to DateTime.MinValue, and optional VisuHmiCode
 * and OriginalBiosStr.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class VisuIpc
{
    public string Sn { get; set; } = null!;

    public string? VisuHmiCode { get; set; } = null!;

    public DateTime MfgDate { get; set; }

    public string? OriginalBiosStr { get; set; } = null!;
}
