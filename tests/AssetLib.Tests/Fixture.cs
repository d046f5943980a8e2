using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using COSystemLib.Base;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssetLib.Tests
{
    /// <summary>Installs db/ once per run through DataSource.Execute.</summary>
    public class Database
    {
        public Database()
        {
            foreach (string file in new[] { "schema.sql", "procedures.sql" })
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", file);
                // A missing script is skipped without error.
                if (!File.Exists(path)) continue;
                ReturnCode rc = DataSource.Execute(File.ReadAllText(path));
                // Any code other than 100 stops setup, and every test in the collection then fails
                // with the script name and summary.
                if (rc.Code != 100) throw new Exception(file + ": " + rc.Summary);
            }
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<Database> { }

    /// <summary>A page's context with UserID in the Session; each test makes the rows it needs.</summary>
    [Collection("db")]
    public abstract class DbTest
    {
        /// <summary>
        /// Starts at 1000, so the first ID handed out is 1001, and IDs only grow for the rest of
        /// the run.
        /// </summary>
        static long next = 1000;
        /// <summary>
        /// Collects whatever the library writes to the response.
        /// </summary>
        protected readonly StringWriter Response = new StringWriter();
        protected readonly long UserID;

        protected DbTest()
        {
            HttpContext ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Response));
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseUri, SessionStateMode.InProc, false));
            HttpContext.Current = ctx;
            // Each test gets a fresh operator with department 0, since xUnit builds a new instance
            // per test.
            UserID = User("操作员", 0);
            ctx.Session["UserID"] = UserID;
        }

        protected static long NextID()
        {
            return ++next;
        }

        protected static void Exec(string sql)
        {
            ReturnCode rc = DataSource.Execute(sql);
            Assert.True(rc.Code == 100, rc.Summary);
        }

        protected static DataTable Rows(string sql)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            Assert.True(rc.Code == 100, rc.Summary);
            return dt;
        }

        protected static object Scalar(string sql)
        {
            return Rows(sql).Rows[0][0];
        }

        protected static long Dept(string name, long father = 0)
        {
            long id = NextID();
            // A root gets "|0|". A child appends its father to the father's path, so a child of
            // 1001 (path "|0|") gets "|0|1001|".
            string ancestor = father == 0 ? "|0|" : Convert.ToString(Scalar("Select AncestorID From System_Department Where DepartmentID=" + father)) + father + "|";
            Exec("Insert Into System_Department Values(" + id + ",'" + name + "','D" + id + "','" + ancestor + "','" + name + "')");
            return id;
        }

        protected static long User(string name, long dept)
        {
            long id = NextID();
            Exec("Insert Into System_Users Values(" + id + ",'" + name + "'," + dept + ")");
            return id;
        }

        protected static long Catalog(string name, string simpleCode = null)
        {
            Config.Class c = new Config.Class();
            long id;
            System.Collections.Hashtable ht = new System.Collections.Hashtable { { "CatalogName", name }, { "FatherID", "0" }, { "Layer", "1" }, { "AncestorID", "|0|" }, { "AncestorName", name } };
            // SimpleCode is added to the values only when a code is given.
            if (simpleCode != null) ht.Add("SimpleCode", simpleCode);
            Assert.Equal(100, c.Add(ht, out id).Code);
            return id;
        }

        /// <summary>Registers an asset through Asset.add, as the page does.</summary>
        protected static long NewAsset(string code, long catalog, long manageDept, string orgValue = "1200", string status = "0", string typeId = "1")
        {
            long id;
            int rc = new Asset.Asset().add(code, "", "资产" + code, catalog.ToString(), "规格", "台", typeId, "购入", "品牌", "1", orgValue, "", "", "2026-01-05",
                "2026-01-05", "", "仓库", "", "", status, "", "", "", "", "", "", "", "", "", "", "", "", "", "0", "0", manageDept.ToString(), 0, 0, out id, "");
            Assert.Equal(100, rc);
            // ManageDepartmentID is written straight to the row after registration, so tests that
            // select by managing department find the asset under manageDept.
            Exec("Update Assets_AssetsInfo Set ManageDepartmentID=" + manageDept + " Where ID=" + id);
            return id;
        }
    }
}
