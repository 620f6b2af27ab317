/*
 * Adds no members beyond those inherited from Cmat.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatMiniPci : Cmat
{
}
