using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PelriDor;
using Xunit;

public class PackageTests : FolderTest
{
    /// <summary>
    /// Lays out a version 1 archive: each entry's offset and zero-ended name, the archive's size,
    /// then the data.
    /// </summary>
    static byte[] Archive(params Tuple<string, byte[]>[] entries)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        uint offset = (uint)(4 + entries.Sum(e => 4 + e.Item1.Length + 1));
        foreach (Tuple<string, byte[]> entry in entries)
        {
            writer.Write(offset);
            writer.Write(Encoding.ASCII.GetBytes(entry.Item1 + "\0"));
            offset += (uint)entry.Item2.Length;
        }
        writer.Write(offset);
        foreach (Tuple<string, byte[]> entry in entries)
        {
            writer.Write(entry.Item2);
        }
        return stream.ToArray();
    }

    static readonly byte[] Palette = Enumerable.Range(0, 768).Select(i => (byte)(i % 64)).ToArray();

    [Fact]
    public void OpenListsEveryEntry()
    {
        string path = Write("GAME.PAK", Archive(
            Tuple.Create("ITEM.DAT", new byte[] { 1, 2, 3 }),
            Tuple.Create("EMPTY.TXT", new byte[0]),
            Tuple.Create("GAME.PAL", Palette)));

        using (WT wt = new WT())
        {
            wt.Show();
            Package package = Private.Get<Package>(wt, "package");
            Assert.True(package.Open(path));
            // As the Open menu item does: every index until Get answers -1.
            for (int index = 0; package.Get(index).index != -1; index++)
            {
                Private.Call(wt, "AddListViewItem", package.Get(index));
            }

            ListView list = Private.Get<ListView>(wt, "packageLV");
            Assert.Equal(
                new[] { "EMPTY.TXT|   |TXT", "GAME.PAL|   768|PAL", "ITEM.DAT|   3|DAT" },
                list.Items.Cast<ListViewItem>().Select(item =>
                    item.SubItems[1].Text + "|" + item.SubItems[2].Text + "|" + item.SubItems[3].Text));
            Assert.Equal(Palette, package.Get(2).data);
            Assert.Contains("GAME.PAL", Private.Get<ComboBox>(wt, "paletteCBV").Items.Cast<object>());
        }
    }

    [Fact]
    public void RenameRemoveAndSaveAsAreReadBack()
    {
        using (WT wt = new WT())
        {
            Package package = Private.Get<Package>(wt, "package");
            Content item = new Content();
            item.fileName = "ITEM.DAT";
            item.data = new byte[] { 7, 8, 9 };
            Content map = new Content();
            map.fileName = "MAP.INF";
            map.data = new byte[] { 4, 5 };
            int itemIndex = package.Add(item);
            int mapIndex = package.Add(map);

            // Rename hands on only the new name; the data stays.
            Content renamed = new Content();
            renamed.fileName = "ITEM.BAK";
            package.Set(itemIndex, renamed);
            package.Remove(mapIndex);
            Assert.Equal(-1, package.Get(mapIndex).index);

            // Save As: the chosen name is in the save dialog when the package is written.
            string path = Path.Combine(folder, "SAVED.PAK");
            Private.Get<SaveFileDialog>(wt, "packageSFD").FileName = path;
            Assert.True((bool)Private.Call(wt, "VerifySavePackage"));
            Assert.Equal("Package saved", Private.Get<ToolStripStatusLabel>(wt, "infoSB").Text);

            Package reopened = new Package();
            Assert.True(reopened.Open(path));
            Assert.Equal("ITEM.BAK", reopened.Get(0).fileName);
            Assert.Equal(new byte[] { 7, 8, 9 }, reopened.Get(0).data);
            Assert.Equal(-1, reopened.Get(1).index);
        }
    }

    [Fact]
    public void RemoveKeepsTheOtherIndices()
    {
        Package package = new Package();
        foreach (string name in new[] { "A", "B", "C" })
        {
            Content content = new Content();
            content.fileName = name;
            content.data = Encoding.ASCII.GetBytes(name);
            package.Add(content);
        }
        package.Remove(1);
        Assert.Equal("C", package.Get(2).fileName);

        Content added = new Content();
        added.fileName = "D";
        added.data = new byte[0];
        Assert.Equal(3, package.Add(added));
    }

    [Theory]
    [InlineData(new byte[] { 4, 0, 0 })]                                   // shorter than an offset
    [InlineData(new byte[] { 2, 0, 0, 0, 0x41 })]                          // first offset inside its own bytes
    [InlineData(new byte[] { 20, 0, 0, 0, 0x41, 0, 20, 0, 0, 0 })]            // header past the end
    [InlineData(new byte[] { 11, 0, 0, 0, 0x41, 0, 10, 0, 0, 0, 0x58 })]   // offset before the previous one
    [InlineData(new byte[] { 10, 0, 0, 0, 0x41, 0, 12, 0, 0, 0, 0x58 })]   // last offset past the end
    [InlineData(new byte[] { 10, 0, 0, 0, 0x41, 0, 10, 0, 0, 0, 0x58 })]   // last offset short of the size
    [InlineData(new byte[] { 10, 0, 0, 0, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 })] // name runs past the header
    [InlineData(new byte[] { 9, 0, 0, 0, 0x41, 0, 9, 0, 0, 0x58 })]        // no room left for the last offset
    public void OpenRefusesAMalformedHeaderAndHoldsNoEntries(byte[] bytes)
    {
        Package package = new Package();
        Assert.True(package.Open(Write("GOOD.PAK", Archive(Tuple.Create("A", new byte[] { 1 })))));

        Assert.False(package.Open(Write("BAD.PAK", bytes)));
        Assert.Equal(-1, package.Get(0).index);
    }

    [Fact]
    public void OpenAndSaveFailOnFilesThatCannotBeUsed()
    {
        Package package = new Package();
        Assert.False(package.Open(Path.Combine(folder, "MISSING.PAK")));
        Assert.False(package.Save(Path.Combine(folder, "NO", "SUCH", "FOLDER.PAK")));
    }
}
