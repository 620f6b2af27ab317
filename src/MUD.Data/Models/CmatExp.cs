/*
 * Adds no members; carries Cmat's CmatId, Description and Valid.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatExp : Cmat
{
}
