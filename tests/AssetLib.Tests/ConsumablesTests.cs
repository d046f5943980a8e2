/*
 * Exercises the consumables library against the shared test database: catalog trees, registering
 * and editing items, stock movements through Change.Action, the period stock report and the
 * change-record history. The add calls report a count or a code rather than the new row, so
 * helpers create a catalog or item and read it back by name or ID. Each test builds its own rows
 * and checks them through the library's query methods. Those methods take raw SQL fragments that
 * begin with " And ".
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using COSystemLib.Base;
using Xunit;

namespace AssetLib.Tests
{
    public class ConsumablesTests : DbTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own three library
        /// objects.
        /// </summary>
        readonly Consumables.Class catalogs = new Consumables.Class();
        readonly Consumables.Consumables items = new Consumables.Consumables();
        readonly Consumables.Change change = new Consumables.Change();

        long NewCatalog(string name, long father = 0)
        {
            // add returns 1 here rather than an ID, so the new row is looked up by name. Last
            // takes the final match when an earlier test left a catalog with the same name.
            Assert.Equal(1, catalogs.add(null, name, father.ToString(), "1", null));
            return (long)catalogs.queryAll().Rows.Cast<DataRow>().Last(r => (string)r["CatalogName"] == name)["ID"];
        }

        long NewItem(string code, long catalog, string amount = "10")
        {
            long id;
            // A result of 100 means success, and id receives the new row's ID. amount becomes the
            // starting stock: the default "10" reads back as NowAmouts 10.
            Assert.Equal(100, items.add(code, "耗材" + code, catalog.ToString(), "A4", "包", amount, "25", "", "2026-01-05", "2026-01-05", "", "库房", "", "", "", out id));
            return id;
        }

        DataRow Item(long id)
        {
            // The condition is appended to the query's own filter, so it must start with " And "
            // and refer to the item table by its alias A.
            return items.QueryAssets(" And A.ID=" + id).Rows[0];
        }

        long LastChange(long id)
        {
            // Treats the highest change ID as the item's newest record. The cast throws if the
            // item has no change rows, because Max then yields DBNull.
            return (long)Scalar("Select Max(ID) From Assets_ConsumablesChange Where ConsumablesID=" + id);
        }

        [Fact]
        public void ConsumablesCatalogTree()
        {
            long parent = NewCatalog("办公耗材"), child = NewCatalog("纸张", parent), grand = NewCatalog("复印纸", child);
            DataRow row = catalogs.findItem(grand.ToString()).Rows[0];
            // A child one level under a root is layer 2.
            Assert.Equal(2, catalogs.getLayer(child.ToString()));
            // AncestorID lists each ancestor of grand between pipes, root first, and leaves out
            // grand itself.
            Assert.Equal("|" + parent + "|" + child + "|", row["AncestorID"]);
            Assert.Equal("办公耗材->纸张->复印纸", row["AncestorName"]);
            Assert.Equal(1, catalogs.update(null, "打印纸", null, "2", null, grand.ToString()));
            Assert.Equal("打印纸", catalogs.findItem(grand.ToString()).Rows[0]["CatalogName"]);
            Assert.True(catalogs.findAll() >= 3);

            DropDownList ddl = new DropDownList();
            catalogs.BandSelect(ddl, null);
            // BandSelect lists a parent before its descendants and indents names with dashes. The
            // grandchild, renamed above, shows as "----打印纸".
            int p = ddl.Items.IndexOf(ddl.Items.FindByValue(parent.ToString())), g = ddl.Items.IndexOf(ddl.Items.FindByValue(grand.ToString()));
            Assert.True(p < g);
            Assert.Equal("----打印纸", ddl.Items[g].Text);
            // After binding, the placeholder option is the selected one.
            Assert.Equal("---请选择---", ddl.SelectedItem.Text);

            // Deleting the root returns 100 and also removes its descendants. getLayer reports 0
            // for a catalog that no longer exists.
            Assert.Equal(100, catalogs.delete(parent));
            Assert.Equal(0, catalogs.findItem(child.ToString()).Rows.Count);
            Assert.Equal(0, catalogs.getLayer(grand.ToString()));
        }

        [Fact]
        public void RegisterEditFindDeleteConsumables()
        {
            long catalog = NewCatalog("登记耗材");
            // Supplier rows are inserted positionally with an ID from NextID, then read back as
            // the highest ID.
            Exec("Insert Into CRM_PurveyCompany Values(" + NextID() + ",'文具公司')");
            long supplier = (long)Scalar("Select Max(ID) From CRM_PurveyCompany");
            long id = NewItem("HC-REG-1", catalog);
            DataRow r = Item(id);
            Assert.Equal(10.0, r["NowAmouts"]);
            Assert.Equal("登记耗材", r["ClassName"]);

            long dept = Dept("耗材登记部"), manager = User("赵六", dept);
            // The 16-argument update sets amount, supplier, department and manager. The empty spec
            // string is stored as DBNull, as the Spec check below shows.
            Assert.Equal(1, items.update("HC-REG-1", "新耗材", catalog.ToString(), "", "", "20", "30", supplier.ToString(), "", "", "", "", dept.ToString(), manager.ToString(), "", id.ToString()));
            r = Item(id);
            Assert.Equal(dept, r["DepartmentID"]);
            Assert.Equal("赵六", r["ManagerUserName"]);
            Assert.Equal(20.0, r["NowAmouts"]);
            Assert.Equal("文具公司", r["SupplierName"]);
            Assert.Equal(DBNull.Value, r["Spec"]);
            // The shorter overload edits name, catalog and spec; here Spec becomes "B5".
            Assert.Equal(1, items.update("改名耗材", catalog.ToString(), "B5", "", "", "", "", "", null, id.ToString()));
            Assert.Equal("B5", Item(id)["Spec"]);
            // TestID reports a code as taken unless it equals the second argument, which stands
            // for the record's own current code.
            Assert.True(items.TestID("HC-REG-1", null));
            Assert.False(items.TestID("HC-REG-1", "HC-REG-1"));

            // moved gets a change record and scrapped gets Status 2, while id and plain stay
            // untouched, to see which rows the list delete passes over.
            long moved = NewItem("HC-REG-2", catalog), scrapped = NewItem("HC-REG-3", catalog), plain = NewItem("HC-REG-4", catalog);
            new Consumables.Change().add(moved.ToString(), "6003", "", "", "", "", "1", "2026-01-06", "", null);
            Exec("Update Assets_ConsumablesInfo Set Status=2 Where ID=" + scrapped);
            // An ID list that is not plain numbers deletes nothing and returns 0.
            Assert.Equal(0, items.delete("1) or (1=1"));
            // Only two of the four rows are removed. moved is one of the survivors, since the int
            // overload below still deletes it and returns 1.
            Assert.Equal(2, items.delete(id + "," + moved + "," + scrapped + "," + plain));
            Assert.Equal(2, items.QueryAssets(" And A.ID In(" + id + "," + moved + "," + scrapped + "," + plain + ")").Rows.Count);
            Assert.Equal(1L, Scalar("Select Count(*) From Assets_ConsumablesChange Where ConsumablesID=" + moved));
            Assert.Equal(1, items.delete((int)moved));
        }

        [Fact]
        public void StockInIssueAndScrap()
        {
            long catalog = NewCatalog("库存耗材");
            long dept = Dept("耗材部"), user = User("王五", dept);
            // The supplier ID comes from NextID, so the test knows it before inserting the row.
            long supplier = NextID();
            Exec("Insert Into CRM_PurveyCompany Values(" + supplier + ",'纸业公司')");
            long id = NewItem("HC-STOCK-1", catalog);
            // deal is the operator ID the fixture put in the session.
            string deal = UserID.ToString();

            // Action returns a ReturnCode whose Code is 100 on success. This action with amount 5
            // raises both NowAmouts and Amouts from 10 to 15 and links the supplier, whose name
            // Item then shows.
            Assert.Equal(100, change.Action(id.ToString(), "6001", "2026-02-01", deal, "入库", "5", "125", supplier.ToString()).Code);
            DataRow r = Item(id);
            Assert.Equal(15.0, r["NowAmouts"]);
            Assert.Equal(15.0, r["Amouts"]);
            Assert.Equal("纸业公司", r["SupplierName"]);
            // The next two actions take away 4 and 1, so 15 - 4 - 1 = 10.
            Assert.Equal(100, change.Action(id.ToString(), "6002", "2026-02-02", deal, "领用", "4", user.ToString()).Code);
            Assert.Equal(100, change.Action(id.ToString(), "6009", "2026-03-01", deal, "报废", "1").Code);
            Assert.Equal(10.0, Item(id)["NowAmouts"]);
            DataTable rows = change.QueryChange(" And A.ConsumablesID=" + id);
            // QueryChange lists an item's records newest first.
            Assert.Equal(new[] { "6009", "6002", "6001" }, rows.Rows.Cast<DataRow>().Select(x => (string)x["SubjectCode"]));
            // Row 1 is the 6002 record. It carries the receiving user and department and the stock
            // right after it: 15 - 4 = 11.
            Assert.Equal("王五", rows.Rows[1]["NowUserName"]);
            Assert.Equal("耗材部", rows.Rows[1]["NowDepartmentName"]);
            Assert.Equal(11.0, rows.Rows[1]["NowAmount"]);
            // An item ID with no row makes Action return a negative code rather than throw.
            Assert.True(change.Action("99999999", "6002", "2026-02-02", deal, "", "1").Code < 0);
        }

        [Fact]
        public void ConsumablesStockReport()
        {
            long id = NewItem("HC-RPT-1", NewCatalog("报表耗材"));
            long user = User("孙七", Dept("报表部"));
            string deal = UserID.ToString();
            // Starting stock is 10. The four actions add 3 in January, add 5 and take 4 in
            // February, and take 1 in March.
            change.Action(id.ToString(), "6001", "2026-01-20", deal, "", "3", "0", "");
            change.Action(id.ToString(), "6001", "2026-02-01", deal, "", "5", "0", "");
            change.Action(id.ToString(), "6002", "2026-02-02", deal, "", "4", user.ToString());
            change.Action(id.ToString(), "6009", "2026-03-01", deal, "", "1");

            // With a February window, InAmount and OutAmount count only February's actions: 5 in
            // and 4 out. The expected NowAmount of 13 equals 10 + 3 + 5 - 4 - 1.
            DataRow feb = items.ConsumablesList("2026-02-01", "2026-02-28").Rows.Cast<DataRow>().Single(x => (long)x["ID"] == id);
            Assert.Equal(5.0, feb["InAmount"]);
            Assert.Equal(4.0, feb["OutAmount"]);
            Assert.Equal(13.0, feb["NowAmount"]);
            // Empty dates cover every action: 3 + 5 = 8 in and 4 + 1 = 5 out. The starting 10 is
            // not counted as an inflow.
            DataRow all = items.ConsumablesList("", "").Rows.Cast<DataRow>().Single(x => (long)x["ID"] == id);
            Assert.Equal(8.0, all["InAmount"]);
            Assert.Equal(5.0, all["OutAmount"]);
        }

        [Fact]
        public void ConsumablesChangeRecords()
        {
            long catalog = NewCatalog("记录耗材");
            long dept = Dept("记录部"), user = User("赵六", dept);
            long id = NewItem("HC-REC-1", catalog), other = NewItem("HC-REC-2", catalog);
            string deal = UserID.ToString();
            change.Action(id.ToString(), "6001", "2026-02-01", deal, "", "5", "0", "");
            // Each record's ID is captured right after its action, so the ordering can be checked
            // by ID.
            long first = LastChange(id);
            change.Action(id.ToString(), "6002", "2026-02-03", deal, "", "2", user.ToString());
            long second = LastChange(id);
            change.Action(other.ToString(), "6001", "2026-02-02", deal, "", "1", "0", "");

            DataTable rows = change.QueryChange(" And A.ConsumablesID In(" + id + "," + other + ")");
            // Records are ordered by operation date, newest first, not by ID. other's record was
            // inserted last, but its date, 2026-02-02, sorts between the other two.
            Assert.Equal(new[] { second, LastChange(other), first }, rows.Rows.Cast<DataRow>().Select(x => (long)x["ID"]));
            // IsLast is "1" on the newest record of each item and "0" on older ones.
            Assert.Equal(new[] { "1", "1", "0" }, rows.Rows.Cast<DataRow>().Select(x => (string)x["IsLast"]));
            // GetLastChangeDate gives the date of the record before the given one, here first on
            // 2026-02-01.
            Assert.Equal(new DateTime(2026, 2, 1), change.GetLastChangeDate(id.ToString(), second.ToString()));

            // Editing the record rewrites its user, amount, date and remark. It also sets the
            // item's manager to that user.
            Assert.Equal(100, change.ActionUpdate(user.ToString(), "2", "2026-02-04", deal, "改", second.ToString()));
            DataRow c = change.QueryChange(" And A.ID=" + second).Rows[0];
            Assert.Equal("改", c["Remark"]);
            Assert.StartsWith("2026-02-04", (string)c["OpDate"]);
            Assert.Equal(user, Item(id)["ManagerUserID"]);

            // Cancelling removes the record and clears the manager it had set.
            Assert.Equal(100, change.ActionCancel(second.ToString()));
            Assert.Equal(0, change.QueryChange(" And A.ID=" + second).Rows.Count);
            Assert.Equal(DBNull.Value, Item(id)["ManagerUserID"]);

            Assert.Equal(1, change.add(id.ToString(), "6003", "", "", dept.ToString(), user.ToString(), "1", "2026-02-05", deal, "调拨"));
            long added = LastChange(id);
            Assert.Equal(1, change.update(id.ToString(), "6003", "", "", "", user.ToString(), "3", "2026-02-06", deal, "再改", added.ToString()));
            Assert.Equal(3.0, change.QueryChange(" And A.ID=" + added).Rows[0]["Amount"]);
            // The int delete takes a change ID and returns 1 for the one row removed.
            Assert.Equal(1, change.delete((int)added));
            // The string Delete takes an item ID and removes its remaining records. Only first is
            // left after the cancel, so the result is 1.
            Assert.Equal(1, change.Delete(id.ToString()));
            Assert.Equal(0, change.QueryChange(" And A.ConsumablesID=" + id).Rows.Count);
        }
    }
}
