/*
 * Links a string Sn and UfdUuid to virtual VisuIpc and VisuUfd objects, with optional activation
 * and replacement dates and a BiosStr; only UfdUu is declared non-nullable.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class VisuActivation
{
    public string Sn { get; set; } = null!;

    public string? UfdUuid { get; set; } = null!;

    public string? BiosStr { get; set; } = null!;

    public DateTime? DateActivated { get; set; } = null!;

    public DateTime? DateReplaced { get; set; } = null!;

    public virtual VisuIpc? SnNavigation { get; set; } = null!;

    public virtual VisuUfd UfdUu { get; set; } = null!;
}
