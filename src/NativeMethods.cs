using System;
using System.Runtime.InteropServices;

internal partial class NativeMethods
{
    #nullable disable

    /// <summary>
    /// Converts s to a multibyte string in the caller's buffer. When s cannot be marshalled, or its
    /// result does not fit a 260-byte name with its terminator, the buffer is returned unchanged.
    /// </summary>
    internal unsafe static sbyte* CopyToAnsi(string s, sbyte* pcUnmanagedString)
    {
        try
        {
            char* wide = (char*)Marshal.StringToHGlobalUni(s).ToPointer();
            // The byte count of the whole result, which a character may take more than one byte of.
            uint count = wcstombs(null, wide, 0);
            // No terminator is written, so the buffer must already end in zero past the copied text.
            wcstombs(pcUnmanagedString, wide, count < 260u ? count : 0u);
            // Frees the global copy made above. An exception thrown before this line leaves it
            // unfreed.
            Marshal.FreeHGlobal(new IntPtr(wide));
        }
        catch (ArgumentException)
        {
        }
        catch (OutOfMemoryException)
        {
        }
        return pcUnmanagedString;
    }

    /// <summary>
    /// Zeroes the reader block, so that Close finds no buffer and empty contexts when Open fails early,
    /// then copies both terminated names of at most 260 bytes into it, the data name at offset 1412
    /// and the schema name at offset 1152.
    /// </summary>
    internal unsafe static CXmlReader* InitializeReader(CXmlReader* reader, sbyte* xmlFilename, sbyte* schemaFilename)
    {
        for (int i = 0; i < sizeof(CXmlReader); i++)
        {
            ((byte*)reader)[i] = 0;
        }
        sbyte* xmlTarget = (sbyte*)((byte*)reader + 1412);
        sbyte current;
        do
        {
            current = *xmlFilename;
            *xmlTarget = current;
            xmlFilename++;
            xmlTarget++;
        }
        while (current != 0);

        // The schema name gets 260 bytes before the data name starts.
        sbyte* schemaTarget = (sbyte*)((byte*)reader + 1152);
        do
        {
            current = *schemaFilename;
            *schemaTarget = current;
            schemaFilename++;
            schemaTarget++;
        }
        while (current != 0);

        return reader;
    }

    /// <summary>
    /// Returns 1 only when both files exist and the read buffer at offset 1144 was allocated. The
    /// buffer is sized to the larger file plus 2000 bytes.
    /// </summary>
    internal unsafe static int ValidateFiles(CXmlReader* reader)
    {
        sbyte* xmlFilename = (sbyte*)((byte*)reader + 1412);
        if (xmlFilename == null || *xmlFilename == 0 || _access(xmlFilename, 0) != 0)
        {
            return 0;
        }
        sbyte* schemaFilename = (sbyte*)((byte*)reader + 1152);
        if (schemaFilename == null || *schemaFilename == 0 || _access(schemaFilename, 0) != 0)
        {
            return 0;
        }
        // For example, sizes of 5000 and 3000 give a 7000 byte buffer.
        int* bufferSize = (int*)((byte*)reader + 1148);
        *bufferSize = (int)GetFileSize(reader, xmlFilename);
        if ((int)GetFileSize(reader, schemaFilename) > *bufferSize)
        {
            *bufferSize = (int)GetFileSize(reader, schemaFilename);
        }
        *bufferSize = *bufferSize + 2000;
        void* buffer = @new((uint)*bufferSize);
        *(int*)((byte*)reader + 1144) = (int)buffer;
        return buffer != null ? 1 : 0;
    }

