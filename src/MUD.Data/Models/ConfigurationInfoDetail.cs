/*
 * One entry inside a ConfigurationInfo, holding its own int Id, the parent's byte key and parent
 * object, and the detail item together with its TKey key.
 */
#nullable enable


namespace MUD.Data.Models;

public class ConfigurationInfoDetail<T, TKey>
{
    public int Id { get; set; }

    public byte[]? ConfigurationId { get; set; } = null!;

    public ConfigurationInfo<T, TKey> Configuration { get; set; } = null!;

    public TKey? DetailId { get; set; } = default!;

    public T Detail { get; set; } = default!;
}
