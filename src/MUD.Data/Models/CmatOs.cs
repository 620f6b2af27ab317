/*
 * Like CmatCpu, a Cmat whose optional Base points to another CmatOs.
 */
#nullable enable


namespace MUD.Data.Models;

public class CmatOs : CmatBase<CmatOs>
{
}