    /// <summary>
    /// Returns null on any failure. The class and root pointers are stored at offsets 136 and 140
    /// so that Close can release them.
    /// </summary>
    internal unsafe static AXElement* ParseDocument(CXmlReader* reader)
    {
        ax_initialize((void*)mallocPointer, (void*)freePointer);
        if (ax_initializeClassParser((AXClassContext*)reader) != 0)
        {
            return (AXElement*)null;
        }
        AXElementClass* elementClass = CompileSchema(reader);
        *(int*)((byte*)reader + 136) = (int)elementClass;
        if (elementClass == null)
        {
            return (AXElement*)null;
        }
        // The parse context sits at offset 40 and is given a 16 MiB (16777216 byte) chunk size.
        if (ax_initializeParser((AXParseContext*)((byte*)reader + 40), 16777216u) != 0)
        {
            return (AXElement*)null;
        }
        AXElement* root = ParseDataFile(reader);
        *(int*)((byte*)reader + 140) = (int)root;
        if (root == null)
        {
            // Runs whenever parsing returns no root.
            ReportParseError(reader);
            return (AXElement*)null;
        }
        return root;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void* MallocFunction(uint size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate void FreeFunction(void* p);

    // The delegates stay referenced so that the addresses handed to ax_initialize stay valid.
    unsafe static readonly MallocFunction mallocFunction = malloc;
    unsafe static readonly FreeFunction freeFunction = free;

    internal static readonly IntPtr mallocPointer = Marshal.GetFunctionPointerForDelegate(mallocFunction);
    internal static readonly IntPtr freePointer = Marshal.GetFunctionPointerForDelegate(freeFunction);

    /// <summary>
    /// Returns the size in bytes of the named file, or 0 when it is not found.
    /// </summary>
    internal unsafe static uint GetFileSize(CXmlReader* reader, sbyte* filename)
    {
        _finddata64i32_t data;
        int handle = _findfirst64i32(filename, &data);
        if (handle == -1)
        {
            return 0;
        }
        _findclose(handle);
        return *(uint*)((byte*)&data + 32);
    }

    /// <summary>
    /// Reads the schema named at offset 1152 into the read buffer and compiles it in the class
    /// context. Returns null when the file cannot be opened or the schema does not compile.
    /// </summary>
    internal unsafe static AXElementClass* CompileSchema(CXmlReader* reader)
    {
        sbyte* text = ReadIntoBuffer(reader, (sbyte*)((byte*)reader + 1152));
        if (text == null)
        {
            return null;
        }
        return ax_classFromString(text, (AXClassContext*)reader);
    }

    /// <summary>
    /// Reads the data file named at offset 1412 into the read buffer and parses it against the class
    /// stored at offset 136. Returns the root element, or null.
    /// </summary>
    internal unsafe static AXElement* ParseDataFile(CXmlReader* reader)
    {
        sbyte* text = ReadIntoBuffer(reader, (sbyte*)((byte*)reader + 1412));
        if (text == null)
        {
            return null;
        }
        AXElementClass* elementClass = (AXElementClass*)*(int*)((byte*)reader + 136);
        return ax_parse((AXParseContext*)((byte*)reader + 40), text, elementClass, 1);
    }

    /// <summary>
    /// Reports the parse context's error code, line and column through OutputDebugStringA.
    /// </summary>
    internal unsafe static void ReportParseError(CXmlReader* reader)
    {
        int* context = (int*)((byte*)reader + 40);
        string message = string.Format("XML parse error {0} at line {1}, column {2}\n", context[0], context[1], context[2]);
        // stackalloc zeroes the block, so the copied text ends in zero.
        sbyte* text = stackalloc sbyte[message.Length + 1];
        OutputDebugStringA(CopyToAnsi(message, text));
    }

    /// <summary>
    /// Reads the named file into the buffer at offset 1144, whose size is at 1148, and ends the text
    /// with a zero. Returns null when the file cannot be opened.
    /// </summary>
    unsafe static sbyte* ReadIntoBuffer(CXmlReader* reader, sbyte* filename)
    {
        sbyte* mode = stackalloc sbyte[] { (sbyte)'r', (sbyte)'b', 0 };
        _iobuf* file = fopen(filename, mode);
        if (file == null)
        {
            return null;
        }
        sbyte* buffer = (sbyte*)*(int*)((byte*)reader + 1144);
        uint length = fread(buffer, 1u, (uint)(*(int*)((byte*)reader + 1148) - 1), file);
        fclose(file);
        buffer[length] = 0;
        return buffer;
    }
}
