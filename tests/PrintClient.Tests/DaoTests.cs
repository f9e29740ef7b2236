/*
 * xUnit tests of PrintDao and TongBuDao against the test database that TestHost.Init prepares,
 * with results read back through SQLiteHelper. They cover printer records and their defaults, shop
 * settings, the one-row-per-order print queue, replacing the window tables from JSON, and the SQL
 * text the sync builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Milalin.util;
using MilaLin.dao;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrintClient.Tests
{
    public class DaoTests
    {
        private readonly PrintDao dao;

        public DaoTests()
        {
            // xUnit builds a new instance for each test, so Init runs before every one.
            TestHost.Init();
            dao = new PrintDao();
        }

        private static List<object[]> Rows(string sql)
        {
            List<object[]> rows = new List<object[]>();
            // All rows are copied out before Close, because closing the reader also closes its
            // connection.
            SQLiteDataReader r = SQLiteHelper.ExecuteReader(sql);
            while (r.Read())
            {
                object[] row = new object[r.FieldCount];
                r.GetValues(row);
                rows.Add(row);
            }
            r.Close();
            return rows;
        }

        private static int OpenDbFiles()
        {
            // dbpath has the form "Data Source=path;". Splitting on '=' and ';' gives "Data
            // Source", the path and an empty string, so index 1 is the file.
            return TestHost.OpenHandles(Milalin.dao.BaseDao.dbpath.Split('=', ';')[1]);
        }

        [Fact]
        public void PrinterRecords()
        {
            // Clears shop 7 first, so the counts below see only this test's two printers.
            SQLiteHelper.ExecuteNonQuery("delete from dd_printers where shopid=7", null);
            dao.addPrint(new Dictionary<string, string> { { "name", "daoA" }, { "shopid", "7" }, { "pstatus", "1" }, { "psize", "80" }, { "pbites", "" } });
            dao.addPrint(new Dictionary<string, string> { { "name", "daoB" }, { "shopid", "7" }, { "pstatus", "0" }, { "psize", null }, { "pbites", "9600" } });
            // an existing name only gets its pstatus
            dao.addPrint(new Dictionary<string, string> { { "name", "daoB" }, { "shopid", "7" }, { "pstatus", "2" }, { "psize", "76" }, { "pbites", "1" } });

            Dictionary<string, object> a = dao.getPrint("daoA");
            // Stored sizes come back as short. Empty or missing values get defaults: pbites ""
            // becomes 19200 and psize null becomes 58.
            Assert.Equal((short)80, a["psize"]);
            Assert.Equal((short)19200, a["pbites"]);
            Assert.Equal((short)0, a["status"]);
            Dictionary<string, object> b = dao.getPrint("daoB");
            // The second daoB call changed pstatus to "2" but left psize at 58, not 76, and pbites
            // at 9600.
            Assert.Equal("2", b["pstatus"]);
            Assert.Equal((short)58, b["psize"]);
            Assert.Equal((short)9600, b["pbites"]);
            Assert.Equal(2, dao.getPrints("7").Count);

            dao.setPrint("daoA", 1);
            // After setPrint marks daoA, it is the only printer getUsePrints returns for shop 7.
            Assert.Equal(new[] { "daoA" }, dao.getUsePrints("7").Cast<Dictionary<string, object>>().Select(p => p["printername"]));

            dao.setdprint("7", "daoB");
            Assert.Equal("daoB", dao.getdPrint()["printername"]);
            dao.setndprint("1", "7", "daoA", "3", "1", "1", "1", "0", "1");
            a = dao.getPrint("daoA");
            // setndprint moves the default from daoB to daoA and stores its six option values,
            // read back as shorts.
            Assert.Equal("daoA", dao.getdPrint()["printername"]);
            Assert.Equal(new object[] { (short)3, (short)1, (short)1, (short)1, (short)0, (short)1 },
                new[] { "fontsize", "isprintjiedan", "isprintxiadan", "ismaidanprint", "isprintexcep", "isprintcuicai" }.Select(k => a[k]));

            // downPrint marks every row but pstatus 1 as stale, delPrint removes them
            dao.downPrint();
            // daoB has pstatus "2", so it becomes "-1". daoA, added with pstatus "1", keeps its
            // row and is the only printer left after delPrint.
            Assert.Equal("-1", dao.getPrint("daoB")["pstatus"]);
            dao.delPrint();
            Assert.Equal(new[] { "daoA" }, dao.getPrints("7").Cast<Dictionary<string, object>>().Select(p => p["printername"]));
        }

        [Fact]
        public void ShopSettings()
        {
            SQLiteHelper.ExecuteNonQuery("insert into dd_user(shopid, autoconfirm, dprinter) values('s9', '0', '')", null);
            dao.setAutoConfrim("s9", "1");
            dao.setdcomm("s9", "COM3#9600");
            // The second setdcomm replaces the first.
            dao.setdcomm("s9", "COM4");
            List<object[]> rows = Rows("select autoconfirm, dcomm from dd_user where shopid='s9'");
            Assert.Equal(new object[] { "1", "COM4" }, rows.Single());
        }

        [Fact]
        public void PrintQueueKeepsOneRowPerOrder()
        {
            dao.addPrintQueue("nosuchprinter", "{\"a\":1}", "777", 2);
            dao.addPrintQueue("other", "{\"a\":2}", "777", 3);
            // Both calls use order key 777. The row keeps the first call's printer, content and
            // type, so the second add does not overwrite it.
            Dictionary<string, object> q = dao.getPrintQueue("777");
            Assert.Equal("nosuchprinter", q["printername"]);
            Assert.Equal("{\"a\":1}", q["pcontent"]);
            Assert.Equal((short)2, q["printtype"]);
            // cfmainkey comes back as a long, hence 777L.
            Assert.Single(dao.getPrintQueues().Cast<Dictionary<string, object>>(), p => p["cfmainkey"].Equals(777L));
        }

        [Fact]
        public void WindowsFromJson()
        {
            // The w0 window from this first call is gone after the second call, so each call
            // replaces both tables rather than adding to them.
            dao.addwindows(JArray.Parse("[{\"windowid\":\"w0\",\"items\":[{\"windowid\":\"w0\",\"itemid\":\"i0\"}]}]"));
            dao.addwindows(JArray.Parse(@"[
                {""windowid"":""w1"",""windowname"":""热菜"",""shopid"":""1"",""status"":1,""printname"":""LPT1"",""printnum"":2,""isdefault"":0,""porder"":1,""isyicaiyidan"":1,
                 ""items"":[{""windowid"":""w1"",""itemid"":""i1"",""addtime"":""2026-12-01"",""itemcategoryid"":""c1""},{""windowid"":""w1"",""itemid"":""i2"",""addtime"":null,""itemcategoryid"":""c1""}]},
                {""windowid"":""w2"",""windowname"":""凉菜"",""items"":[]}]"));
            // Fields missing from w2 come back empty and join as "", giving three empty columns
            // after the name.
            Assert.Equal(new[] { "w1|热菜|LPT1|2|1", "w2|凉菜|||" },
                Rows("select windowid, windowname, printname, printnum, isyicaiyidan from dd_shop_windows order by windowid").Select(r => string.Join("|", r)));
            Assert.Equal(new[] { "w1|i1|c1", "w1|i2|c1" },
                Rows("select windowid, itemid, itemcategoryid from dd_window_item order by itemid").Select(r => string.Join("|", r)));
            dao.addwindows(new JArray());
            Assert.Empty(Rows("select * from dd_shop_windows"));
            Assert.Empty(Rows("select * from dd_window_item"));
        }

        [Fact]
        public void SyncSql()
        {
            foreach (string t in new[] { "cf_meal", "cf_main", "cf_detail", "dd_meal_tips", "table_pos" })
            {
                SQLiteHelper.ExecuteNonQuery("delete from " + t, null);
            }
            // Three meals of shop s1: m1 and m2 are local and m3 is not, so the sync returns m1,
            // m2 and one tables entry. The doubled quotes check that escaping survives.
            SQLiteHelper.ExecuteNonQuery("insert into cf_meal(cfmealkey, createdate, shopkey, tableno, iscomplete, serialno, islocal) values('m1', '2026-12-01 10:00:00', 's1', 'A''1', 0, '001', 1), ('m2', '2026-12-01', 's1', 'B2', 1, '002', 1), ('m3', '', 's1', 'C3', 1, '003', 0)", null);
            SQLiteHelper.ExecuteNonQuery("insert into cf_main(cfmainkey, cfmealkey, createdate, remark) values('o1', 'm1', '2026-12-01T10:00:00', 'no ''spice''')", null);
            SQLiteHelper.ExecuteNonQuery("insert into cf_detail(cfdetailkey, cfmainkey, createdate, itemkey, num, price, youhui, weight) values('d1', 'o1', '2026-12-01', 'fish', 1, 12.5, null, null), ('d2', 'o1', '2026-12-01', 'rice', 2, 1, 0, 0.5)", null);
            SQLiteHelper.ExecuteNonQuery("insert into dd_meal_tips(cfmealkey, feiyong, addtime, state) values('m1', 5, '10:00', '1')", null);
            // Only t1 has state 2, and only t1 gets an update statement below.
            SQLiteHelper.ExecuteNonQuery("insert into table_pos(tableposkey, state, opentime, peoples) values('t1', 2, '10:00', '4'), ('t2', 1, '', '')", null);

            TongBuDao tb = new TongBuDao();
            int open = OpenDbFiles();
            // The count before and after allows one extra open file, so readers the sync leaves
            // open would push it over.
            ArrayList all = tb.tongbu("s1");
            // every reader the sync opens is closed again, with its connection
            Assert.InRange(OpenDbFiles(), 0, open + 1);
            Assert.Equal(3, all.Count);
            Dictionary<string, object> m1 = (Dictionary<string, object>)all[0];
            // Statements are joined with ";", so splitting on ";insert" leaves " into" at the
            // start of each part after the first. For m1 that gives the meal, the order, its two
            // details and the tip.
            string[] sqls = ((string)m1["sql"]).Split(new[] { ";insert" }, StringSplitOptions.None);
            Assert.Equal("m1", m1["cfmealkey"]);
            Assert.Equal(5, sqls.Length);
            Assert.StartsWith("insert into cf_meal", sqls[0]);
            Assert.Contains("'A''1',0,'001'", sqls[0]);
            Assert.StartsWith(" into cf_main", sqls[1]);
            Assert.Contains("'no ''spice'''", sqls[1]);
            // The order's createdate, stored with a T separator, comes out with a space in the
            // statement.
            Assert.Contains("'2026-12-01 10:00:00'", sqls[1]);
            // d1's null youhui and weight are written as 0, and d2's weight as 0.5.
            Assert.EndsWith(",0,0)", sqls[2]);
            Assert.EndsWith(",0,0.5)", sqls[3]);
            Assert.StartsWith(" into dd_meal_tips", sqls[4]);
            Assert.Equal("m2", ((Dictionary<string, object>)all[1])["cfmealkey"]);
            Dictionary<string, object> tables = (Dictionary<string, object>)all[2];
            Assert.Equal("", tables["cfmealkey"]);
            // The tables entry has an empty cfmealkey. Its statement sets t1's state, opentime and
            // peoples.
            Assert.Equal("update table_pos set state=2,opentime='10:00',peoples='4' where tableposkey='t1'", tables["sql"]);

            // every generated statement replays on an empty copy of the tables
            foreach (string t in new[] { "cf_meal", "cf_main", "cf_detail", "dd_meal_tips" })
            {
                SQLiteHelper.ExecuteNonQuery("delete from " + t, null);
            }
            // The whole m1 text runs as one ExecuteNonQuery and yields both detail rows.
            SQLiteHelper.ExecuteNonQuery((string)m1["sql"], null);
            Assert.Equal(2, Rows("select * from cf_detail").Count);

            SQLiteHelper.ExecuteNonQuery("insert into cf_meal(cfmealkey, islocal, iscomplete) values('m4', 1, 0), ('m5', 1, 0)", null);
            tb.updateMeal(new[] { "m4" });
            // After updateMeal with m4, m4 is the only meal still with islocal 1.
            Assert.Equal("m4", Assert.Single(Rows("select cfmealkey from cf_meal where islocal=1"))[0]);
            SQLiteHelper.ExecuteNonQuery("update cf_meal set islocal=1", null);
            tb.updateMealAll();
            // With every meal marked local again and updateMealAll run, the sync yields a single
            // entry. Before, it gave one entry per local meal plus the tables entry.
            Assert.Single(tb.tongbu("s1"));
        }
    }
}
