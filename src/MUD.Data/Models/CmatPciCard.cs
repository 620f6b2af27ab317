/*
 * Adds no members; everything comes from Cmat and Validation.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatPciCard : Cmat
{
}
