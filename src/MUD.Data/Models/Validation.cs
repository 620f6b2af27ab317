/*
 * Three-state validation result enum, plus an abstract base that gives derived records a Valid
 * flag.
 */
#nullable enable


namespace MUD.Data.Models;

public enum ValidationState
{
    Valid,
    Invalid,
    Error
}

public abstract class Validation
{
    public bool Valid { get; set; }
}
