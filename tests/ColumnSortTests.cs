using System;
using System.Linq;
using System.Windows.Forms;
using PelriDor;
using Xunit;

public class ColumnSortTests
{
    static string[] Names(ListView list)
    {
        return list.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
    }

    [Fact]
    public void HeaderClickSortsByItsColumnAndASecondClickReverses()
    {
        using (WT wt = new WT())
        {
            wt.Show();
            ListView list = Private.Get<ListView>(wt, "packageLV");
            int index = 0;
            foreach (string name in new[] { "B.DAT", "c.col", "a.txt" })
            {
                Content content = new Content();
                content.fileName = name;
                content.data = new byte[(index + 1) * 100];
                content.index = index++;
                Private.Call(wt, "AddListViewItem", content);
            }

            // The list starts sorted by Name, ignoring case.
            Assert.Equal(new[] { "a.txt", "B.DAT", "c.col" }, Names(list));

            Private.Call(wt, "packageLV_ColumnClick", list, new ColumnClickEventArgs(2));
            Assert.Equal(new[] { "B.DAT", "c.col", "a.txt" }, Names(list));

            Private.Call(wt, "packageLV_ColumnClick", list, new ColumnClickEventArgs(2));
            Assert.Equal(new[] { "a.txt", "c.col", "B.DAT" }, Names(list));
        }
    }
}
