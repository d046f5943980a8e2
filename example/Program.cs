/*
 * Runs the asset library end to end as a console program against the in-memory database. It first
 * builds an HttpContext whose session holds UserID 1 and makes it HttpContext.Current, because
 * SystemUsers.UserID reads the user from there. It then loads the schema, the procedures and seed
 * rows. Next it drives one asset through adding, issue, return and a stocktake, and one consumable
 * through stock in and issue, printing each result. Every step reads IDs produced by an earlier
 * step, so the calls must keep this order.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.SessionState;
using COSystemLib;

namespace AssetLib.Example
{
    /// <summary>Does a page's part: a context with UserID in the Session, then a few of the library's calls on data it makes itself.</summary>
    public static class Program
    {
        /// <summary>
        /// Runs a raw script and aborts the program on any code other than 100, so later steps
        /// never run against a half-built database.
        /// </summary>
        static void Install(string sql)
        {
            if (DataSource.Execute(sql).Code != 100) throw new Exception("install failed: " + sql);
        }

        public static void Main()
        {
            // UTF-8 without a byte-order mark, so the Chinese names print correctly and no BOM
            // bytes lead the output.
            Console.OutputEncoding = new UTF8Encoding(false);
            HttpContext ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // Attaches an in-process, cookieless session with a 20-minute timeout; without it
            // ctx.Session is null and storing UserID below throws.
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseUri, SessionStateMode.InProc, false));
            // Set before any library call, since SystemUsers.UserID and PopMsg both go through
            // HttpContext.Current.
            HttpContext.Current = ctx;
            ctx.Session["UserID"] = 1;

            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
            // Schema before procedures and seed rows, because the seed inserts need the tables;
            // seeded user 1 is the same ID as the session's UserID.
            Install(File.ReadAllText(Path.Combine(dir, "schema.sql")));
            Install(File.ReadAllText(Path.Combine(dir, "procedures.sql")));
            Install("Insert Into System_Department Values(10,'行政部','XZ','|0|','行政部') "
                + "Insert Into System_Users Values(1,'管理员',10) Insert Into System_Users Values(2,'张三',10)");

            Config.Class catalog = new Config.Class();
            Console.WriteLine("catalog add: " + catalog.add("BG", "办公设备", "0", "1", null));
            // The printed result of add is not the new ID, so the catalog is looked up again by
            // name; Rows[0] throws if the add failed.
            string catalogId = catalog.Query(" And A.CatalogName='办公设备'").Rows[0]["ID"].ToString();

            Asset.Asset asset = new Asset.Asset();
            long assetId;
            // Dates and amounts are passed as strings; the new asset's ID comes back through the
            // out parameter and feeds every later asset step.
            int rc = asset.add("ZC-0001", "", "笔记本电脑", catalogId, "14寸", "台", "", "购入", "联想", "1", "6000", "", "", "2026-01-05", "2026-01-05",
                "1", "仓库", "", "", "0", "", "", "", "", "", "", "", "", "", "", "", "", "", "0", "0", "10", 0, 0, out assetId, "");
            Console.WriteLine("asset add: " + rc + ", ID " + assetId);

            Asset.Change change = new Asset.Change();
            Console.WriteLine("issue to 张三: " + change.Consuming(assetId.ToString(), "2", "", "1", "2026-02-01", null, "1", "领用", "二楼", null, "", 0).Code);
            // Shows the asset after issue and again after return, so the two status and user lines
            // can be compared.
            Show(asset.QueryAssets(" And A.ID=" + assetId));
            Console.WriteLine("return: " + change.Action(assetId.ToString(), "6004", "2026-03-01", "1", "归还", "", 0).Code);
            Show(asset.QueryAssets(" And A.ID=" + assetId));

            // Gives the asset managing department 10, the same "10" passed to inventory.Add below.
            Install("Update Assets_AssetsInfo Set ManageDepartmentID=10 Where ID=" + assetId);
            Asset.Inventory inventory = new Asset.Inventory();
            Asset.InventoryDetail detail = new Asset.InventoryDetail();
            string plan = inventory.Add("10", "年度盘点", false, -1);
            // Over is called once here, before any result is recorded, and once more after, next
            // to the plan's Status.
            Console.WriteLine("stocktake opened: plan " + plan + ", unrecorded " + inventory.Over(long.Parse(plan)));
            // The cast to long holds because the engine types a column whose values are all 64-bit
            // integers as long.
            long detailId = (long)detail.Query(" And A.InventoryID=" + plan).Rows[0]["ID"];
            Console.WriteLine("result recorded: " + detail.Add(detailId, 1, 0, "在用"));
            Console.WriteLine("stocktake finished: " + inventory.Over(long.Parse(plan)) + ", status " + inventory.Query(" And A.ID=" + plan).Rows[0]["Status"]);

            Consumables.Class kinds = new Consumables.Class();
            kinds.add(null, "办公耗材", "0", "1", null);
            // Relies on Rows[0] being the kind just added.
            string kind = kinds.queryAll().Rows[0]["ID"].ToString();
            Consumables.Consumables items = new Consumables.Consumables();
            long itemId;
            Console.WriteLine("consumable add: " + items.add("HC-0001", "A4纸", kind, "A4", "包", "10", "25", "", "2026-01-05", "2026-01-05", "1", "库房", "", "", "", out itemId));
            Consumables.Change moves = new Consumables.Change();
            Console.WriteLine("stock in 5: " + moves.Action(itemId.ToString(), "6001", "2026-02-01", "1", "入库", "5", "125", "").Code);
            Console.WriteLine("issue 2 to 张三: " + moves.Action(itemId.ToString(), "6002", "2026-02-02", "1", "领用", "2", "2").Code);
            Console.WriteLine("consumable stock: " + items.QueryAssets(" And A.ID=" + itemId).Rows[0]["NowAmouts"]);
        }

        /// <summary>
        /// Prints only the first row; a DBNull manager would print as an empty string, so "-" is
        /// shown instead.
        /// </summary>
        static void Show(DataTable dt)
        {
            DataRow r = dt.Rows[0];
            Console.WriteLine("  " + r["AssetsID"] + " " + r["AssetsName"] + ": " + r["StatusName"] + ", user " + (r["ManagerUserName"] is DBNull ? "-" : r["ManagerUserName"]));
        }
    }
}
