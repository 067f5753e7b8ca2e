using System;
using XmlReaderMivaria;

// example <dataFile> <schemaFile>: opens the pair, prints the four counts and closes the reader.
var reader = new AsmXmlReader_Mivaria();
if (reader.Open(args[0], args[1]) == 0)
{
    Console.WriteLine($"accounts {reader.Count_AccountsRecords()}, customers {reader.Count_CustomerRecords()}, " +
        $"trials {reader.Count_TrialsRecords()}, master {reader.Count_MasterRecords()}");
}
else
{
    Console.WriteLine("Open returned -1");
}
reader.Close();
