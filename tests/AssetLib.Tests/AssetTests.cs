/*
 * Exercises the Asset class against the test database: registering, editing and listing assets
 * under department rights, deleting, building and checking asset codes, stock checks, compensation
 * sums and workflow state from the BPMDB tables. Each test builds its own catalog, department and
 * asset rows through the DbTest helpers. It then reads them back through Asset's queries, so the
 * assertions check both the return codes and what was stored.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace AssetLib.Tests
{
    public class AssetTests : DbTest
    {
        [Fact]
        public void RegisterAnAsset()
        {
            Asset.Asset a = new Asset.Asset();
            long id = NewAsset("ZC-REG-000", Catalog("登记类"), Dept("登记部"));
            Assert.Equal(id, a.Query(" And A.AssetsID='ZC-REG-000'").Rows[0]["ID"]);
            long other;
            // Code 100 means success, and the new ID comes back through the out parameter.
            Assert.Equal(100, a.Add(new Hashtable { { "AssetsName", "打印机" }, { "Remark", "" }, { "FinanceDate", "2026-04-08" } }, out other).Code);
            DataRow r = a.Query(" And A.ID=" + other).Rows[0];
            Assert.Equal("打印机", r["AssetsName"]);
            // The empty Remark is stored as NULL, not as an empty string.
            Assert.Equal(System.DBNull.Value, r["Remark"]);
            // AccountMonth is the finance date's year times 100 plus its month: 2026 * 100 + 4 =
            // 202604.
            Assert.Equal(202604L, r["AccountMonth"]);
        }

        [Fact]
        public void FindAndListAssets()
        {
            long catalog = Catalog("办公设备");
            long dept = Dept("行政部");
            Asset.Asset a = new Asset.Asset();
            long id = NewAsset("ZC-REG-001", catalog, dept);

            DataTable dt = a.QueryAssets(" And A.AssetsID='ZC-REG-001'");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(id, dt.Rows[0]["ID"]);
            Assert.Equal("办公设备", dt.Rows[0]["ClassName"]);
            // A newly registered asset has the status 未使用.
            Assert.Equal("未使用", dt.Rows[0]["StatusName"]);
            Assert.Equal("资产ZC-REG-001", a.Query(" And A.ID=" + id).Rows[0]["AssetsName"]);
            Assert.Equal("未使用", a.MyAssets(" And A.ID=" + id).Rows[0]["StatusName"]);
            Assert.Equal("办公设备", a.QueryAssets2(" And A.ID=" + id).Rows[0]["ClassName"]);
            Assert.Equal(1, a.QueryAssets(" And A.ID=" + id, id).Rows.Count);
            Assert.Equal(id, a.QueryDepartmentAsset(dept.ToString(), "").Rows[0]["ID"]);
            // The non-numeric entry "x" adds no row, so only the real asset comes back; a list
            // holding only "x" gives an empty table.
            DataTable list = a.GetAssetByIdList(new[] { id.ToString(), "x" });
            Assert.Equal("ZC-REG-001", list.Rows[0]["AssetsID"]);
            Assert.Equal(0, a.QueryAssets(" And A.AssetsID='no-such-code'").Rows.Count);
            Assert.Equal(0, a.GetAssetByIdList(new[] { "x" }).Rows.Count);

            // Once the session names managed departments, QueryAssets hides the asset until the
            // current user has a System_UserDepartmentRight row for its department.
            System.Web.HttpContext.Current.Session["ManageDepartmentsID"] = dept.ToString();
            Assert.Equal(0, a.QueryAssets(" And A.ID=" + id).Rows.Count);
            Exec("Insert Into System_UserDepartmentRight Values(" + UserID + "," + dept + ")");
            Assert.Equal(1, a.QueryAssets(" And A.ID=" + id).Rows.Count);
        }

        /// <summary>
        /// update takes its fields by position: the helper puts its own arguments in the code,
        /// spec, amount, original-value and place slots, the asset ID second to last, and blanks or
        /// null elsewhere.
        /// </summary>
        static string Update(Asset.Asset a, long id, string code, string spec, string amouts, string orgValue, string place)
        {
            return a.update(code, "F1", "新名称", null, spec, "", "", "", "", amouts, orgValue, "", "", "", "", "", place, "", "", "",
                "改", "", "", "", "", "", "", "", "", "", "", "", "", "0", "0", "", 0, id.ToString(), "").ToString();
        }

        [Fact]
        public void EditAsset()
        {
            long catalog = Catalog("编辑类");
            long id = NewAsset("ZC-EDIT-001", catalog, Dept("编辑部"));
            Asset.Asset a = new Asset.Asset();
            // update reports success as the string "1".
            Assert.Equal("1", Update(a, id, "ZC-EDIT-002", "", "", "", "二楼"));
            DataRow r = a.Query(" And A.ID=" + id).Rows[0];
            Assert.Equal("ZC-EDIT-002", r["AssetsID"]);
            Assert.Equal("新名称", r["AssetsName"]);
            // Blank spec and brand become NULL, and blank amount and value become 0.0.
            Assert.Equal(System.DBNull.Value, r["Spec"]);
            Assert.Equal(System.DBNull.Value, r["Brand"]);
            Assert.Equal(0.0, r["Amouts"]);
            Assert.Equal(0.0, r["OrgValue"]);
            Assert.Equal("二楼", r["Place"]);

            // Edit changes only the keys given, and a Spec of a single space counts as blank and
            // is stored as NULL.
            Assert.Equal(100, a.Edit(new Hashtable { { "Brand", "华为" }, { "Spec", " " } }, id).Code);
            r = a.Query(" And A.ID=" + id).Rows[0];
            Assert.Equal("华为", r["Brand"]);
            Assert.Equal(System.DBNull.Value, r["Spec"]);

            // This overload sets only Place, so the Brand from the earlier Edit stays.
            Assert.Equal(1, a.Update("三楼", id.ToString()));
            r = a.Query(" And A.ID=" + id).Rows[0];
            Assert.Equal("三楼", r["Place"]);
            Assert.Equal("华为", r["Brand"]);
        }

        [Fact]
        public void DeleteOnlyAssetsWithPurchaseRecordsAlone()
        {
            long catalog = Catalog("删除类");
            long dept = Dept("删除部");
            long plain = NewAsset("ZC-DEL-001", catalog, dept), bought = NewAsset("ZC-DEL-002", catalog, dept), issued = NewAsset("ZC-DEL-003", catalog, dept);
            Asset.Change c = new Asset.Change();
            // Code 6001 is the purchase record; issued also gets a 6002 record below, and that
            // record is what keeps it from being deleted.
            Assert.Equal(1, c.add(bought.ToString(), "6001", "", "", "", "", "1", "2026-01-05", "", null));
            Assert.Equal(1, c.add(issued.ToString(), "6001", "", "", "", "", "1", "2026-01-05", "", null));
            Assert.Equal(1, c.add(issued.ToString(), "6002", "", "", dept.ToString(), UserID.ToString(), "1", "2026-01-06", "", null));
            Exec("Insert Into Assets_DepreciateDetail(AccountMonth,AssetsID,DepreciateSum) Values(202601," + bought + ",100)");
            Asset.Asset a = new Asset.Asset();

            // plain and bought are deleted (count 2) together with bought's change and
            // depreciation rows; the padded " x " entry is skipped, and issued survives with both
            // of its records.
            Assert.Equal(2, a.delete(plain + ", x ," + bought + "," + issued));
            Assert.Equal(0, a.Query(" And A.ID In(" + plain + "," + bought + ")").Rows.Count);
            Assert.Equal(0L, Scalar("Select Count(*) From Assets_AssetsChange Where AssetsID=" + bought));
            Assert.Equal(0L, Scalar("Select Count(*) From Assets_DepreciateDetail Where AssetsID=" + bought));
            Assert.Equal(1, a.Query(" And A.ID=" + issued).Rows.Count);
            Assert.Equal(2L, Scalar("Select Count(*) From Assets_AssetsChange Where AssetsID=" + issued));
            // Text that is not a list of IDs deletes nothing, so "1 or 1=1" returns 0.
            Assert.Equal(0, a.delete("1 or 1=1"));

            // The int overload deletes the asset even though it has an issue record.
            Assert.Equal(1, a.delete((int)issued));
            Assert.Equal(0, a.Query(" And A.ID=" + issued).Rows.Count);
        }

        [Fact]
        public void AssetCodesFromTemplateAndUniqueness()
        {
            long catalog = Catalog("编码类", "BM");
            long type = NextID();
            Exec("Insert Into System_ParamValue Values(" + type + ",'10102003','T9','九类')");
            long company = Dept("编码公司");
            Asset.Asset a = new Asset.Asset();
            // The placeholders become the catalog code BM, the type's parameter code T9 and the
            // company code, which the expected value shows as D followed by the department ID.
            Assert.Equal("BM-T9-D" + company + "-001", a.GetCode((int)catalog, (int)type, company.ToString(), "{CatalogID}-{TypeID}-{CompanyCode}-001"));

            NewAsset("ZC-CODE-001", catalog, company);
            // TestAssetID is true when the code is already taken; passing the same code as the
            // second argument treats it as the asset's own code and gives false.
            Assert.True(a.TestAssetID("ZC-CODE-001", null));
            Assert.False(a.TestAssetID("ZC-CODE-001", "ZC-CODE-001"));
            Assert.False(a.TestAssetID("ZC-CODE-999", ""));
            // TestAllAssetID also searches the BPM approval table, so a code found only there
            // counts as taken after the insert.
            Assert.True(a.TestAllAssetID("ZC-CODE-001"));
            Assert.False(a.TestAllAssetID("ZC-CODE-BPM"));
            Exec("Insert Into BPMDB..BPM_固定资产审批流程子表 Values(1, 'ZC-CODE-BPM')");
            Assert.True(a.TestAllAssetID("ZC-CODE-BPM"));
        }

        [Fact]
        public void CheckAndUncheck()
        {
            long catalog = Catalog("盘点类");
            long dept = Dept("盘点部");
            string ids = NewAsset("ZC-CHK-001", catalog, dept) + "," + NewAsset("ZC-CHK-002", catalog, dept);
            Asset.Asset a = new Asset.Asset();
            // RowNum counts the rows whose IsCheck changed: 2 the first time, and 0 once both are
            // already checked.
            Assert.Equal(2L, a.Check(ids).Rows[0]["RowNum"]);
            Assert.Equal(2, a.Query(" And A.ID In(" + ids + ") And A.IsCheck=1").Rows.Count);
            Assert.Equal(0L, a.Check(ids).Rows[0]["RowNum"]);
            Assert.Equal(2L, a.UnCheck(ids).Rows[0]["RowNum"]);
            Assert.Equal(2, a.Query(" And A.ID In(" + ids + ") And A.IsCheck=0").Rows.Count);
        }

        [Fact]
        public void AccountMonthAndCompensation()
        {
            Asset.Asset a = new Asset.Asset();
            // GetAccountMonth gives the number of months from the date to today, so this check
            // depends on the current date.
            Assert.Equal(3, a.GetAccountMonth(System.DateTime.Today.AddMonths(-3)));
            Assert.Equal(0, a.GetAccountMonth(System.DateTime.Today));

            long catalog = Catalog("赔偿类");
            long dept = Dept("赔偿部");
            long id = NewAsset("ZC-LOSE-001", catalog, dept);
            System.DateTime lose = new System.DateTime(2026, 6, 15);
            Assert.Equal(100, a.Edit(new Hashtable { { "FinanceDate", "2026-03-01" }, { "AmendsMonth", "12" } }, id).Code);
            Assert.Equal(202603L, Scalar("Select AccountMonth From Assets_AssetsInfo Where ID=" + id));
            // With 12 compensation months and 3 months gone from March to June, the numbers fit
            // 1200 * 9 / 12 = 900, where 1200 is the full amount shown when AmendsMonth is 0.
            Assert.Equal(900m, a.GetAmendsSum(" And A.ID=" + id, lose));
            a.Edit(new Hashtable { { "FinanceDate", "2025-01-01" } }, id);
            // From January 2025 to June 2026 is 17 months, past the 12, so nothing is owed.
            Assert.Equal(0m, a.GetAmendsSum(" And A.ID=" + id, lose));
            a.Edit(new Hashtable { { "AmendsMonth", "0" } }, id);
            Assert.Equal(1200m, a.GetAmendsSum(" And A.ID=" + id, lose));
        }

        [Fact]
        public void WorkflowStateFromBpmDatabase()
        {
            Asset.Asset a = new Asset.Asset();
            DataTable used = a.GetUsedAssetsTable();
            // With every BPM table present, tb covers 0 to 4.
            Assert.Equal(new[] { 0L, 1L, 2L, 3L, 4L }, used.Rows.Cast<DataRow>().Select(r => (long)r["tb"]).OrderBy(x => x));
            // Removing the table's sysobjects entry makes GetUsedAssetsTable leave out tb 2; the
            // finally block restores the entry so later tests see the table again.
            Exec("Delete BPMDB..sysobjects Where name='BPM_固定资产审批流程子表'");
            try
            {
                Assert.DoesNotContain(2L, a.GetUsedAssetsTable().Rows.Cast<DataRow>().Select(r => (long)r["tb"]));
            }
            finally
            {
                Exec("Insert Into BPMDB..sysobjects Values('BPM_固定资产审批流程子表','U')");
            }

            Exec("Insert Into BPMDB..BPM_固定资产审批流程子表 Values(7001,'ZC-BPM-001') Insert Into BPMDB..BPM_固定资产转移审批流程 Values(7002,'ZC-BPM-002') Insert Into BPMDB..BPM_固定资产转移申请流程子表 Values(7003,'ZC-BPM-003')");
            Exec("Insert Into BPMDB..BPMInstTasks Values(7001,'SN-7001','Running') Insert Into BPMDB..BPMInstTasks Values(7002,'SN-7002','Finished') Insert Into BPMDB..BPMInstTasks Values(7003,'SN-7003','Running')");
            // Only the two Running tasks come back, in the order 001 then 003; 7002 is Finished
            // and is left out.
            DataTable state = a.GetActionState("ZC-BPM-001,ZC-BPM-002,ZC-BPM-003");
            Assert.Equal(2, state.Rows.Count);
            Assert.Equal("ZC-BPM-003", state.Rows[1]["AssetsID"]);
            Assert.Equal("ZC-BPM-001", state.Rows[0]["AssetsID"]);
            Assert.Equal("SN-7001", state.Rows[0]["SerialNum"]);
            Assert.Equal(7001L, state.Rows[0]["TaskID"]);
        }
    }
}
