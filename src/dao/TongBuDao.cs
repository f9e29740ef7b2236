/*
 * Collects orders flagged islocal=1 in SQLite and turns them into SQL statement text. tongbu walks
 * those cf_meal rows and, for each meal, gathers an insert for the meal, then each cf_main row
 * followed by its cf_detail rows from addDetail, then its dd_meal_tips rows from addTip. Each
 * meal's statements are joined with ";" into one entry, and a last entry with an empty cfmealkey
 * carries table_pos updates from updateTable. Values are spliced into the text through esc.
 * updateMealAll and updateMeal reset the islocal flags afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SQLite;
using Milalin.util;
using System.Data.Common;

namespace MilaLin.dao
{
    class TongBuDao
    {
        private string sql;
        private string dbpath = Milalin.dao.BaseDao.dbpath;

        /// <summary>
        /// 同步数据
        /// </summary>
        /// <returns></returns>
        public ArrayList tongbu(string shopid)
        {
            // addDetail, addTip and updateTable do not set the connection string; they rely on
            // this line.
            SQLiteHelper.ConnectionString = dbpath;
            sql = "select * from cf_meal where islocal=1";
            SQLiteDataReader reader = SQLiteHelper.ExecuteReader(sql);
            ArrayList arr = new ArrayList();
            try
            {
                ArrayList mealarray = new ArrayList();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // mealarray is reused across meals, so clearing it here keeps each entry
                        // to that meal's statements only.
                        mealarray.Clear();
                        Dictionary<String, Object> meal = new Dictionary<String, Object>();
                        meal["cfmealkey"] = reader["cfmealkey"];
                        // iscomplete goes in unquoted as a bare value; every other column is
                        // written as a quoted string.
                        string sqlmeal = "insert into cf_meal(cfmealkey,createDate,shopkey,tableNo,isComplete,serialNo,exceptionPlan,exceptionRemark) values('" + esc(reader["cfmealkey"]) + "','" + esc(reader["createdate"]) + "','" + esc(reader["shopkey"]) + "','" + esc(reader["tableno"]) + "'," + reader["iscomplete"] + ",'" + esc(reader["serialno"]) + "','" + esc(reader["exceptionplan"]) + "','" + esc(reader["exceptionremark"]) + "')";
                        mealarray.Add(sqlmeal);
                        // reader2 is opened while reader is still open. datetime(createdate),
                        // aliased as cdate, gives the date in "YYYY-MM-DD HH:MM:SS" form for the
                        // insert below.
                        SQLiteDataReader reader2 = SQLiteHelper.ExecuteReader("select *,datetime(createdate) cdate from cf_main where cfmealkey =@cfmealkey", new SQLiteParameter[] { new SQLiteParameter("@cfmealkey", reader["cfmealkey"].ToString()) });
                        //cf_main
                        if (reader2.HasRows)
                        {
                            while (reader2.Read())
                            {
                                string sqlmain = "insert into cf_main(cfmainkey,cfmealkey,memberkey,type,amount,realpay,createdate,orderno,tableno,shopkey,youhui,state,customRemark,peopleNum,scTime,remark,ExceptionPlan,ExceptionRemark,ExceptionAmount,ExceptionAmountUn,ExceptionAmountAl,IsConfirm,IsComplete,IsSong,IsException,SerialNo,introduce) values ('" + esc(reader2["cfmainkey"]) + "','" + esc(reader2["cfmealkey"]) + "','" + esc(reader2["memberkey"]) + "','" + esc(reader2["type"]) + "','" + esc(reader2["amount"]) + "','" + esc(reader2["realpay"]) + "','" + esc(reader2["cdate"]) + "','" + esc(reader2["orderno"]) + "','" + esc(reader2["tableno"]) + "','" + esc(reader2["shopkey"]) + "','" + esc(reader2["youhui"]) + "','" + esc(reader2["state"]) + "','" + esc(reader2["customRemark"]) + "','" + esc(reader2["peoplenum"]) + "','" + esc(reader2["sctime"]) + "','" + esc(reader2["remark"]) + "','" + esc(reader2["exceptionplan"]) + "','" + esc(reader2["exceptionremark"]) + "','" + esc(reader2["exceptionamount"]) + "','" + esc(reader2["exceptionamountun"]) + "','" + esc(reader2["exceptionamountal"]) + "','" + esc(reader2["isconfirm"]) + "','" + esc(reader2["iscomplete"]) + "','" + esc(reader2["issong"]) + "','" + esc(reader2["isexception"]) + "','" + esc(reader2["serialno"]) + "','" + esc(reader2["introduce"]) + "')";
                                mealarray.Add(sqlmain);
                                // Detail inserts follow their cf_main insert directly. Example:
                                // one main, two details and one tip give five statements in the
                                // order meal, main, detail, detail, tip.
                                addDetail(mealarray, reader2["cfmainkey"].ToString());
                            }
                        }
                        reader2.Close();
                        addTip(mealarray,reader["cfmealkey"].ToString());
                        // string.Join over an empty list gives "".
                        string sqls = string.Join(";", (string[])mealarray.ToArray(typeof(string)));
                        meal["sql"] = sqls;
                        arr.Add(meal);
                    }
                }
                // The final entry has an empty cfmealkey and holds table state updates. If no
                // table has state above 1, its sql is "".
                mealarray.Clear();
                Dictionary<String, Object> postable = new Dictionary<String, Object>();
                postable["cfmealkey"] = "";
                updateTable(mealarray);
                string tbsqls = string.Join(";", (string[])mealarray.ToArray(typeof(string)));
                postable["sql"] = tbsqls;
                arr.Add(postable);
            }
            catch (Exception e)
            {
                Console.WriteLine("异常:" + e.ToString());
                // Closed here because the rethrow skips the close at the end.
                reader.Close();
                throw;
            }

            reader.Close();
            return arr;
        }
        public void updateMealAll()
        {

            SQLiteHelper.ConnectionString = dbpath;
            // Clears the flag on every meal, not only those sent.
            sql = "update cf_meal set islocal=0";
            SQLiteHelper.ExecuteNonQuery(sql, null);
        }
        /// <summary>
        /// Clears the flag on every meal, then sets it back on each key in errmeals so the next
        /// tongbu picks those meals up. The reset must come first, or it would undo the
        /// re-flagging.
        /// </summary>
        public void updateMeal(string[] errmeals)
        {
            SQLiteHelper.ConnectionString = dbpath;
            sql = "update cf_meal set islocal=0";
            SQLiteHelper.ExecuteNonQuery(sql, null);
            for (int i = 0; i < errmeals.Length; i++)
            {
                sql = "update cf_meal set islocal=1 where cfmealkey=?";
                object[] paras = { errmeals[i] };
                SQLiteHelper.ExecuteNonQuery(sql, paras);
            }

        }

        /// <summary>
        /// Appends one insert per cf_detail row of the given cfmainkey to sqllist, in reader order.
        /// </summary>
        public void addDetail(ArrayList sqllist, string cfmainkey)
        {
            SQLiteDataReader reader2 = SQLiteHelper.ExecuteReader("select cf_detail.*,datetime(createdate) cdate from cf_detail where cf_detail.cfmainkey=@cfmainkey", new SQLiteParameter[] { new SQLiteParameter("@cfmainkey", cfmainkey) });
            if (reader2.HasRows)
            {
                while (reader2.Read())
                {
                    string weight = "0";
                    string youhui = "0";
                    // An empty or NULL weight or youhui is sent as 0. youhui and weight go in
                    // unquoted as numbers.
                    if (null != reader2["weight"] && !("".Equals(reader2["weight"].ToString()))) weight = reader2["weight"].ToString();
                    if (null != reader2["youhui"] && !("".Equals(reader2["youhui"].ToString()))) youhui = reader2["youhui"].ToString();
                    string sql = "insert into cf_detail (cfdetailkey,cfmainkey,createdate,itemkey,type,num,iscomplete,isexception,price,exceptionremark,youhui,weight) values ('" + esc(reader2["cfdetailkey"]) + "','" + esc(reader2["cfmainkey"]) + "','" + esc(reader2["cdate"]) + "','" + esc(reader2["itemkey"]) + "','" + esc(reader2["type"]) + "','" + esc(reader2["num"]) + "','" + esc(reader2["iscomplete"]) + "','" + esc(reader2["isexception"]) + "','" + esc(reader2["price"]) + "','" + esc(reader2["exceptionremark"]) + "'," + youhui + "," + weight + ")";
                    sqllist.Add(sql);
                }
            }
            reader2.Close();
        }

        public void addTip(ArrayList sqllist, string cfmealkey)
        {
            string sqltip = "select * from dd_meal_tips where cfmealkey=@cfmealkey";
            SQLiteDataReader readertip = SQLiteHelper.ExecuteReader(sqltip, new SQLiteParameter[] { new SQLiteParameter("@cfmealkey", cfmealkey) });
            if (readertip.HasRows)
            {
                while (readertip.Read())
                {
                    string sql = "insert into dd_meal_tips(cfmealkey,feiyong,addtime,state) values('" + esc(readertip["cfmealkey"]) + "','" + esc(readertip["feiyong"]) + "','" + esc(readertip["addtime"]) + "','" + esc(readertip["state"]) + "')";
                    sqllist.Add(sql);
                }
            }
            readertip.Close();
        }
        /// <summary>
        /// Appends an update for every table_pos row with state above 1; state goes in unquoted.
        /// </summary>
        public void updateTable(ArrayList sqllist)
        {
            string sqltable = "select * from table_pos where state>1";
            SQLiteDataReader readertable = SQLiteHelper.ExecuteReader(sqltable);
            if (readertable.HasRows)
            {
                while (readertable.Read())
                {
                    string sql = "update table_pos set state=" + readertable["state"] + ",opentime='" + esc(readertable["opentime"]) + "',peoples='" + esc(readertable["peoples"]) + "' where tableposkey='" + esc(readertable["tableposkey"]) + "'";
                    sqllist.Add(sql);
                }
            }
            readertable.Close();
        }

        /// <summary>
        /// Null becomes "". Otherwise the value's ToString has each ' doubled so the text stays
        /// inside a quoted SQL literal, e.g. a'b becomes a''b. A DBNull column value also gives "",
        /// because DBNull.ToString returns an empty string.
        /// </summary>
        private static string esc(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
    }
}
