/*
 * Declares the native entry points that the reader code calls, covering allocation,
 * wide-to-multibyte conversion, file checks and searches, stdio reads, debug output and the asmxml
 * parser. ParseDocument first hands the malloc and free addresses to ax_initialize, then
 * initializes the class context, compiles the schema with ax_classFromString, initializes the
 * parse context and calls ax_parse with the compiled class. ValidateFiles and GetFileSize use
 * _access and the find pair to size one read buffer. Close releases the parse context before the
 * class context.
 */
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
  unsafe public static extern void delete(void* block);
#nullable enable
/// <summary>
/// Serves the 260-byte name blocks, the 1672-byte reader block and the read buffer, and Close
/// releases all of them through delete rather than free.
/// </summary>
[DllImport("wincrt", EntryPoint = "operator_new", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void* @new(uint size);
#nullable enable
/// <summary>
/// With a null destination and count 0, it only returns the byte length of the conversion, and
/// CopyToAnsi calls this form before it copies.
/// </summary>
[DllImport("wincrt", EntryPoint = "crt_wcstombs", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern uint wcstombs(sbyte* destination, char* source, uint count);
#nullable enable
/// <summary>
/// The context sits at offset 40 of the reader block, and ParseDocument passes a chunk size of
/// 16777216 and treats any nonzero return as failure.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_initializeParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_initializeParser(AXParseContext* context, uint chunkSize);
#nullable enable
/// <summary>
/// The reader block itself serves as the class context from offset 0, and a nonzero return ends
/// ParseDocument with null.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_initializeClassParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_initializeClassParser(AXClassContext* context);
#nullable enable
/// <summary>
/// Never called directly; a delegate wraps it and its address goes to ax_initialize, so the parser
/// allocates through it.
/// </summary>
[DllImport("wincrt", EntryPoint = "crt_malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void* malloc(uint size);
#nullable enable
/// <summary>
/// Reaches the parser the same way as malloc, so parser blocks are freed by the runtime that
/// allocated them.
/// </summary>
[DllImport("wincrt", EntryPoint = "crt_free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void free(void* block);
#nullable enable
/// <summary>
/// Must run before either context is initialized, and the static delegates keep both addresses
/// valid afterwards.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_initialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void ax_initialize(void* mallocPointer, void* freePointer);
#nullable enable
/// <summary>
/// Parses zero-terminated text against the compiled class with strict set to 1, and on null
/// ReportParseError reads the first three ints of the context as code, line and column.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_parse", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern AXElement* ax_parse(AXParseContext* context, sbyte* text, AXElementClass* documentClass, int strict);
#nullable enable
/// <summary>
/// Returns null when the schema does not compile, and ParseDocument stores the result at offset 136
/// either way.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_classFromString", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern AXElementClass* ax_classFromString(sbyte* text, AXClassContext* context);
#nullable enable
[DllImport("libc", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int fclose(_iobuf* file);
#nullable enable
/// <summary>
/// With an item size of 1 the count returned is a byte count, which ReadIntoBuffer uses to place
/// the terminator.
/// </summary>
[DllImport("libc", EntryPoint = "fread", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern uint fread(void* buffer, uint size, uint count, _iobuf* file);
#nullable enable
/// <summary>
/// ReadIntoBuffer opens in binary mode, so the bytes read match the file size that sized the
/// buffer.
/// </summary>
[DllImport("libc", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern _iobuf* fopen(sbyte* filename, sbyte* mode);
#nullable enable
/// <summary>
/// ReportParseError sends its zero-terminated message here.
/// </summary>
[DllImport("wincrt", EntryPoint = "OutputDebugStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern void OutputDebugStringA(sbyte* text);
#nullable enable
/// <summary>
/// GetFileSize calls this only after a search that did not return -1.
/// </summary>
[DllImport("wincrt", EntryPoint = "_findclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  public static extern int _findclose(int handle);
#nullable enable
/// <summary>
/// Returns -1 when nothing matches, and GetFileSize then reports a size of 0.
/// </summary>
[DllImport("wincrt", EntryPoint = "_findfirst64i32", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int _findfirst64i32(sbyte* filename, _finddata64i32_t* data);
#nullable enable
/// <summary>
/// Mode 0 tests only for existence, and ValidateFiles treats any nonzero return as a missing file.
/// </summary>
[DllImport("libc", EntryPoint = "access", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int _access(sbyte* filename, int mode);
#nullable enable
/// <summary>
/// Close calls this after releasing the parse context.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_releaseClassParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_releaseClassParser(AXClassContext* context);
#nullable enable
/// <summary>
/// Close calls this on every reader block it finds, including one where Open stopped before
/// ParseDocument.
/// </summary>
[DllImport("asmxml", EntryPoint = "ax_releaseParser", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
[MethodImpl(MethodImplOptions.Unmanaged)]
[SuppressUnmanagedCodeSecurity]
  unsafe public static extern int ax_releaseParser(AXParseContext* context);
}
