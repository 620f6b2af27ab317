/*
 * Adds no members beyond those Cmat and Validation supply.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatPower : Cmat
{
}
