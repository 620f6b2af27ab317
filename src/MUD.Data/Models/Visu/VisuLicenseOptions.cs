/*
 * License option with an int OptionId and a string Id, linked to a VisuCmatFeature through
 * CmatFeatureId and an object. BiosStr is required, OrderKeyIndex is optional, and Active defaults
 * to false.
 */
#nullable enable


namespace MUD.Data.Models;

public class VisuLicenseOptions
{
    public int OptionId { get; set; }

    public string Id { get; set; } = null!;

    public string? CmatFeatureId { get; set; } = null!;

    public VisuCmatFeature? CmatFeature { get; set; } = null!;

    public string? CmatOption { get; set; } = null!;

    public string? Description { get; set; } = null!;

    public bool Active { get; set; }

    public string BiosStr { get; set; } = null!;

    public string? UpgradeTarget { get; set; } = null!;

    public int? OrderKeyIndex { get; set; } = null!;
}
