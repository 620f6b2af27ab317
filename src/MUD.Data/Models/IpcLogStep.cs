/*
 * Record for one step that gathers identity fields, hardware strings and, for each Cmat category
 * plus Nic and Mac, a byte-array key beside a ConfigurationInfo object. Each configuration appears
 * twice, as a key and as an object, and nothing in this class ties the two together, so code that
 * sets one must set the other itself. Hash and UnknownOptions have private setters, so they cannot
 * be assigned from outside. Log-file hashes are likewise kept as bytes and as strings.
 */
#nullable enable

using System;
using System.Collections.Generic;

namespace MUD.Data.Models;

public class IpcLogStep
{
    public int Id { get; set; }

    /// <summary>
    /// Only this class can assign Hash, while HashString can be set from anywhere, so the two are
    /// not kept in step automatically.
    /// </summary>
    public byte[] Hash { get; private set; } = null!;

    public string HashString { get; set; } = null!;

    public string Location { get; set; } = null!;

    public string? SerialNumber { get; set; }

    public string? StepSerialNumber { get; set; }

    public string? Description { get; set; }

    public DateTime DateTime { get; set; }

    public string? OrderKey { get; set; }

    public string? CustomerOrderKey { get; set; }

    public string? CmatId { get; set; }

    /// <summary>
    /// Typed as ArticleNames rather than any Cmat class; the CmatId beside it is a plain string.
    /// </summary>
    public ArticleNames? Cmat { get; set; }

    public string? CustomArticleId { get; set; }

    public CustomArticles? CustomArticle { get; set; }

    public string? NetworkChips { get; set; }

    public string? MacAddresses { get; set; }

    public string? SuperIOChip { get; set; }

    public string? Uuid { get; set; }

    public string? DiskRaw { get; set; }

    public bool? DiskIsCf { get; set; }

    public string? Disk { get; set; }

    public bool Debug { get; set; }

    public string? UnknownOptions { get; private set; }

    /// <summary>
    /// Backing field for UnknownOptionsRaw; the property reads and writes it directly, with no
    /// copying or checks, so every caller shares the same list instance.
    /// </summary>
    private List<string>? _unknownOptionsRaw = null!;

    public List<string>? UnknownOptionsRaw
    {
        get => _unknownOptionsRaw;
        set => _unknownOptionsRaw = value;
    }

    /// <summary>
    /// Every configuration pair below uses string as TKey, so the DetailId of each detail is a
    /// string.
    /// </summary>
    public byte[]? CmatCpuConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatCpu, string>? CmatCpuConfiguration { get; set; } = null!;

    public byte[]? CmatDiscConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatDisc, string>? CmatDiscConfiguration { get; set; } = null!;

    public byte[]? CmatDisplayConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatDisplay, string>? CmatDisplayConfiguration { get; set; } = null!;

    public byte[]? CmatExpConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatExp, string>? CmatExpConfiguration { get; set; } = null!;

    public byte[]? CmatExppciConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatExppci, string>? CmatExppciConfiguration { get; set; } = null!;

    public byte[]? CmatMiniPciConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatMiniPci, string>? CmatMiniPciConfiguration { get; set; } = null!;

    public byte[]? CmatMountConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatMount, string>? CmatMountConfiguration { get; set; } = null!;

    public byte[]? CmatNvRamConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatNvRam, string>? CmatNvRamConfiguration { get; set; } = null!;

    public byte[]? CmatOsConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatOs, string>? CmatOsConfiguration { get; set; } = null!;

    public byte[]? CmatPciCardConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatPciCard, string>? CmatPciCardConfiguration { get; set; } = null!;

    public byte[]? CmatPowerConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatPower, string>? CmatPowerConfiguration { get; set; } = null!;

    public byte[]? CmatRaidConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatRaid, string>? CmatRaidConfiguration { get; set; } = null!;

    public byte[]? CmatRamConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatRam, string>? CmatRamConfiguration { get; set; } = null!;

    public byte[]? CmatSoftwareConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatSoftware, string>? CmatSoftwareConfiguration { get; set; } = null!;

    public byte[]? CmatStorageConfigurationId { get; set; } = null!;

    public ConfigurationInfo<CmatStorage, string>? CmatStorageConfiguration { get; set; } = null!;

    /// <summary>
    /// Defaults to Valid, the enum's first (zero) member, until it is assigned.
    /// </summary>
    public ValidationState ValidationState { get; set; }

    public byte[]? NicConfigurationId { get; set; } = null!;

    public ConfigurationInfo<Nic, string>? NicConfiguration { get; set; } = null!;

    public byte[]? MacConfigurationId { get; set; } = null!;

    public ConfigurationInfo<Mac, string>? MacConfiguration { get; set; } = null!;

    /// <summary>
    /// The byte and string forms of each log-file hash are separate properties; setting one does
    /// not update the other.
    /// </summary>
    public byte[]? LogFileHash { get; set; }

    public string? LogFileHashString { get; set; }

    public byte[]? BitLogFileHash { get; set; }

    public string? BitLogFileHashString { get; set; }
}
