using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelriDor;
using Xunit;

public class PaletteTests : FolderTest
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ChoosingAPaletteEntryRedrawsThePicture(bool compressed)
    {
        // Every pixel has colour 1; the palette entry makes colour 1 full red.
        byte[] picture = Enumerable.Repeat((byte)1, 64000).ToArray();
        byte[] red = new byte[768];
        red[3] = 63;

        using (WT wt = new WT())
        {
            wt.Show();
            Private.Call(wt, "Import", Write("PIC.CPS",
                compressed ? new Compression().Compress(picture, 0, null) : picture));
            Private.Call(wt, "Import", Write("RED.PAL", red));
            ListView list = Private.Get<ListView>(wt, "packageLV");
            list.Items.Cast<ListViewItem>().Single(item => item.SubItems[1].Text == "PIC.CPS").Selected = true;
            Private.Call(wt, "ShowCompression");

            PictureBox box = Private.Get<PictureBox>(wt, "picturePB");
            // The built-in table's colour 1 is 0x2A, 0x00, 0x2A, scaled by 4.
            Assert.Equal(Color.FromArgb(168, 0, 168), ((Bitmap)box.Image).GetPixel(0, 0));

            ComboBox palettes = Private.Get<ComboBox>(wt, "paletteCBV");
            palettes.SelectedItem = "RED.PAL";
            Private.Call(wt, "paletteCBV_SelectionChangeCommitted", palettes, EventArgs.Empty);
            Assert.Equal(Color.FromArgb(252, 0, 0), ((Bitmap)box.Image).GetPixel(319, 199));
        }
    }
}
