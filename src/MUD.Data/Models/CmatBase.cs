/*
 * Adds to Cmat an optional BaseId string and an optional related object of type T.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatBase<T> : Cmat
{
    public string? BaseId { get; set; }

    public T? Base { get; set; }
}
