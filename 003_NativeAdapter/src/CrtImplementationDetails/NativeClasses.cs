/*
 * Gives managed code correctly sized and aligned blocks of memory for native structures while
 * exposing none of their members to C#. Each sequential-layout type declares one private int, long
 * or short field and sets its total byte count with StructLayout Size. That field fixes the type's
 * alignment, and any bytes beyond it exist only because of Size. The explicit-layout types declare
 * no field, so Size alone gives their length. Nested types are declarations, not fields, so they
 * add nothing to the size of the type that encloses them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

/// <summary>
/// Sixteen bytes, the length of a GUID. The int field makes the type 4-byte aligned but covers only
/// the first 4 bytes; Size reserves the other 12. NativeCppClass marks it as a native C++ type, and
/// UnsafeValueType flags it as holding data that may be overrun.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[UnsafeValueType]
internal struct _GUID
{
    // Fields
    private int data;
}

/// <summary>
/// The only field is private, so C# can reach these 3904 bytes only through a pointer to the
/// struct, not by member access. Copying the struct by value still copies all 3904 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 3904)]
[UnsafeValueType]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
public struct _GlucoseMeterEx
{
    // Fields
    private int data;
}

/// <summary>
/// 148 is 37 × 4, a multiple of the 4-byte alignment, so consecutive array elements follow each
/// other with no gap.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 148)]
[MiscellaneousBits(65)]
[UnsafeValueType]
[DebugInfoInPDB]
[NativeCppClass]
public struct _HeartRateEx
{
    // Fields
    private int data;
}

[MiscellaneousBits(65)]
[UnsafeValueType]
[DebugInfoInPDB]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
public struct _HeartRateRecord
{
    // Fields
    private int data;
}

/// <summary>
/// At 117236 bytes this is the largest type here, and a local of it takes that much stack space.
/// 117236 = 4 × 29309 keeps the size a multiple of the int field's alignment.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 117236)]
[UnsafeValueType]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct _PHD_DATA_EX
{
    // Fields
    private int data;
}

[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 36)]
public struct _PORecord
{
    // Fields
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 904)]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[NativeCppClass]
public struct _PulseOximeterEx
{
    // Fields
    private int data;
}

/// <summary>
/// The long field gives the 8-byte alignment a pointer member needs. On a 64-bit layout, a 4-byte
/// length, 4 bytes of padding, an 8-byte pointer, a 4-byte flag and 4 bytes of tail padding add up
/// to 24.
/// </summary>
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _SECURITY_ATTRIBUTES
{
    // Fields
    private long data;
}

[DebugInfoInPDB]
[MiscellaneousBits(65)]
[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 29304)]
public struct _SESSION_DATA
{
    // Fields
    private int data;
}

[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 888)]
[DebugInfoInPDB]
[NativeCppClass]
[UnsafeValueType]
public struct _SUB_SESSION_DATA
{
    // Fields
    private int data;
}

/// <summary>
/// 64 bytes with 8-byte alignment from the long field; Size reserves the 56 bytes after it.
/// </summary>
[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 64)]
[DebugInfoInPDB]
internal struct _TP_CALLBACK_ENVIRON
{
    // Fields
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 4604)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[UnsafeValueType]
public struct _ThermometerEx
{
    // Fields
    private int data;
}

[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 48)]
[DebugInfoInPDB]
internal struct _iobuf
{
    // Fields
    private long data;
}

/// <summary>
/// Eight bytes: the quotient and remainder of C ldiv, each a 32-bit long on Windows. The int field
/// spans only one of them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct _ldiv_t
{
    // Fields
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[NativeCppClass]
internal struct _s__CatchableType
{
    // Fields
    private int data;
}

[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _s__RTTIBaseClassDescriptor2
{
    // Fields
    private int data;
}

[NativeCppClass]
[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 20)]
[MiscellaneousBits(65)]
internal struct _s__RTTIClassHierarchyDescriptor
{
    // Fields
    private int data;
}

[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 36)]
[DebugInfoInPDB]
internal struct _s__RTTICompleteObjectLocator2
{
    // Fields
    private int data;
}

/// <summary>
/// Like the other RTTI and exception descriptors above, it uses an int field, so it is only 4-byte
/// aligned, unlike the long-based types.
/// </summary>
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct _s__ThrowInfo
{
    // Fields
    private int data;
}

/// <summary>
/// The 24 bytes and 8-byte alignment come from Size and _vartype. ValueUnion and DecimalUnion are
/// nested declarations, not fields, so they occupy no storage inside it.
/// </summary>
[NativeCppClass]
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 24)]
[DebugInfoInPDB]
internal struct tagPROPVARIANT
{
    // Fields
    private long _vartype;

    // Nested Types
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    [MiscellaneousBits(66)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct ValueUnion
    {
        // Nested Types
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [NativeCppClass]
        [DebugInfoInPDB]
        [MiscellaneousBits(65)]
        internal struct ValueData
        {
            // Fields
            private long data;
        }
    }

    /// <summary>
    /// Matches the enclosing type's 24 bytes, so viewing a tagPROPVARIANT's storage as this union
    /// reads nothing past its end.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    [MiscellaneousBits(66)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct DecimalUnion
    {
        // Nested Types
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [DebugInfoInPDB]
        [MiscellaneousBits(65)]
        [NativeCppClass]
        internal struct DecimalData
        {
            // Fields
            private long data;
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[MiscellaneousBits(65)]
[NativeCppClass]
[DebugInfoInPDB]
internal struct tagRECT
{
    // Fields
    private int data;
}

/// <summary>
/// Eleven 32-bit counts (44 bytes), four single-byte character fields and five byte fields give 44
/// + 4 + 5 = 53, padded to 56 for 4-byte alignment.
/// </summary>
[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 56)]
[MiscellaneousBits(65)]
[NativeCppClass]
internal struct tagTEXTMETRICA
{
    // Fields
    private int data;
}

/// <summary>
/// Here the four character fields take two bytes each, so 44 + 8 + 5 = 57, padded to 60.
/// </summary>
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct tagTEXTMETRICW
{
    // Fields
    private int data;
}

/// <summary>
/// Nine int members of C's struct tm, 9 × 4 = 36 bytes.
/// </summary>
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 36)]
[DebugInfoInPDB]
[NativeCppClass]
internal struct tm
{
    // Fields
    private int data;
}

/// <summary>
/// Explicit layout with no fields, so its 4 bytes come only from Size. Bits and ExtendedBits each
/// match that size and take no space inside it.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 4)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(66)]
public struct _GM_VALID_FLAG
{
    // Nested Types
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct Bits
    {
        // Fields
        private int data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [NativeCppClass]
    internal struct ExtendedBits
    {
        // Fields
        private int data;
    }
}

/// <summary>
/// Same shape as _GM_VALID_FLAG: a 4-byte explicit-layout type with no fields and two 4-byte nested
/// structs.
/// </summary>
[DebugInfoInPDB]
[MiscellaneousBits(66)]
[NativeCppClass]
[StructLayout(LayoutKind.Explicit, Size = 4)]
public struct _LE_VALID_FLAG
{
    // Nested Types
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct Bits
    {
        // Fields
        private int data;
    }

    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct ExtendedBits
    {
        // Fields
        private int data;
    }
}

/// <summary>
/// The short field makes this type only 2-byte aligned although it is 4 bytes long. Embedded after
/// a 1-byte member in another sequential struct, it starts at the next even offset, not the next
/// multiple of 4.
/// </summary>
[MiscellaneousBits(65)]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
[DebugInfoInPDB]
public struct _LeDataEx
{
    // Fields
    private short data;
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(66)]
public struct _PO_VALID_FLAG
{
    // Nested Types
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(65)]
    internal struct Bits
    {
        // Fields
        private int data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [NativeCppClass]
    internal struct ExtendedBits
    {
        // Fields
        private int data;
    }
}

[StructLayout(LayoutKind.Explicit, Size = 4)]
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(66)]
public struct _TM_VALID_FLAGS
{
    // Nested Types
    [NativeCppClass]
    [MiscellaneousBits(65)]
    [DebugInfoInPDB]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct Bits
    {
        // Fields
        private int data;
    }

    [NativeCppClass]
    [DebugInfoInPDB]
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [MiscellaneousBits(65)]
    internal struct ExtendedBits
    {
        // Fields
        private int data;
    }
}

/// <summary>
/// The long field fills all 8 bytes, so unlike most types here nothing lies beyond the declared
/// field.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
internal struct OpaqueHandle
{
    // Fields
    private long data;
}

[NativeCppClass]
[MiscellaneousBits(65)]
[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct localeinfo_struct
{
    // Fields
    private long data;
}

/// <summary>
/// On a 64-bit layout: two 4-byte words (8), a pointer (8), two 2-byte values (4), 4 bytes of
/// padding, then four 8-byte pointers or handles (32), for 56.
/// </summary>
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct tagACTCTXW
{
    // Fields
    private long data;
}

/// <summary>
/// An 8-byte pointer-sized value, a 4-byte count plus 4 bytes of padding, and an 8-byte pointer
/// make 24.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
[DebugInfoInPDB]
[MiscellaneousBits(65)]
internal struct tagCOPYDATASTRUCT
{
    // Fields
    private long data;
}

/// <summary>
/// Handle 8, message 4 plus 4 padding, two 8-byte parameters, a 4-byte time and an 8-byte point
/// total 44, padded to 48 for 8-byte alignment.
/// </summary>
[DebugInfoInPDB]
[NativeCppClass]
[MiscellaneousBits(65)]
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct tagMSG
{
    // Fields
    private long data;
}

/// <summary>
/// Like tagPROPVARIANT, 24 bytes from Size, with _vt setting 8-byte alignment. The nested 16-byte
/// unions are 8 bytes smaller than the 24-byte data structs that declare them.
/// </summary>
[MiscellaneousBits(65)]
[NativeCppClass]
[DebugInfoInPDB]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagVARIANT
{
    // Fields
    private long _vt;

    // Nested Types
    [DebugInfoInPDB]
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    [NativeCppClass]
    [MiscellaneousBits(66)]
    internal struct VariantUnion
    {
        // Nested Types
        [NativeCppClass]
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [MiscellaneousBits(65)]
        [DebugInfoInPDB]
        internal struct VariantData
        {
            // Fields
            private long data;

            // Nested Types
            [StructLayout(LayoutKind.Explicit, Size = 16)]
            [DebugInfoInPDB]
            [NativeCppClass]
            [MiscellaneousBits(66)]
            internal struct ValueUnion
            {
                // Nested Types
                [MiscellaneousBits(65)]
                [NativeCppClass]
                [DebugInfoInPDB]
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                internal struct ValueData
                {
                    // Fields
                    private long data;
                }
            }
        }
    }

    /// <summary>
    /// Repeats VariantUnion's sizes level for level (24, 24, 16, 16), so either nesting fits the
    /// same storage.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 24)]
    [DebugInfoInPDB]
    [MiscellaneousBits(66)]
    [NativeCppClass]
    internal struct AlternateUnion
    {
        // Nested Types
        [DebugInfoInPDB]
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        [NativeCppClass]
        [MiscellaneousBits(65)]
        internal struct AlternateData
        {
            // Fields
            private long data;

            // Nested Types
            [DebugInfoInPDB]
            [NativeCppClass]
            [StructLayout(LayoutKind.Explicit, Size = 16)]
            [MiscellaneousBits(66)]
            internal struct AlternateValueUnion
            {
                // Nested Types
                [DebugInfoInPDB]
                [StructLayout(LayoutKind.Sequential, Size = 16)]
                [NativeCppClass]
                [MiscellaneousBits(65)]
                internal struct AlternateValueData
                {
                    // Fields
                    private long data;
                }
            }
        }
    }
}

namespace CrtImplementationDetails
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [NativeCppClass]
    [DebugInfoInPDB]
    [MiscellaneousBits(64)]
    internal struct ActivationContext
    {
        // Fields
        private long data;
    }

    [NativeCppClass]
    [MiscellaneousBits(64)]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [DebugInfoInPDB]
    internal struct LanguageSupport
    {
        // Fields
        private long data;
    }
}

namespace std
{
    /// <summary>
    /// Eight bytes, exactly the long field, as with _Iterator_base_secure, _Aux_cont and
    /// _Iterator_base_aux below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct _Container_base_aux
    {
        // Fields
        private long data;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    internal struct _Iterator_base_secure
    {
        // Fields
        private long data;
    }

    /// <summary>
    /// Same 24 bytes and 8-byte alignment as bad_exception and exception below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    [MiscellaneousBits(64)]
    [NativeCppClass]
    [DebugInfoInPDB]
    internal struct bad_alloc
    {
        // Fields
        private long data;
    }

    [DebugInfoInPDB]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Aux_cont
    {
        // Fields
        private long data;
    }

    [DebugInfoInPDB]
    [MiscellaneousBits(64)]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct _Iterator_base_aux
    {
        // Fields
        private long data;
    }

    [DebugInfoInPDB]
    [NativeCppClass]
    [MiscellaneousBits(64)]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct bad_exception
    {
        // Fields
        private long data;
    }

    [NativeCppClass]
    [MiscellaneousBits(64)]
    [DebugInfoInPDB]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct exception
    {
        // Fields
        private long data;
    }
}
