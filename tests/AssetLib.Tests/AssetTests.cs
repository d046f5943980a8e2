using System.Collections;
using System.Data;
using Xunit;

namespace AssetLib.Tests
{
    public class AssetTests : DbTest
    {
        [Fact]
        public void Job3And4_RegisterAndFindAssets()
        {
            long catalog = Catalog("办公设备");
            long dept = Dept("行政部");
            Asset.Asset a = new Asset.Asset();
            long id = NewAsset("ZC-J3-001", catalog, dept);
            Assert.True(id > 0);

            DataTable dt = a.QueryAssets(" And A.AssetsID='ZC-J3-001'");
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(id, dt.Rows[0]["ID"]);
            Assert.Equal("办公设备", dt.Rows[0]["ClassName"]);
            Assert.Equal("未使用", dt.Rows[0]["StatusName"]);
            Assert.Equal("资产ZC-J3-001", a.Query(" And A.ID=" + id).Rows[0]["AssetsName"]);
            Assert.Equal("未使用", a.MyAssets(" And A.ID=" + id).Rows[0]["StatusName"]);
            Assert.Equal("办公设备", a.QueryAssets2(" And A.ID=" + id).Rows[0]["ClassName"]);
            Assert.Equal(1, a.QueryAssets(" And A.ID=" + id, id).Rows.Count);
            Assert.Equal(id, a.QueryDepartmentAsset(dept.ToString(), "").Rows[0]["ID"]);
            DataTable list = a.GetAssetByIdList(new[] { id.ToString(), "x" });
            Assert.Equal("ZC-J3-001", list.Rows[0]["AssetsID"]);
            Assert.Equal(0, a.QueryAssets(" And A.AssetsID='no-such-code'").Rows.Count);
            Assert.Equal(0, a.GetAssetByIdList(new[] { "x" }).Rows.Count);
        }
    }
}
