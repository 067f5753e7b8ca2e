using System.Runtime.InteropServices;

// Native structs that the code reaches only through pointers and by offsets.

/// <summary>
/// The reader block: the class context at offset 0, the parse context at 40, the element class at
/// 136, the root element at 140, the read buffer's address at 1144 and size at 1148, the schema name
/// at 1152 and the data name at 1412, each name 260 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1672)]
internal struct CXmlReader { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct AXClassContext { }

/// <summary>
/// The error code, line and column of a failed parse are the ints at offsets 0, 4 and 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 96)]
internal struct AXParseContext { }

/// <summary>
/// A compiled element class; only the parser reads it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct AXElementClass { }

/// <summary>
/// The type id at offset 0, then the next sibling, first child and last child as 32-bit addresses.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct AXElement { }

/// <summary>
/// The C runtime's FILE.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct _iobuf { }

/// <summary>
/// Windows find data; the file size is the 32-bit value at offset 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 296)]
internal struct _finddata64i32_t { }
