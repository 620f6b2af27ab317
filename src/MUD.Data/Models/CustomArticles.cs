/*
 * Validated custom article with a required article number; the customer, description and release
 * date may all be null.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class CustomArticles : Validation
{
    public string ArticleNum { get; set; } = null!;

    public string? Artcustomer { get; set; } = null!;

    public string? Description { get; set; } = null!;

    public DateTime? ReleaseDate { get; set; } = null!;
}
