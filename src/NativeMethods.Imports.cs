using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class NativeMethods
{
#nullable enable
/// <summary>
/// Every import below binds to libc or to the stand-ins that the build makes from stubs/, wincrt for
/// the Windows C runtime and kernel32 and asmxml for the parser. Each import uses cdecl except
/// OutputDebugStringA.
/// </summary>
[DllImport("wincrt", EntryPoint = "operator_delete", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void delete(void* p0);
#nullable enable
/// <summary>
/// Allocates raw memory. It returns null on failure, which the callers check.
/// </summary>
[DllImport("wincrt", EntryPoint = "operator_new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void* @new(uint p0);
#nullable enable
/// <summary>
/// Converts wide characters to multibyte text. The count is a byte limit on the output, and the
/// return value is not checked by the callers.
/// </summary>
[DllImport("wincrt", EntryPoint = "crt_wcstombs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern uint wcstombs(sbyte* p0, char* p1, uint p2);
#nullable enable
/// <summary>
/// The second argument is the chunk size, 16777216 where it is called. A nonzero return is treated
/// as failure.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_initializeParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_initializeParser(AXParseContext* p0, uint p1);
#nullable enable
/// <summary>
/// A nonzero return is treated as failure. The class context it sets up starts at offset 0 of the
/// reader block.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_initializeClassParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_initializeClassParser(AXClassContext* p0);
#nullable enable
[DllImport("wincrt", EntryPoint = "crt_malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void* malloc(uint p0);
#nullable enable
[DllImport("wincrt", EntryPoint = "crt_free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void free(void* p0);
#nullable enable
[DllImport("asmxml", EntryPoint = "ax_initialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void ax_initialize(void* p0, void* p1);
#nullable enable
/// <summary>
/// Parses the given text against an element class. The last argument is passed through as is.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_parse", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern AXElement* ax_parse(AXParseContext* p0, sbyte* p1, AXElementClass* p2, int p3);
#nullable enable
[DllImport("asmxml", EntryPoint = "ax_classFromString", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern AXElementClass* ax_classFromString(sbyte* p0, AXClassContext* p1);
#nullable enable
[DllImport("libc", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int fclose(_iobuf* p0);
#nullable enable
[DllImport("libc", EntryPoint = "fread", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern uint fread(void* p0, uint p1, uint p2, _iobuf* p3);
#nullable enable
[DllImport("libc", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern _iobuf* fopen(sbyte* p0, sbyte* p1);
#nullable enable
[DllImport("wincrt", EntryPoint = "OutputDebugStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void OutputDebugStringA(sbyte* p0);
#nullable enable
[DllImport("wincrt", EntryPoint = "_findclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  public static extern int _findclose(int p0);
#nullable enable
[DllImport("wincrt", EntryPoint = "_findfirst64i32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int _findfirst64i32(sbyte* p0, _finddata64i32_t* p1);
#nullable enable
/// <summary>
/// With mode 0 this only tests whether the file exists, and it returns 0 when it does.
/// </summary>
[DllImport("libc", EntryPoint = "access", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int _access(sbyte* p0, int p1);
#nullable enable
/// <summary>
/// Called by Close before the reader block is deleted, because the context lives inside that block.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_releaseClassParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_releaseClassParser(AXClassContext* p0);
#nullable enable
/// <summary>
/// Takes the parse context at offset 40 of the reader block and must be called before that block is
/// freed.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_releaseParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_releaseParser(AXParseContext* p0);
}
