/*
 * Adds no members; holds only what Cmat provides.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatDisc : Cmat
{
}
