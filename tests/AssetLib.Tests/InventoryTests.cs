/*
 * Covers stocktake plans. Inventory.Add opens a plan for all departments or for one department,
 * optionally with its sub-departments and a type filter, and returns the new plan ID as a string
 * or a negative code. A plan's detail rows list the assets to count. InventoryDetail records a
 * result per row, and Over closes the plan once every row has one. Assets are made with chosen
 * statuses and types to show which ones a plan picks up.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace AssetLib.Tests
{
    public class InventoryTests : DbTest
    {
        static long[] Details(string plan)
        {
            // Sorted ascending, so lists compare regardless of query order.
            return Rows("Select AssetsID From Assets_InventoryDetail Where InventoryID=" + plan).Rows.Cast<DataRow>().Select(r => (long)r[0]).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void OpenStocktakePlans()
        {
            long catalog = Catalog("盘点计划类");
            // b sits under a, c is unrelated, and empty has no assets.
            long a = Dept("总部"), b = Dept("分部", a), c = Dept("别部"), empty = Dept("空部");
            long a0 = NewAsset("ZC-PLAN-0", catalog, a), b1 = NewAsset("ZC-PLAN-1", catalog, b, status: "1"), a5 = NewAsset("ZC-PLAN-5", catalog, a, status: "5", typeId: "2");
            // Assets with statuses 2, 3 and 4 are expected to stay off the plan, as checked below.
            long[] gone = { NewAsset("ZC-PLAN-2", catalog, a, status: "2"), NewAsset("ZC-PLAN-3", catalog, a, status: "3"), NewAsset("ZC-PLAN-4", catalog, a, status: "4") };
            long c0 = NewAsset("ZC-PLAN-C", catalog, c);
            Asset.Inventory inv = new Asset.Inventory();

            string all = inv.Add("", "全部盘点", false, -1);
            long[] listed = Details(all);
            // Subset rather than equality, since assets left by other tests are also listed.
            Assert.Subset(new System.Collections.Generic.HashSet<long>(listed), new System.Collections.Generic.HashSet<long> { a0, b1, a5, c0 });
            Assert.Empty(listed.Intersect(gone));
            // While a plan covering everything is open, a second plan for everything, or for a and
            // its sub-departments, is refused with "-1".
            Assert.Equal("-1", inv.Add("", "再开", false, -1));
            Assert.Equal("-1", inv.Add(a.ToString(), "再开", true, -1));
            DataRow plan = inv.Query(" And A.ID=" + all).Rows[0];
            // Sum is the number of detail rows. Count stays DBNull while no result is recorded.
            Assert.Equal((long)listed.Length, plan["Sum"]);
            Assert.Equal(System.DBNull.Value, plan["Count"]);
            Assert.Equal("100", inv.Del(long.Parse(all)));

            // A department with no assets to count yields "-2".
            Assert.Equal("-2", inv.Add(empty.ToString(), "", false, -1));
            // Type 1 with sub-departments takes a0 and b1 but not a5, whose type is 2.
            string sub = inv.Add(a.ToString(), "", true, 1);
            Assert.Equal(new[] { a0, b1 }, Details(sub));
            // The open plan on a and its sub-departments already covers b, so the result is "-1".
            // c overlaps neither and is accepted.
            Assert.Equal("-1", inv.Add(b.ToString(), "", false, -1));
            string other = inv.Add(c.ToString(), "", false, -1);
            Assert.Equal(new[] { c0 }, Details(other));
            inv.Del(long.Parse(sub));
            inv.Del(long.Parse(other));

            // Without sub-departments, b1 is left out. -1 applies no type filter, so a5 is kept.
            string own = inv.Add(a.ToString(), "", false, -1);
            Assert.Equal(new[] { a0, a5 }, Details(own));
            inv.Del(long.Parse(own));
            // AddForZT takes a comma list of types, stored as given in AssetesType.
            string zt = inv.AddForZT(a.ToString(), "", true, "1,2");
            Assert.Equal(new[] { a0, b1, a5 }, Details(zt));
            Assert.Equal("1,2", inv.Query(" And A.ID=" + zt).Rows[0]["AssetesType"]);
            inv.Del(long.Parse(zt));

            // A row added under that parameter code shows up in GetAssetsType.
            Exec("Insert Into System_ParamValue Values(" + NextID() + ",'10102003','PLAN','盘点类型')");
            Assert.Contains(inv.GetAssetsType().Rows.Cast<DataRow>(), r => (string)r["ParamValueName"] == "盘点类型");
        }

        long OpenPlan(string name, out long first, out long second)
        {
            long catalog = Catalog(name + "类");
            long dept = Dept(name + "部");
            NewAsset("ZC-" + name + "-1", catalog, dept);
            NewAsset("ZC-" + name + "-2", catalog, dept);
            long plan = long.Parse(new Asset.Inventory().Add(dept.ToString(), name, false, -1));
            DataTable details = new Asset.InventoryDetail().Query(" And A.InventoryID=" + plan);
            // first comes from the second row the query returns and second from the first.
            // RecordStocktakeResults expects first to be the detail for the "-1" asset.
            first = (long)details.Rows[1]["ID"];
            second = (long)details.Rows[0]["ID"];
            return plan;
        }

        [Fact]
        public void RecordStocktakeResults()
        {
            long first, second;
            long plan = OpenPlan("盘点结果", out first, out second);
            // This parameter row gives status 1 the display name that the query returns as
            // ParamValueName.
            Exec("Insert Into System_ParamValue Values(" + NextID() + ",'1010201305','1','盘盈')");
            Asset.InventoryDetail detail = new Asset.InventoryDetail();
            Assert.Equal("100", detail.Add(first, 1, 0, "已盘"));
            DataRow row = detail.Query(" And A.ID=" + first).Rows[0];
            Assert.Equal(1L, row["Status"]);
            Assert.Equal("已盘", row["Remark"]);
            // The recording user comes from the session UserID set by the fixture.
            Assert.Equal(UserID, row["UserID"]);
            Assert.Equal("盘盈", row["ParamValueName"]);
            Assert.Equal("盘点结果类", row["CatalogName"]);
            Assert.Equal("ZC-盘点结果-1", row["AID"]);
            Assert.Equal(0L, detail.Query(" And A.ID=" + second).Rows[0]["Status"]);

            // Deleting a detail removes only that row from the plan.
            Assert.Equal("100", detail.Delete(second));
            Assert.Equal(new[] { first }, detail.Query(" And A.InventoryID=" + plan).Rows.Cast<DataRow>().Select(r => (long)r["ID"]));
            new Asset.Inventory().Del(plan);
        }

        [Fact]
        public void FinishOrDropAStocktakePlan()
        {
            long first, second;
            long plan = OpenPlan("盘点结束", out first, out second);
            Asset.Inventory inv = new Asset.Inventory();
            Asset.InventoryDetail detail = new Asset.InventoryDetail();
            detail.Add(first, 1, 0, "");
            // While any detail is unrecorded, Over returns "1" and leaves the plan open: Status 0
            // and no EndDate.
            Assert.Equal("1", inv.Over(plan));
            DataRow open = inv.Query(" And A.ID=" + plan).Rows[0];
            Assert.Equal(0L, open["Status"]);
            Assert.Equal(1L, open["Count"]);
            Assert.Equal(System.DBNull.Value, open["EndDate"]);
            detail.Add(second, 1, 0, "");
            // Once both details are recorded, Over returns "0", sets Status to 1 and fills
            // EndDate.
            Assert.Equal("0", inv.Over(plan));
            DataRow done = inv.Query(" And A.ID=" + plan).Rows[0];
            Assert.Equal(1L, done["Status"]);
            Assert.NotEqual(System.DBNull.Value, done["EndDate"]);

            // Del removes the plan together with its detail rows.
            Assert.Equal("100", inv.Del(plan));
            Assert.Equal(0, inv.Query(" And A.ID=" + plan).Rows.Count);
            Assert.Equal(0, detail.Query(" And A.InventoryID=" + plan).Rows.Count);
        }
    }
}
