/*
 * Tests the catalog tree in Config.Class: adding nodes under a parent, the derived layer and
 * ancestor path, moving a node, cascading delete, and binding the tree to an indented drop-down
 * list. Rows are looked up by name through IdOf, so the names a test adds are what link its steps.
 */
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;
using Xunit;

namespace AssetLib.Tests
{
    public class CatalogTests : DbTest
    {
        static long IdOf(Config.Class c, string name)
        {
            return (long)c.Query(" And A.CatalogName='" + name + "'").Rows[0]["ID"];
        }

        [Fact]
        public void CatalogTreeAddEditFindLayerCascadeDelete()
        {
            Config.Class c = new Config.Class();
            // A parent ID of "0" makes a root node.
            Assert.Equal(1, c.add("P", "电子设备", "0", "1", null));
            long parent = IdOf(c, "电子设备");
            Assert.Equal(1, c.add("C", "电脑", parent.ToString(), "1", null));
            long child = IdOf(c, "电脑");
            Assert.Equal(1, c.add("G", "笔记本", child.ToString(), "1", "备注"));
            long grand = IdOf(c, "笔记本");

            DataRow row = c.findItem(child.ToString()).Rows[0];
            Assert.Equal(2, c.getLayer(child.ToString()));
            // AncestorID lists the ancestors' IDs between pipes without the node itself, while
            // AncestorName joins the names root-first with -> and ends with the node.
            Assert.Equal("|" + parent + "|", row["AncestorID"]);
            Assert.Equal("电子设备->电脑", row["AncestorName"]);
            row = c.findItem(grand.ToString()).Rows[0];
            Assert.Equal(3, c.getLayer(grand.ToString()));
            Assert.Equal("|" + parent + "|" + child + "|", row["AncestorID"]);
            Assert.Equal("电子设备->电脑->笔记本", row["AncestorName"]);
            Assert.Equal(0L, c.Query(" And A.ID=" + child).Rows[0]["HasChild"]);

            Assert.Equal(1, c.update("C2", "台式电脑", null, null, null, child.ToString()));
            Assert.Equal("台式电脑", c.findItem(child.ToString()).Rows[0]["CatalogName"]);
            // Moving the grandchild under parent lowers its layer from 3 to 2 and rewrites both
            // ancestor columns.
            Assert.Equal(1, c.update("G", "笔记本", parent.ToString(), null, null, grand.ToString()));
            row = c.findItem(grand.ToString()).Rows[0];
            Assert.Equal(parent, row["FatherID"]);
            Assert.Equal(2, c.getLayer(grand.ToString()));
            Assert.Equal("|" + parent + "|", row["AncestorID"]);
            Assert.Equal("电子设备->笔记本", row["AncestorName"]);
            Assert.Equal(100, c.Edit(new Hashtable { { "Remark", "" }, { "OrderStr", "9" } }, child.ToString()).Code);
            Assert.Equal("9", c.findItem(child.ToString()).Rows[0]["OrderStr"]);

            // Deleting a node also removes its descendants and writes 处理成功 to the Response;
            // getLayer of a deleted ID gives 0.
            Assert.Equal(100, c.delete(parent));
            Assert.Contains("处理成功", Response.ToString());
            Assert.Equal(0, c.findItem(child.ToString()).Rows.Count);
            Assert.Equal(0, c.findItem(grand.ToString()).Rows.Count);
            Assert.Equal(0, c.getLayer(parent.ToString()));

            long id;
            Assert.Equal(100, c.Add(new Hashtable { { "CatalogName", "家具" }, { "FatherID", "0" }, { "Layer", "1" } }, out id).Code);
            Assert.Equal(id, IdOf(c, "家具"));
            Assert.True(c.queryAll().Rows.Count >= 1);
            Assert.True(c.findAll() >= 1);
        }

        [Fact]
        public void CatalogDropDownIndentedByLayer()
        {
            Config.Class c = new Config.Class();
            c.add(null, "车辆", "0", "1", null);
            long parent = IdOf(c, "车辆");
            c.add(null, "轿车", parent.ToString(), "1", null);
            long child = IdOf(c, "轿车");
            c.add(null, "电动轿车", child.ToString(), "1", null);
            long grand = IdOf(c, "电动轿车");

            DropDownList ddl = new DropDownList();
            c.BandSelect(ddl, null);
            // One item per catalog plus a leading ---请选择--- item, which stays selected when no
            // value is passed.
            Assert.Equal(c.queryAll().Rows.Count + 1, ddl.Items.Count);
            int p = ddl.Items.IndexOf(ddl.Items.FindByValue(parent.ToString()));
            int k = ddl.Items.IndexOf(ddl.Items.FindByValue(child.ToString()));
            int g = ddl.Items.IndexOf(ddl.Items.FindByValue(grand.ToString()));
            Assert.True(p >= 0 && p < k && k < g);
            Assert.Equal("车辆", ddl.Items[p].Text);
            // Each layer below the root adds two dashes before the name, and children follow their
            // parent in the list.
            Assert.Equal("--轿车", ddl.Items[k].Text);
            Assert.Equal("----电动轿车", ddl.Items[g].Text);
            Assert.Equal("---请选择---", ddl.SelectedItem.Text);

            ddl = new DropDownList();
            // Passing an ID selects that item.
            c.BandSelect(ddl, child.ToString());
            Assert.Equal(child.ToString(), ddl.SelectedValue);
        }
    }
}
