/*
 * Adds no members of its own; everything comes from Cmat.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatExppci : Cmat
{
}
