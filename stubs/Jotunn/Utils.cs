// Stand-in for Jötunn's network compatibility declaration (read by nobody here: one peer).
using System;

namespace Jotunn.Utils;

public enum CompatibilityLevel
{
    NotEnforced,
    VersionCheckOnly,
    EveryoneMustHaveMod
}

public enum VersionStrictness
{
    None,
    Major,
    Minor,
    Patch
}

[AttributeUsage(AttributeTargets.Class)]
public class NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) : Attribute;
