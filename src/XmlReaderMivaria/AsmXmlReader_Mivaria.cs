namespace XmlReaderMivaria;

/// <summary>
/// Opens one data and schema pair and counts the records under the root element by type. Close
/// releases all native memory.
/// </summary>
public class AsmXmlReader_Mivaria
{
    #nullable disable

    static int _instance_cnt = 0;
    private int m_iCount_MasterRecords;
    private int m_iCount_AccountsRecords;
    private int m_iCount_CustomerRecords;
    private int m_iCount_TrialsRecords;

    unsafe private AXElement* m_allelems;

    unsafe private AXElement* m_nextelem;

    private string m_sXmlFilename;

    private string m_sSchemaFilename;

    unsafe private sbyte* m_acXmlFilename;

    unsafe private sbyte* m_acSchemaFilename;

    unsafe private CXmlReader* m_reader;

    static AsmXmlReader_Mivaria()
    {
        AsmXmlReader_Mivaria._instance_cnt = 0;
        AsmXmlReader_Mivaria._instance_cnt = 0;
    }

    /// <summary>
    /// Gives each name a zeroed 260-byte block, the name size that the reader block keeps.
    /// </summary>
    unsafe public AsmXmlReader_Mivaria()
    {
        this.m_acXmlFilename = (sbyte*)NativeMethods.@new(260u);
        this.m_acSchemaFilename = (sbyte*)NativeMethods.@new(260u);
    }

    /// <summary>
    /// Each pointer is set to null after it is freed, so a second call to Close does nothing.
    /// </summary>
    unsafe public void Close()
    {
        sbyte* thunk = this.m_acXmlFilename;
        if (0 != (long)(nint)thunk)
        {
            NativeMethods.delete((void*)thunk);
            this.m_acXmlFilename = (sbyte*)null;
        }
        sbyte* thunk2 = this.m_acSchemaFilename;
        if (0 != (long)(nint)thunk2)
        {
            NativeMethods.delete((void*)thunk2);
            this.m_acSchemaFilename = (sbyte*)null;
        }
        CXmlReader* thunk3 = this.m_reader;
        if (0 != (long)(nint)thunk3)
        {
            CXmlReader* thunk4 = thunk3;
            // The parser contexts are released before the reader block that contains them is
            // deleted.
            NativeMethods.ax_releaseParser((AXParseContext*)((long)(nint)thunk4 + 40));
            NativeMethods.ax_releaseClassParser((AXClassContext*)thunk4);
            // The read buffer pointer stored by ValidateFiles, which stays zero if no buffer was
            // allocated.
            int num = *(int*)((byte*)thunk4 + 1144);
            if (0 != num)
            {
                NativeMethods.delete((void*)num);
            }
            NativeMethods.delete((void*)thunk4);
            this.m_reader = (CXmlReader*)null;
        }
    }

    /// <summary>
    /// Returns 0 on success and -1 on an empty name, a missing file, or an allocation or parse
    /// failure. After a failure, Close still frees whatever was allocated.
    /// </summary>
    unsafe public int Open(string sXmlFilename, string sSchemaFilename)
    {
        // m_acXmlFilename must already point to a zeroed buffer big enough for the converted name.
        NativeMethods.CopyToAnsi(sXmlFilename, this.m_acXmlFilename);
        sbyte* thunk2 = (sbyte*)this.m_acXmlFilename;
        sbyte* thunk;
        for (thunk = thunk2; *thunk != 0; thunk = (sbyte*)((nint)thunk + 1)) { }
        // An empty converted name is rejected before any reader memory is allocated.
        if ((nuint)((nint)thunk - (nint)thunk2) < (nuint)(nint)1)
        {
            return -1;
        }
        NativeMethods.CopyToAnsi(sSchemaFilename, this.m_acSchemaFilename);
        sbyte* thunk4 = (sbyte*)this.m_acSchemaFilename;
        sbyte* thunk3;
        for (thunk3 = thunk4; *thunk3 != 0; thunk3 = (sbyte*)((nint)thunk3 + 1)) { }
        if ((nuint)((nint)thunk3 - (nint)thunk4) < (nuint)(nint)1)
        {
            return -1;
        }
        this.m_sXmlFilename = new string(this.m_acXmlFilename);
        this.m_sSchemaFilename = new string(this.m_acSchemaFilename);
        // 1672 bytes covers the highest offset used, the data name at 1412, plus 260 bytes.
        CXmlReader* thunk5 = (CXmlReader*)NativeMethods.@new(1672u);
        bool thunk6 = false;
        CXmlReader* thunk7;
        try
        {
            if (thunk5 != null)
            {
                thunk7 = NativeMethods.InitializeReader(thunk5, this.m_acXmlFilename, this.m_acSchemaFilename);
            }
            else
            {
                thunk7 = (CXmlReader*)null;
            }
            thunk6 = true;
        }
        finally
        {
            // Deletes the block only if InitializeReader threw.
            if (thunk6 == false)
            {
                NativeMethods.delete((void*)thunk5);
            }
        }
        this.m_reader = (CXmlReader*)thunk7;
        if (0 == (nint)thunk7)
        {
            return -1;
        }
        if (0 == NativeMethods.ValidateFiles(thunk7))
        {
            return -1;
        }
        AXElement* thunk8 = NativeMethods.ParseDocument(this.m_reader);
        this.m_allelems = (AXElement*)thunk8;
        if (0 == (nint)thunk8)
        {
            return -1;
        }
        // Offset 8 of an element holds its first child, and offset 4 holds the next sibling.
        AXElement* thunk9 = (AXElement*)*(int*)((byte*)thunk8 + 8);
        this.m_nextelem = (AXElement*)thunk9;
        if (thunk9 != null)
        {
            do
            {
                // The element type ids run from 100 to 103: 100 is accounts, 101 customers, 102
                // trials and 103 master. Other ids are not counted.
                switch ((int)(*(int*)this.m_nextelem) - 100)
                {
                case 1:
                    this.m_iCount_CustomerRecords++;
                    break;

                case 3:
                    this.m_iCount_MasterRecords++;
                    break;

                case 2:
                    this.m_iCount_TrialsRecords++;
                    break;

                case 0:
                    this.m_iCount_AccountsRecords++;
                    break;
                }
                this.m_nextelem = (AXElement*)*(int*)((byte*)this.m_nextelem + 4);
            }
            while (this.m_nextelem != null);
        }
        return 0;
    }

    public int Count_AccountsRecords()
    {
        return this.m_iCount_AccountsRecords;
    }

    public int Count_CustomerRecords()
    {
        return this.m_iCount_CustomerRecords;
    }

    public int Count_TrialsRecords()
    {
        return this.m_iCount_TrialsRecords;
    }

    public int Count_MasterRecords()
    {
        return this.m_iCount_MasterRecords;
    }
}
