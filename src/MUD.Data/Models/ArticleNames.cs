/*
 * Article record pairing a required article number with an optional description and a Valid flag.
 */
#nullable enable


namespace MUD.Data.Models;

public class ArticleNames : Validation
{
    public string ArticleNumber { get; set; } = null!;

    public string? Description { get; set; }
}
