/*
 * Adds no members; holds only Cmat's id, description and flag.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatMount : Cmat
{
}
