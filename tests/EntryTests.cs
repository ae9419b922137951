using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelriDor;
using Xunit;

public class EntryTests : FolderTest
{
    static readonly byte[] Picture = Enumerable.Range(0, 64000).Select(i => (byte)(i / 320)).ToArray();

    [Fact]
    public void ImportNamesTheEntryByItsFileName()
    {
        using (WT wt = new WT())
        {
            Assert.True((bool)Private.Call(wt, "Import", Write("RAW.IMG", Picture)));

            Content entry = Private.Get<Package>(wt, "package").Get(0);
            Assert.Equal("RAW.IMG", entry.fileName);
            Assert.Equal(Picture, entry.data);
            ListViewItem item = Private.Get<ListView>(wt, "packageLV").Items[0];
            Assert.Equal("RAW.IMG", item.SubItems[1].Text);
            Assert.Equal("IMG", item.SubItems[3].Text);
        }
    }

    [Fact]
    public void ExportWritesTheEntrysBytesIntoTheFolder()
    {
        using (WT wt = new WT())
        {
            Package package = Private.Get<Package>(wt, "package");
            Content content = new Content();
            content.fileName = "ITEM.DAT";
            content.data = new byte[] { 0, 1, 2, 255 };
            int index = package.Add(content);

            string target = Path.Combine(folder, "out");
            Directory.CreateDirectory(target);
            Assert.True((bool)Private.Call(wt, "Export", index, target));
            Assert.Equal(content.data, File.ReadAllBytes(Path.Combine(target, "ITEM.DAT")));
        }
    }

    [Fact]
    public void MethodBoxRecompressesTheSelectedEntryAndShowsItsCompression()
    {
        using (WT wt = new WT())
        {
            wt.Show();
            Assert.True((bool)Private.Call(wt, "Import", Write("PIC.CPS", Picture)));
            ListView list = Private.Get<ListView>(wt, "packageLV");
            list.Items[0].Selected = true;
            Private.Call(wt, "ShowCompression");
            ComboBox method = Private.Get<ComboBox>(wt, "compressionMethodCBV");
            Assert.Equal("None", method.Text);

            Private.Set(wt, "changed", false);
            method.SelectedItem = "2";
            Private.Call(wt, "compressionMethodCBV_SelectionChangeCommitted", method, EventArgs.Empty);

            Content stored = Private.Get<Package>(wt, "package").Get(0);
            Compression compression = new Compression();
            Assert.Equal("compression2", compression.Detect(stored));
            Assert.Equal(Picture, compression.Decompress(stored));
            string size = string.Format("{0:### ### ### ###}", stored.data.Length);
            Assert.Equal(size, list.Items[0].SubItems[2].Text);
            Assert.Equal("2", method.Text);
            Assert.Equal(size, Private.Get<Label>(wt, "compressionCompressedSizeLV").Text);
            Assert.Equal("64 000", Private.Get<Label>(wt, "compressionOriginalSizeLV").Text.Trim());
            Assert.True(Private.Get<bool>(wt, "changed"));
        }
    }
}
