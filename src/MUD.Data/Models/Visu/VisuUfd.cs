/*
 * Record identified by a required Uuid string, with an int Quantity that defaults to zero and
 * optional MfgLocation, MfgDate, ToolVersion and VisuOrderKey.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class VisuUfd
{
    public string Uuid { get; set; } = null!;

    public int Quantity { get; set; }

    public string? MfgLocation { get; set; } = null!;

    public DateTime? MfgDate { get; set; } = null!;

    public string? ToolVersion { get; set; } = null!;

    public string? VisuOrderKey { get; set; } = null!;
}
