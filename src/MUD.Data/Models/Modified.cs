/*
 * Holds one timestamp, which defaults to DateTime.MinValue until assigned.
 */
#nullable enable

using System;

namespace MUD.Data.Models;

public class Modified
{
    public DateTime LastModified { get; set; }
}
