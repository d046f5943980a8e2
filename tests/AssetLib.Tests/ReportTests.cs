/*
 * Checks the depreciation run and the asset reports against assets built through the fixture.
 * Depreciation is computed per month from each asset's original value, FinanceDate and
 * AmendsMonth. Repeated runs and the log are checked as well. The list, loss and summary reports
 * filter by department, catalog, dates and change subject. Tests expect IDs back in creation
 * order.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace AssetLib.Tests
{
    public class ReportTests : DbTest
    {
        readonly Asset.Asset asset = new Asset.Asset();

        static long[] Ids(DataTable dt)
        {
            // Keeps the query's order, so the comparisons also check ordering.
            return dt.Rows.Cast<DataRow>().Select(r => (long)r["ID"]).ToArray();
        }

        [Fact]
        public void MonthlyDepreciation()
        {
            Asset.Depreciate dep = new Asset.Depreciate();
            Assert.Equal(DateTime.Now.ToString("yyyyMM"), dep.ShowAccount().Rows[0][0].ToString());
            long catalog = Catalog("折旧类");
            long dept = Dept("折旧部");
            long used = NewAsset("ZC-DEP-1", catalog, dept), none = NewAsset("ZC-DEP-2", catalog, dept), done = NewAsset("ZC-DEP-3", catalog, dept);
            // NewAsset's default original value is 1200, and over 12 months that gives 1200 / 12 =
            // 100 per month.
            asset.Edit(new Hashtable { { "FinanceDate", "2026-01-01" }, { "AmendsMonth", "12" } }, used);
            asset.Edit(new Hashtable { { "FinanceDate", "2026-01-01" }, { "AmendsMonth", "0" } }, none);
            asset.Edit(new Hashtable { { "FinanceDate", "2025-01-01" }, { "AmendsMonth", "12" } }, done);

            DataTable month = dep.DepreciateCalc(202601);
            DataRow row = month.Rows.Cast<DataRow>().Single(r => (long)r["AssetsID"] == used);
            Assert.Equal(100.0, row["DepreciateSum"]);
            // none has zero months, and done's twelve months start from 2025-01, so neither is
            // expected in the 202601 results.
            Assert.DoesNotContain(month.Rows.Cast<DataRow>(), r => (long)r["AssetsID"] == none || (long)r["AssetsID"] == done);
            // After the run, the account list holds exactly 202601 and 202602.
            Assert.Equal(new[] { "202601", "202602" }, dep.ShowAccount().Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(x => x));

            // Running the same month again still leaves one row for the asset and one log row.
            dep.DepreciateCalc(202601);
            DataTable q = dep.Query(" And A.AccountMonth=202601 And A.AssetsID=" + used);
            Assert.Equal(1, q.Rows.Count);
            Assert.Equal("资产ZC-DEP-1", q.Rows[0]["AssetsName"]);
            Assert.Equal("ZC-DEP-1", q.Rows[0]["AssetsCode"]);
            DataTable log = dep.QueryLog(" And A.AccountMonth=202601");
            Assert.Equal(1, log.Rows.Count);
            // The log names the operator held in the session.
            Assert.Equal("操作员", log.Rows[0]["UserName"]);
            // A month of 13 is rejected with an Exception.
            Assert.Throws<Exception>(() => dep.DepreciateCalc(202613));
        }

        [Fact]
        public void AssetListReportAndDepartmentSummary()
        {
            long k1 = Catalog("清单类一"), k2 = Catalog("清单类二");
            long x = Dept("清单部"), y = Dept("清单别部");
            // Original values are 1000, 500 and 300, and y1 keeps the default of 1200.
            long x1 = NewAsset("ZC-LIST-1", k1, x, "1000"), x2 = NewAsset("ZC-LIST-2", k2, x, "500"), x3 = NewAsset("ZC-LIST-3", k1, x, "300"), y1 = NewAsset("ZC-LIST-4", k1, y);
            foreach (long id in new[] { x1, x2, x3 }) asset.Edit(new Hashtable { { "DepartmentID", x.ToString() } }, id);
            asset.Edit(new Hashtable { { "DepartmentID", y.ToString() } }, y1);
            asset.Edit(new Hashtable { { "BuyDate", "2026-03-01" } }, x3);
            new Asset.Change().add(x1.ToString(), "6009", "", "", "", "", "1", "2026-02-01", "", null);

            Assert.Equal(new[] { x1, x2, x3 }, Ids(asset.AssetsList("", "", "", x.ToString(), "", "", "", "", "")));
            Assert.Equal(new[] { x1, x3, y1 }, Ids(asset.AssetsList("", "", "", "", "", k1.ToString(), "", "", "")));
            // The last argument filters by change subject, which matches only x1's record.
            Assert.Equal(new[] { x1 }, Ids(asset.AssetsList("", "", "", x.ToString(), "", "", "", "", "6009")));
            // The first argument bounds BuyDate from below. Only x3, bought 2026-03-01, passes;
            // the others date from 2026-01-05.
            Assert.Equal(new[] { x3 }, Ids(asset.AssetsList("2026-02-01", "", "", x.ToString(), "", "", "", "", "")));
            Assert.Equal("清单部", asset.AssetsList("", "", "ZC-LIST-1", "", "", "", "", "", "").Rows[0]["DepartmentName"]);
            // With no filters, every asset in the table is returned.
            Assert.Equal(Convert.ToInt64(Scalar("Select Count(*) From Assets_AssetsInfo")), asset.AssetsList("", "", "", "", "", "", "", "", "").Rows.Count);
            Hashtable ht = new Hashtable { { "@DepartmentID", x.ToString() }, { "@CatalogID", k1.ToString() }, { "@AssetsID", "" } };
            Assert.Equal(new[] { x1, x3 }, Ids(asset.ReportLose(ht)));

            // For 2026 month 1, department x counts x1 and x2: 1000 + 500 = 1500. x3, bought in
            // March, is counted by month 3.
            DataRow sum = asset.AssetsSum("2026", "1").Rows.Cast<DataRow>().Single(r => Equals(r["DepartmentID"], x));
            Assert.Equal(2L, sum["Amount"]);
            Assert.Equal(1500.0, sum["OrgValue"]);
            sum = asset.AssetsSum("2026", "3").Rows.Cast<DataRow>().Single(r => Equals(r["DepartmentID"], x));
            Assert.Equal(3L, sum["Amount"]);
        }
    }
}
