/*
 * Opens a data file and its schema through the native reader, parses the data, and counts its
 * top-level elements by class id. The constructor allocates two name blocks, Open converts the
 * names into them, builds and validates the reader block, then parses and tallies, and Close frees
 * the names and the reader. Open stores the reader block before any check can fail, so Close can
 * release it whatever step returned -1.
 */
namespace XmlReaderMivaria;

public class AsmXmlReader_Mivaria
{
    #nullable disable

    static int _instance_cnt = 0;
    private int m_iCount_MasterRecords;
    private int m_iCount_AccountsRecords;
    private int m_iCount_CustomerRecords;
    private int m_iCount_TrialsRecords;

    /// <summary>
    /// Root element returned by ParseDocument, which lives in memory the parser allocated.
    /// </summary>
    unsafe private AXElement* m_allelems;

    /// <summary>
    /// Cursor over the root's children, which the counting loop in Open leaves null when it ends.
    /// </summary>
    unsafe private AXElement* m_nextelem;

    private string m_sXmlFilename;

    private string m_sSchemaFilename;

    unsafe private sbyte* m_acXmlFilename;

    unsafe private sbyte* m_acSchemaFilename;

    /// <summary>
    /// Native reader block of 1672 bytes, which stays null until Open allocates it and returns to
    /// null after Close.
    /// </summary>
    unsafe private CXmlReader* m_reader;

    static AsmXmlReader_Mivaria()
    {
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
    /// Each pointer is set to null after release, so a second Close does nothing.
    /// </summary>
    unsafe public void Close()
    {
        sbyte* xmlFilename = this.m_acXmlFilename;
        if (0 != (long)(nint)xmlFilename)
        {
            NativeMethods.delete((void*)xmlFilename);
            this.m_acXmlFilename = (sbyte*)null;
        }
        sbyte* schemaFilename = this.m_acSchemaFilename;
        if (0 != (long)(nint)schemaFilename)
        {
            NativeMethods.delete((void*)schemaFilename);
            this.m_acSchemaFilename = (sbyte*)null;
        }
        CXmlReader* reader = this.m_reader;
        if (0 != (long)(nint)reader)
        {
            NativeMethods.ax_releaseParser((AXParseContext*)((byte*)reader + 40));
            NativeMethods.ax_releaseClassParser((AXClassContext*)reader);
            // The read buffer pointer sits at offset 1144 and stays zero if ValidateFiles never
            // ran.
            int buffer = *(int*)((byte*)reader + 1144);
            if (0 != buffer)
            {
                NativeMethods.delete((void*)buffer);
            }
            NativeMethods.delete((void*)reader);
            this.m_reader = (CXmlReader*)null;
        }
    }

    unsafe public int Open(string sXmlFilename, string sSchemaFilename)
    {
        NativeMethods.CopyToAnsi(sXmlFilename, this.m_acXmlFilename);
        sbyte* xmlName = (sbyte*)this.m_acXmlFilename;
        sbyte* xmlEnd;
        for (xmlEnd = xmlName; *xmlEnd != 0; xmlEnd++) { }
        // A name whose first byte is zero after conversion counts as no name, and Open returns -1.
        if (xmlEnd - xmlName < 1)
        {
            return -1;
        }
        NativeMethods.CopyToAnsi(sSchemaFilename, this.m_acSchemaFilename);
        sbyte* schemaName = (sbyte*)this.m_acSchemaFilename;
        sbyte* schemaEnd;
        for (schemaEnd = schemaName; *schemaEnd != 0; schemaEnd++) { }
        if (schemaEnd - schemaName < 1)
        {
            return -1;
        }
        this.m_sXmlFilename = new string(this.m_acXmlFilename);
        this.m_sSchemaFilename = new string(this.m_acSchemaFilename);
        // If this allocation fails, reader becomes null and Open returns -1 below.
        CXmlReader* block = (CXmlReader*)NativeMethods.@new(1672u);
        bool initialized = false;
        CXmlReader* reader;
        try
        {
            if (block != null)
            {
                reader = NativeMethods.InitializeReader(block, this.m_acXmlFilename, this.m_acSchemaFilename);
            }
            else
            {
                reader = (CXmlReader*)null;
            }
            initialized = true;
        }
        finally
        {
            // Only an exception from InitializeReader reaches this with initialized still false,
            // and then the block is deleted before it is ever stored.
            if (initialized == false)
            {
                NativeMethods.delete((void*)block);
            }
        }
        // Stored before validation so that Close can release the block after any later failure.
        this.m_reader = (CXmlReader*)reader;
        if (0 == (nint)reader)
        {
            return -1;
        }
        if (0 == NativeMethods.ValidateFiles(reader))
        {
            return -1;
        }
        AXElement* root = NativeMethods.ParseDocument(this.m_reader);
        this.m_allelems = (AXElement*)root;
        if (0 == (nint)root)
        {
            return -1;
        }
        // The first child pointer is read from offset 8 of the root, and each sibling pointer from
        // offset 4 of the element.
        AXElement* firstChild = (AXElement*)*(int*)((byte*)root + 8);
        this.m_nextelem = (AXElement*)firstChild;
        if (firstChild != null)
        {
            do
            {
                // The class id sits at offset 0, and subtracting 100 selects the counter, so id
                // 103 gives case 3 and is counted as a master record, while ids outside 100 to 103
                // are skipped.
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
        // Success is 0, and every failure path above returns -1.
        return 0;
    }

    /// <summary>
    /// Only the loop in Open increments these counters, so they read zero until Open reaches it.
    /// </summary>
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
