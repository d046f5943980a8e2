/*
 * Tests Asset.Change, which writes asset movements as coded rows in Assets_AssetsChange and brings
 * the asset's state in line with them. It covers issue, transfer, borrow, return, scrap, loss and
 * sale, editing and cancelling a record, history queries and copying an asset. Each action is
 * checked both through the change rows from QueryChange and through the asset's status, holder and
 * department from QueryAssets.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib.Base;
using Xunit;

namespace AssetLib.Tests
{
    public class ChangeTests : DbTest
    {
        /// <summary>
        /// These fields are set up anew for every test, because xUnit creates a new instance for
        /// each one.
        /// </summary>
        readonly Asset.Change change = new Asset.Change();
        readonly Asset.Asset asset = new Asset.Asset();
        readonly long d1 = Dept("一部"), d2 = Dept("二部");
        readonly long u1, u2;
        readonly long catalog = Catalog("变动类");

        /// <summary>
        /// User runs here in the constructor body, after the DbTest base constructor, while the
        /// field initializers above run before that base constructor.
        /// </summary>
        public ChangeTests()
        {
            u1 = User("张三", d1);
            u2 = User("李四", d2);
        }

        /// <summary>
        /// Issues the asset through Consuming; an empty action gives a plain issue, and an action
        /// code such as 6013 makes it a loan.
        /// </summary>
        ReturnCode Issue(long id, long user, string date = "2026-02-01", string action = "")
        {
            return change.Consuming(id.ToString(), user.ToString(), "", "1", date, null, UserID.ToString(), "领用", "二楼", null, action, 0);
        }

        /// <summary>
        /// The newest change record of an asset has the highest ID.
        /// </summary>
        long LastChange(long id)
        {
            return (long)Scalar("Select Max(ID) From Assets_AssetsChange Where AssetsID=" + id);
        }

        DataRow Info(long id)
        {
            return asset.QueryAssets(" And A.ID=" + id).Rows[0];
        }

        [Fact]
        public void IssueAndTransferToAPerson()
        {
            long id = NewAsset("ZC-ISSUE-1", catalog, d1);
            Assert.Equal(100, Issue(id, u1).Code);
            DataRow r = Info(id);
            Assert.Equal("使用中", r["StatusName"]);
            Assert.Equal(u1, r["ManagerUserID"]);
            Assert.Equal(d1, r["DepartmentID"]);
            Assert.Equal("二楼", r["Place"]);
            DataTable rows = change.QueryChange(" And A.AssetsID=" + id);
            // The first issue is stored as subject 6002.
            Assert.Equal("6002", rows.Rows[0]["SubjectCode"]);
            Assert.Equal("张三", rows.Rows[0]["NowUserName"]);

            Assert.Equal(100, Issue(id, u2).Code);
            rows = change.QueryChange(" And A.AssetsID=" + id);
            // Issuing an asset that is already issued to another user records a 6003 transfer. Its
            // Org columns hold the previous holder and department, and the asset moves to the new
            // user's department d2.
            Assert.Equal("6003", rows.Rows[1]["SubjectCode"]);
            Assert.Equal(u1, rows.Rows[1]["OrgUserID"]);
            Assert.Equal(d1, rows.Rows[1]["OrgDepartmentID"]);
            Assert.Equal(d2, Info(id)["DepartmentID"]);

            long borrowed = NewAsset("ZC-ISSUE-2", catalog, d1);
            Assert.Equal(100, Issue(borrowed, u1, action: "6013").Code);
            Assert.Equal("借用中", Info(borrowed)["StatusName"]);

            // An ID with no asset gives a negative code and the message 资产不存在.
            ReturnCode bad = Issue(99999999, u1);
            Assert.True(bad.Code < 0);
            Assert.Contains("资产不存在", bad.Summary);
        }

        [Fact]
        public void ReturnScrapLoseSell()
        {
            long id = NewAsset("ZC-ACT-R", catalog, d1);
            Issue(id, u1);
            // Return code 6004 marks the asset unused and clears both its holder and its
            // department.
            Assert.Equal(100, change.Action(id.ToString(), "6004", "2026-02-02", UserID.ToString(), "归还", "", 0).Code);
            DataRow r = Info(id);
            Assert.Equal("未使用", r["StatusName"]);
            Assert.Equal(DBNull.Value, r["ManagerUserID"]);
            Assert.Equal(DBNull.Value, r["DepartmentID"]);

            // Each pair is an action code and the status it should leave; every case also stores
            // 120.5 as AmendsSum on the new change record.
            string[,] cases = { { "6009", "已报废" }, { "6008", "已遗失" }, { "6011", "已出售" }, { "6005", "使用中" } };
            for (int i = 0; i < cases.GetLength(0); i++)
            {
                long other = NewAsset("ZC-ACT-" + cases[i, 0], catalog, d1);
                Issue(other, u1);
                Assert.Equal(100, change.Action(other.ToString(), cases[i, 0], "2026-02-03", UserID.ToString(), "", "120.5", 0).Code);
                Assert.Equal(cases[i, 1], Info(other)["StatusName"]);
                Assert.Equal(120.5, change.QueryChange(" And A.ID=" + LastChange(other)).Rows[0]["AmendsSum"]);
            }
        }

        [Fact]
        public void EditAChangeRecord()
        {
            long id = NewAsset("ZC-UPD-1", catalog, d1);
            Issue(id, u1);
            long rec = LastChange(id);
            // ActionUpdate rewrites the existing record rec and applies its new holder, department
            // and place to the asset.
            Assert.Equal(100, change.ActionUpdate(u2.ToString(), "", "1", "2026-03-01", null, UserID.ToString(), "改", "", rec.ToString(), "三楼", "", 0));
            DataRow r = Info(id);
            Assert.Equal(u2, r["ManagerUserID"]);
            Assert.Equal(d2, r["DepartmentID"]);
            Assert.Equal("三楼", r["Place"]);
            DataRow c = change.QueryChange(" And A.ID=" + rec).Rows[0];
            Assert.Equal(u2, c["NowUserID"]);
            Assert.Equal("改", c["Remark"]);
            Assert.StartsWith("2026-03-01", (string)c["OpDate"]);

            // update rewrites the same record again, this time with an explicit department and
            // user.
            Assert.Equal(1, change.update(id.ToString(), "6002", "", "", d1.ToString(), u1.ToString(), "1", "2026-03-02", UserID.ToString(), "重写", rec.ToString()));
            c = change.QueryChange(" And A.ID=" + rec).Rows[0];
            Assert.Equal("一部", c["NowDepartmentName"]);
            Assert.Equal("重写", c["Remark"]);
            // A record ID that is not a number gives -1 and leaves the asset's place as it was.
            Assert.Equal(-1, change.ActionUpdate(u2.ToString(), "", "1", "2026-03-04", null, UserID.ToString(), "坏编号", "", rec + "a", "五楼", "", 0));
            Assert.Equal("三楼", Info(id)["Place"]);
        }

        [Fact]
        public void CancelAChangeRecord()
        {
            long id = NewAsset("ZC-CANCEL-1", catalog, d1);
            Issue(id, u1);
            // Cancelling the only issue record deletes it and sets the asset back to status 0 with
            // no holder.
            Assert.Equal(100, change.ActionCancel(LastChange(id).ToString()));
            DataRow r = Info(id);
            Assert.Equal(0L, r["Status"]);
            Assert.Equal(DBNull.Value, r["ManagerUserID"]);
            Assert.Equal(0, change.QueryChange(" And A.AssetsID=" + id).Rows.Count);

            // Cancelling a later return or scrap restores the state the issue had set: in use by
            // u1 in d1.
            foreach (string code in new[] { "6004", "6009" })
            {
                Issue(id, u1);
                change.Action(id.ToString(), code, "2026-02-05", UserID.ToString(), "", "", 0);
                Assert.Equal(100, change.ActionCancel(LastChange(id).ToString()));
                r = Info(id);
                Assert.Equal("使用中", r["StatusName"]);
                Assert.Equal(u1, r["ManagerUserID"]);
                Assert.Equal(d1, r["DepartmentID"]);
            }
            // A non-numeric record ID gives -1.
            Assert.Equal(-1, change.ActionCancel("x"));

            // delete removes one record by its ID, and Delete removes every remaining record of
            // the asset.
            Assert.Equal(1, change.delete((int)LastChange(id)));
            Assert.Equal(1, change.Delete(id.ToString()));
            Assert.Equal(0, change.QueryChange(" And A.AssetsID=" + id).Rows.Count);
        }

        [Fact]
        public void ChangeHistory()
        {
            // Adds subject 6002 only when it is absent, so that SubjectName can be read from it.
            Exec("If not exists(Select 1 From Wygl_Charge_SysSubject Where SubjectCode='6002') Insert Into Wygl_Charge_SysSubject Values('6002','领用')");
            long id = NewAsset("ZC-HIST-1", catalog, d1);
            Issue(id, u1, "2026-02-01");
            long issue = LastChange(id);
            change.Action(id.ToString(), "6004", "2026-02-10", UserID.ToString(), "", "", 0);
            long back = LastChange(id);

            DataTable rows = change.QueryChange(" And A.AssetsID=" + id);
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("领用", rows.Rows[0]["SubjectName"]);
            Assert.Equal("一部", rows.Rows[0]["NowDepartmentName"]);
            Assert.Equal("操作员", rows.Rows[0]["DealUserName"]);
            // The return row keeps the previous holder 张三 as its Org user.
            Assert.Equal("张三", rows.Rows[1]["OrgUserName"]);

            DataTable report = change.QueryChange(new Hashtable { { "@AssetsID", "ZC-HIST-1" } });
            Assert.Equal(new[] { issue, back }, new[] { (long)report.Rows[0]["ID"], (long)report.Rows[1]["ID"] });
            Assert.Equal("资产ZC-HIST-1", report.Rows[0]["AssetsName"]);
            // A begin date of 2026-02-05 leaves only the return made on 2026-02-10, and
            // SubjectCode 6002 leaves only the issue.
            Assert.Equal(1, change.QueryChange(new Hashtable { { "@AssetsID", "ZC-HIST-1" }, { "@BeginDateStr", "2026-02-05" }, { "@EndDateStr", "" } }).Rows.Count);
            Assert.Equal(1, change.QueryChange(new Hashtable { { "@AssetsID", "ZC-HIST-1" }, { "@SubjectCode", "6002" } }).Rows.Count);

            DataRow detail = change.QueryChangeDetail(issue).Rows[0];
            Assert.Equal("ZC-HIST-1", detail["AssetsID"]);
            Assert.Equal("张三", detail["UserName"]);
            Assert.Equal("一部", detail["AncestorName"]);

            // The second argument leaves out that record, so the latest remaining date is the
            // issue on 2026-02-01; an asset with no records gives DateTime.MinValue.
            Assert.Equal(new DateTime(2026, 2, 1), change.GetLastChangeDate(id.ToString(), back.ToString()));
            Assert.Equal(DateTime.MinValue, change.GetLastChangeDate(NewAsset("ZC-HIST-2", catalog, d1).ToString(), null));
            // A record added on 2026-02-20 becomes the latest change date.
            Assert.Equal(1, change.add(id.ToString(), "6005", "", "", "", "", "", "2026-02-20", "", "入账"));
            Assert.Equal(new DateTime(2026, 2, 20), change.GetLastChangeDate(id.ToString(), null));
        }

        [Fact]
        public void CopyAnAsset()
        {
            long id = NewAsset("ZC-COPY-1", catalog, d1);
            Issue(id, u1);
            // Copy makes a new asset under the given code with the source's name and catalog, but
            // starts it unused and with no holder.
            Assert.Equal(100, asset.Copy("ZC-COPY-2", id).Code);
            DataRow copy = asset.QueryAssets(" And A.AssetsID='ZC-COPY-2'").Rows[0];
            Assert.Equal("资产ZC-COPY-1", copy["AssetsName"]);
            Assert.Equal("变动类", copy["ClassName"]);
            Assert.Equal("未使用", copy["StatusName"]);
            Assert.Equal(DBNull.Value, copy["ManagerUserID"]);
        }
    }
}
