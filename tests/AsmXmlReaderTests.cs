using System;
using System.Globalization;
using System.IO;
using System.Linq;
using XmlReaderMivaria;
using Xunit;

public class AsmXmlReaderTests : IDisposable
{
    const string Schema = "<schema><document name=\"records\">" +
        "<collection name=\"account\" id=\"100\"><collection name=\"customer\" id=\"101\"/></collection>" +
        "<collection name=\"customer\" id=\"101\"/><collection name=\"trial\" id=\"102\"/>" +
        "<collection name=\"master\" id=\"103\"/><collection name=\"note\" id=\"104\"/></document></schema>";

    // Two accounts, one customer (the one inside an account is no child of the root), three trials,
    // one master, and a note and an undeclared element, which are not counted.
    const string Data = "<?xml version=\"1.0\"?>\n<records>\n<trial/><account><customer/></account>" +
        "<!-- a comment --><master/><trial/><note/><customer/><unknown><account/></unknown><account/><trial/>\n</records>";

    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public AsmXmlReaderTests() => Directory.CreateDirectory(folder);

    public void Dispose() => Directory.Delete(folder, true);

    string Write(string name, string text)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    static int Open(string data, string schema)
    {
        var reader = new AsmXmlReader_Mivaria();
        int result = reader.Open(data, schema);
        reader.Close();
        return result;
    }

    // The bytes mapped read-write between 256 MiB and 2 GiB, where the stand-ins place every native
    // block; the runtime's compiled code there is mapped executable and is not counted.
    static long LowMemory() => File.ReadAllLines("/proc/self/maps").Where(line => line.Split(' ')[1] == "rw-p")
        .Select(line => line.Split(' ')[0].Split('-').Select(a => long.Parse(a, NumberStyles.HexNumber)).ToArray())
        .Where(range => range[0] >= 0x10000000 && range[1] <= 0x80000000)
        .Sum(range => range[1] - range[0]);

    [Fact]
    public void OpenCountsTheRootsChildrenByType()
    {
        var reader = new AsmXmlReader_Mivaria();
        Assert.Equal(0, reader.Open(Write("données.xml", Data), Write("schema.xml", Schema)));
        Assert.Equal(new[] { 2, 1, 3, 1 }, new[] { reader.Count_AccountsRecords(), reader.Count_CustomerRecords(),
            reader.Count_TrialsRecords(), reader.Count_MasterRecords() });
        reader.Close();
    }

    [Fact]
    public void OpenRefusesBadInput()
    {
        string data = Write("data.xml", Data), schema = Write("schema.xml", Schema);
        Assert.Equal(-1, Open("", schema));
        Assert.Equal(-1, Open(data, ""));
        Assert.Equal(-1, Open(Path.Combine(folder, "missing.xml"), schema));
        Assert.Equal(-1, Open(data, Path.Combine(folder, "missing.xml")));
        Assert.Equal(-1, Open(data, Write("noid.xml", Schema.Replace("\"103\"", "\"1o3\""))));
        Assert.Equal(-1, Open(Write("mismatch.xml", Data.Replace("</account>", "</acount>")), schema));
        // An existing data file whose name does not fit the reader block's 260 bytes.
        string deep = Directory.CreateDirectory(Path.Combine(folder, new string('d', 250))).Name;
        Assert.Equal(-1, Open(Write(Path.Combine(deep, "data.xml"), Data), schema));
    }

    [Fact]
    public void CloseFreesWhatOpenTookAndASecondCloseDoesNothing()
    {
        string data = Write("data.xml", Data), schema = Write("schema.xml", Schema);
        string truncated = Write("truncated.xml", Data.Substring(0, 60));
        // Both paths run once first, so that code the runtime compiles for them is not counted.
        Open(data, schema);
        Open(truncated, schema);
        long before = LowMemory();
        foreach (string file in new[] { data, truncated })
        {
            var reader = new AsmXmlReader_Mivaria();
            reader.Open(file, schema);
            reader.Close();
            reader.Close();
            Assert.Equal(before, LowMemory());
        }
        var again = new AsmXmlReader_Mivaria();
        Assert.Equal(0, again.Open(data, schema));
        Assert.Equal(2, again.Count_AccountsRecords());
        again.Close();
    }
}
