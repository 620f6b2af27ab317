/*
 * A Cmat whose optional Base is another CmatCpu, so entries can chain.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatCpu : CmatBase<CmatCpu>
{
}
