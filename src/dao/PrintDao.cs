/*
 * Stores and reads printer settings, the print queue and order-window layouts in a local SQLite
 * database through SQLiteHelper. Every method points the static SQLiteHelper.ConnectionString at
 * the same path, puts its statement in the shared sql field and runs it. Readers turn each row
 * into a Dictionary keyed by column name, reading the columns by position. On a read error they
 * log to the console and return whatever they gathered so far. Writers pass values as positional ?
 * parameters. addPrint and addPrintQueue look a row up first, then update it or skip it instead of
 * inserting a second copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Milalin.util;
using System.Data.SQLite;
using System.Data.Common;
using Newtonsoft.Json.Linq;
using System.Management;

namespace MilaLin.dao
{
    /// <summary>
    /// 打印机相关的数据库操作
    /// </summary>
    class PrintDao
    {
        /// <summary>
        /// Database path used by every method. Each call copies it into
        /// SQLiteHelper.ConnectionString before running, because that static setting is shared by
        /// every user of the helper.
        /// </summary>
        private string dbpath = Milalin.dao.BaseDao.dbpath;
        /// <summary>
        /// Holds the statement of the current call. Each method overwrites it, and the methods that
        /// run several statements overwrite it at each step.
        /// </summary>
        private String sql;

        /// <summary>
        /// 获取所有打印机
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public ArrayList getPrints(string shopid)
        {
            SQLiteHelper.ConnectionString = dbpath;
            sql = "select * from dd_printers where shopid=@shopid";
            // The shop id goes in as a named parameter. A shop with no printers gives an empty
            // list.
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@shopid", shopid) });
            ArrayList arr = new ArrayList();
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Dictionary<String, Object> print = new Dictionary<string, object>();
                        // Columns 1 to 7 are read by position, so the table's column order must
                        // match; column 0 is never read. printername and pstatus are read as
                        // strings and the rest as 16-bit integers, so a NULL or non-integer value
                        // in those columns throws.
                        print.Add("printername", reader.GetString(1));
                        print.Add("status", reader.GetInt16(2));
                        print.Add("shopid", reader.GetInt16(3));
                        print.Add("pstatus", reader.GetString(4));
                        print.Add("psize", reader.GetInt16(5));
                        print.Add("pbites", reader.GetInt16(6));
                        print.Add("isdefault", reader.GetInt16(7));
                        
                        arr.Add(print);
                    }
                }
            }
            catch (Exception e)
            {
                // An error ends the loop, and the rows already added are still returned.
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return arr;
        }

        /// <summary>
        /// 获取启用了的打印机
        /// </summary>
        /// <param name="shopid"></param>
        /// <returns></returns>
        public ArrayList getUsePrints(string shopid)
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Same row mapping as getPrints, limited to rows whose status is 1, the value setPrint
            // writes.
            sql = "select * from dd_printers where status=1 and shopid=@shopid";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@shopid", shopid) });
            ArrayList arr = new ArrayList();
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Dictionary<String, Object> print = new Dictionary<string, object>();
                        print.Add("printername", reader.GetString(1));
                        print.Add("status", reader.GetInt16(2));
                        print.Add("shopid", reader.GetInt16(3));
                        print.Add("pstatus", reader.GetString(4));
                        print.Add("psize", reader.GetInt16(5));
                        print.Add("pbites", reader.GetInt16(6));
                        print.Add("isdefault", reader.GetInt16(7));
                        
                        arr.Add(print);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return arr;
        }

        /// <summary>
        /// 获取打印机
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Dictionary<String, Object> getPrint(string name)
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Looked up by printername alone, with no shop filter.
            sql = "select * from dd_printers where printername=@name";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@name", name) });
            // An unknown name returns an empty dictionary, which addPrint treats as a printer not
            // yet stored.
            Dictionary<String, Object> print = new Dictionary<string, object>();
            try
            {
                if (reader.HasRows)
                {
                    // If several rows share the name, the first Add for the second row throws on
                    // the existing key. The outer catch then returns the first row's values.
                    while (reader.Read())
                    {
                        print.Add("printername", reader.GetString(1));
                        print.Add("status", reader.GetInt16(2));
                        print.Add("shopid", reader.GetInt16(3));
                        print.Add("pstatus", reader.GetString(4));
                        print.Add("psize", reader.GetInt16(5));
                        print.Add("pbites", reader.GetInt16(6));
                        print.Add("isdefault", reader.GetInt16(7));
                        // Columns 8 to 13 are read in their own try block. If the row lacks them
                        // or holds NULL there, the keys added before the failing column stay and
                        // the seven basic keys are still returned.
                        try
                        {
                            print.Add("fontsize", reader.GetInt16(8));
                            print.Add("isprintjiedan", reader.GetInt16(9));
                            print.Add("isprintxiadan", reader.GetInt16(10));
                            print.Add("ismaidanprint", reader.GetInt16(11));
                            print.Add("isprintexcep", reader.GetInt16(12));
                            print.Add("isprintcuicai", reader.GetInt16(13));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("异常:" + e.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return print;
        }
        /// <summary>
        /// 获取启用了的默认打印机
        /// </summary>
        /// <returns></returns>
        public Dictionary<String,Object> getdPrint()
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Selects across all shops and does not check status. If more than one row is flagged,
            // only the first row's values are kept, as in getPrint.
            sql = "select * from dd_printers where isdefault=1";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql);
            Dictionary<String, Object> print = new Dictionary<string, object>();
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        print.Add("printername", reader.GetString(1));
                        print.Add("status", reader.GetInt16(2));
                        print.Add("shopid", reader.GetInt16(3));
                        print.Add("pstatus", reader.GetString(4));
                        print.Add("psize", reader.GetInt16(5));
                        print.Add("pbites", reader.GetInt16(6));
                        print.Add("isdefault", reader.GetInt16(7));
                        try
                        {
                            print.Add("fontsize", reader.GetInt16(8));
                            print.Add("isprintjiedan", reader.GetInt16(9));
                            print.Add("isprintxiadan", reader.GetInt16(10));
                            print.Add("ismaidanprint", reader.GetInt16(11));
                            print.Add("isprintexcep", reader.GetInt16(12));
                            print.Add("isprintcuicai", reader.GetInt16(13));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("异常:" + e.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return print;
        }


        /// <summary>
        /// 增加打印机
        /// </summary>
        /// <param name="print"></param>
        public void addPrint(Dictionary<string, string> print)
        {
            // This lookup decides between update and insert; getPrint returns an empty dictionary
            // for an unknown name.
            Dictionary<string, object> pd = getPrint(print["name"]);
            SQLiteHelper.ConnectionString = dbpath;
            if (null != pd && pd.Count > 0)
            {

                // An existing printer only has its pstatus refreshed, and its other settings are
                // kept.
                sql = "update dd_printers set pstatus=? where printername=?";
                object[] paras = {print["pstatus"], print["name"] };
                SQLiteHelper.ExecuteNonQuery(sql, paras);
            }
            else
            {

                // New printers start with status 0 and isdefault 0. getUsePrints and getdPrint do
                // not return them until setPrint or setdprint changes those values.
                sql = "insert into dd_printers(printername,status,shopid,pstatus,psize,pbites,isdefault) values(?,0,?,?,?,?,0)";
                String psize = "58";
                // The "psize" key must exist in the dictionary. Only a null value falls back to
                // 58; an empty string is stored as it is.
                if (null != print["psize"])
                {
                    psize = print["psize"];
                }
                String pbites = "19200";
                // Unlike psize, pbites also falls back to 19200 for an empty string. Example: name
                // "P1", shopid "3", pstatus "1", psize "80", pbites "" inserts P1, 3, 1, 80,
                // 19200.
                if (null != print["pbites"] && !("".Equals(print["pbites"].ToString())))
                {
                    pbites = print["pbites"];
                }
                // The order matches the five ? placeholders in the insert.
                object[] paras = { print["name"], print["shopid"], print["pstatus"], psize,pbites };
                SQLiteHelper.ExecuteNonQuery(sql, paras);
            }
        }

        /// <summary>
        /// 删除打印机
        /// </summary>
        public void delPrint()
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Removes every row, in any shop, whose pstatus is "-1", the mark downPrint writes.
            sql = "delete from dd_printers where pstatus=?";
            object[] paras = { "-1" };
            SQLiteHelper.ExecuteNonQuery(sql, paras);
        }
        public void downPrint()
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Marks with "-1" every printer whose pstatus is not 1. If addPrint runs for a printer
            // between downPrint and delPrint, its pstatus is overwritten and delPrint keeps it.
            sql = "update dd_printers set pstatus=? where pstatus!=1";
            object[] paras = { "-1"};
            SQLiteHelper.ExecuteNonQuery(sql, paras);
        }

        /// <summary>
        /// 启用/关闭打印机
        /// </summary>
        /// <param name="name"></param>
        /// <param name="status"></param>
        public void setPrint(string name, int status)
        {
            SQLiteHelper.ConnectionString = dbpath;
            // status is written as given; getUsePrints returns only rows where it is 1.
            sql = "update dd_printers set status=? where printername=?";
            object[] paras = { status, name };

            SQLiteHelper.ExecuteNonQuery(sql, paras);
        }

        /// <summary>
        /// 设置打印队列状态
        /// </summary>
        public void setPrintQueue(string cfmainkey, int status)
        {
            SQLiteHelper.ConnectionString = dbpath;
            // Updates every queue row with this cfmainkey; addPrintQueue stores at most one row
            // per key.
            sql = "update dd_printerQueue set status=? where cfmainkey=?";
            object[] paras = { status, cfmainkey };

            SQLiteHelper.ExecuteNonQuery(sql, paras);
        }

        /// <summary>
        /// Writes the autoconfirm value of the user row for this shop, stored as the string passed
        /// in.
        /// </summary>
        public void setAutoConfrim(String shopkey,String status)
        {

            SQLiteHelper.ConnectionString = dbpath;
            sql = "update dd_user set autoconfirm=? where shopid=?";
            object[] paras = { status, shopkey };
            SQLiteHelper.ExecuteNonQuery(sql, paras);
        }

        /// <summary>
        /// Keeps dd_user.dprinter and the isdefault flags on dd_printers in step.
        /// </summary>
        public void setdprint(string shopkey, string dprinter)
        {
            SQLiteHelper.ConnectionString = dbpath;
            sql = "update dd_user set dprinter=? where shopid=?";
            object[] paras = { dprinter, shopkey };
            SQLiteHelper.ExecuteNonQuery(sql, paras);

            // Clears the flag on every printer in all shops before setting it, so isdefault=1 is
            // left only on rows named dprinter, which getdPrint then returns.
            sql = "update dd_printers set isdefault=0";
            SQLiteHelper.ExecuteNonQuery(sql,null);
            sql = "update dd_printers set isdefault=1 where printername=?";
            object[] paras2 = {dprinter };
            SQLiteHelper.ExecuteNonQuery(sql, paras2);
        }

        /// <summary>
        /// Saves one printer's font size and print flags. When isdefault is "1" it also makes this
        /// printer the only default, as setdprint does. isdefault must not be null, because Equals
        /// is called on it.
        /// </summary>
        public void setndprint(String isdefault,String shopkey, string dprinter,string fontsize,string isprintjiedan,string isprintxiadan,string ismaidanprint,string isprintexcep,string isprintcuicai)
        {
            SQLiteHelper.ConnectionString = dbpath;
            if(isdefault.Equals("1")){
                sql = "update dd_user set dprinter=? where shopid=?";
                object[] paras = { dprinter, shopkey };
                SQLiteHelper.ExecuteNonQuery(sql, paras);

                // Runs before the final update, so the isdefault=1 that update writes on this
                // printer is the only one left.
                sql = "update dd_printers set isdefault=0";
                SQLiteHelper.ExecuteNonQuery(sql, null);
            }

            // Runs in both cases. With isdefault "0" only this printer's flag is cleared and any
            // other default stays; for example, saving P2 with "0" leaves P1 as default.
            sql = "update dd_printers set isdefault=?,fontsize=?,isprintjiedan=?,isprintxiadan=?,ismaidanprint=?,isprintexcep=?,isprintcuicai=? where printername=?";
            object[] paras2 = { isdefault,fontsize, isprintjiedan, isprintxiadan, ismaidanprint, isprintexcep, isprintcuicai, dprinter };
            SQLiteHelper.ExecuteNonQuery(sql, paras2);
        }

        /// <summary>
        /// Saves the shop's dcomm value, adding the column if the update fails.
        /// </summary>
        public void setdcomm(string shopkey, string dcomm)
        {
            try
            {
                SQLiteHelper.ConnectionString = dbpath;
                sql = "update dd_user set dcomm=? where shopid=?";
                object[] paras = { dcomm, shopkey };
                SQLiteHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception)
            {
                // Any exception from the update is taken as a missing dcomm column. The column is
                // added and the method calls itself again, so the retry depends on the ALTER
                // succeeding.
                sql = "ALTER TABLE dd_user ADD COLUMN dcomm  varchar(200) NULL";
                SQLiteHelper.ExecuteNonQuery(sql,null);
                setdcomm(shopkey,dcomm);
            }
        }

        /// <summary>
        /// Returns the whole queue across all printers and statuses, newest first.
        /// </summary>
        public ArrayList getPrintQueues()
        {
            SQLiteHelper.ConnectionString = dbpath;
            // addtime comes from SQLite datetime(), "YYYY-MM-DD HH:MM:SS" in UTC, so the order is
            // by date and time.
            sql = "select * from dd_printerQueue order by addtime desc";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql);
            ArrayList arr = new ArrayList();
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Dictionary<String, Object> print = new Dictionary<String, Object>();
                        print.Add("printername", reader.GetString(1));
                        // cfmainkey is read as a 64-bit integer, although the other methods take
                        // it as a string.
                        print.Add("cfmainkey", reader.GetInt64(2));
                        print.Add("pcontent", reader.GetString(3));
                        print.Add("status", reader.GetInt16(4));
                        print.Add("printtype", reader.GetInt16(5));
                        arr.Add(print);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return arr;
        }

        /// <summary>
        /// Same row mapping as getPrintQueues for one cfmainkey. It returns an empty dictionary
        /// when no row matches, and keeps the first row if several match.
        /// </summary>
        public Dictionary<String, Object> getPrintQueue(string cfmainkey)
        {
            SQLiteHelper.ConnectionString = dbpath;
            sql = "select * from dd_printerQueue where cfmainkey=@cfmainkey";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql, new SQLiteParameter[] { new SQLiteParameter("@cfmainkey", cfmainkey) });
            Dictionary<String, Object> print = new Dictionary<String, Object>();
            try
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        print.Add("printername", reader.GetString(1));
                        print.Add("cfmainkey", reader.GetInt64(2));
                        print.Add("pcontent", reader.GetString(3));
                        print.Add("status", reader.GetInt16(4));
                        print.Add("printtype", reader.GetInt16(5));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
            }

            reader.Close();
            return print;
        }

        /// <summary>
        /// Queues a job only once per cfmainkey. If a row already exists, nothing is written and
        /// its content and status stay.
        /// </summary>
        public void addPrintQueue(string printname, string pcontent, string cfmainkey, int printtype)
        {
            Dictionary<string, Object> pq = getPrintQueue(cfmainkey);
            SQLiteHelper.ConnectionString = dbpath;
            if (null != pq && pq.Count > 0)
            {

            }
            else
            {
                // New jobs start with status 0 until setPrintQueue changes it. Example: adding key
                // "1001" twice stores one row holding the first call's content.
                sql = "insert into dd_printerQueue(printername,cfmainkey,pcontent,status,printtype,addtime) values(?,?,?,0,?,datetime())";
                object[] paras = { printname, cfmainkey, pcontent, printtype };
                SQLiteHelper.ExecuteNonQuery(sql, paras);
            }
        }

        /// <summary>
        /// 取单窗口
        /// </summary>
        public void addwindows(JArray windows)
        {
            SQLiteHelper.ConnectionString = dbpath;

            // Both tables are emptied in one call before any insert, so an empty array leaves no
            // windows and no items.
            sql = "delete from dd_shop_windows;delete from dd_window_item;";
            SQLiteHelper.ExecuteNonQuery(sql,null);

            if (windows.Count > 0)
            {
                for (int i = 0; i < windows.Count; i++)
                {
                    JToken window = windows[i];
                    // Windows are stamped with local time, unlike the queue's UTC addtime.
                    sql = "insert into dd_shop_windows(windowid,windowname,windowdesc,shopid,addtime,status,printname,printnum,isdefault,porder,isyicaiyidan) values(?,?,?,?,datetime(CURRENT_TIMESTAMP,'localtime'),?,?,?,?,?,?)";
                    object[] paras ={window["windowid"],window["windowname"],window["windowdesc"],window["shopid"],window["status"],window["printname"],window["printnum"],window["isdefault"],window["porder"],window["isyicaiyidan"]};

                    SQLiteHelper.ExecuteNonQuery(sql, paras);

                    // Each window must carry an items array. If it is missing, the cast yields
                    // null and items.Count throws, after the tables have already been cleared.
                    JArray items = (JArray)window["items"];
                    for (int j = 0; j < items.Count; j++)
                    {
                        JToken item = items[j];
                        // winitemid is passed as NULL, and windowid comes from the item object
                        // itself, not from the enclosing window.
                        sql = "insert into dd_window_item (winitemid,windowid,itemid,addtime,itemcategoryid) values(null,?,?,?,?)";
                        object[] paras2 = { item["windowid"], item["itemid"], item["addtime"], item["itemcategoryid"]};

                        SQLiteHelper.ExecuteNonQuery(sql, paras2);
                    }
                }
            }
        }

    }
}
