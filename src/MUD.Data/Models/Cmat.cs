/*
 * Shared base of every Cmat class: a required CmatId, an optional description and a Valid flag.
 */
#nullable enable


namespace MUD.Data.Models;

public class Cmat : Validation
{
    public string CmatId { get; set; } = null!;

    public string? Description { get; set; }
}
