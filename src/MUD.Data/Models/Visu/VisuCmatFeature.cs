/*
 * Feature entry with a required string Id and an optional description.
 */
#nullable enable


namespace MUD.Data.Models;

public class VisuCmatFeature
{
    public string Id { get; set; } = null!;

    public string? Description { get; set; } = null!;
}
