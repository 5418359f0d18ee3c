/*
 * Defines combinable cap traits as bit flags, where None means no trait is set.
 */
using System;

namespace Common.Enums
{
    [Flags]
    public enum CapAttribute
    {
        None = 0,
        IsCork = 1 << 0,
        IsUnbottled = 1 << 1,
        IsLargerThanNormal = 1 << 2
    }
}
