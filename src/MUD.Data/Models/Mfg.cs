/*
 * Flat record with one optional string column per Cmat slot and numbered pairs for storage,
 * PCI-slot and MAC values. It links to an IpcLogStep through both an int key and an object. Sn,
 * Article, Disk and CmatOs are declared non-nullable; the rest may be null.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class Mfg
{
    public string Sn { get; set; } = null!;

    public string Article { get; set; } = null!;

    public string? Orderkey { get; set; } = null!;

    public string? Nic { get; set; } = null!;

    public string? Superio { get; set; } = null!;

    public string? Mac1 { get; set; } = null!;

    public string? Mac2 { get; set; } = null!;

    public string? Uuid { get; set; } = null!;

    public string Disk { get; set; } = null!;

    public string? CmatId { get; set; } = null!;

    public ArticleNames? Cmat { get; set; }

    public string? CmatDisp { get; set; } = null!;

    public string? CmatMount { get; set; } = null!;

    public string? CmatCpu { get; set; } = null!;

    public string? CmatRam { get; set; } = null!;

    public string? CmatStorage1 { get; set; } = null!;

    public string? CmatStorage2 { get; set; } = null!;

    public string? CmatRaid { get; set; } = null!;

    public string CmatOs { get; set; } = null!;

    public string? CmatDvd { get; set; } = null!;

    public string? CmatPci { get; set; } = null!;

    public string? CmatPcislot1 { get; set; } = null!;

    public string? CmatPcislot2 { get; set; } = null!;

    public string? CmatSw { get; set; } = null!;

    public string? CmatNvram { get; set; } = null!;

    public string? CmatExtFun { get; set; } = null!;

    public string? CmatPs { get; set; } = null!;

    public string? CmatMiniPci { get; set; } = null!;

    public string? Location { get; set; } = null!;

    public DateTime? Date { get; set; }

    /// <summary>
    /// Computed on each read from Date using the current culture: abbreviated month, unpadded day,
    /// four-digit year, unpadded 12-hour hour, two-digit minutes and the AM/PM designator with no
    /// space before it. For example, a time of 9:05 in the evening ends in "9:05PM". It is null
    /// when Date is null.
    /// </summary>
    public string? DateString => Date?.ToString("MMM d yyyy h:mmtt");

    public bool? Debug { get; set; }

    public string? Description { get; set; } = null!;

    public int IpcLogStepId { get; set; }

    public IpcLogStep? IpcLogStep { get; set; } = null!;
}
