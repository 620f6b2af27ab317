/*
 * Generic set of Details entries of type T keyed by TKey, labelled by a byte hash that only
 * derived classes can assign, plus a freely settable string form of it.
 */
#nullable enable

using System.Collections.Generic;

namespace MUD.Data.Models;

public class ConfigurationInfo<T, TKey>
{
    public byte[]? Hash { get; protected set; } = null!;

    public string HashString { get; set; } = null!;

    public List<ConfigurationInfoDetail<T, TKey>>? Details { get; set; }
}
