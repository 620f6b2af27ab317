/*
 * Adds no members beyond Cmat's CmatId, Description and Valid.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatNvRam : Cmat
{
}
