/*
 * Adds no members; everything it holds is inherited from Cmat.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatSoftware : Cmat
{
}
