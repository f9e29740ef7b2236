/*
 * Prints a receipt (shop name, table and serial number, order number and times, optional payment
 * method, itemised list, totals, remarks and an optional trailing text) from the shared pcontent
 * data, then cuts the paper. The serial-port variant places each text run at a computed horizontal
 * offset through static calls on PosPrintService.ComBeiYangOPOS. The USB variant builds
 * fixed-width lines padded with spaces and writes them with OnWriteData to a stream opened on a
 * handle from UsbPrinterResolver. Both read the shopname field and the printer dictionary's psize
 * and fontsize entries, and both return at once when pcontent is null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using System.Management;
using System.Drawing.Printing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Linq;

namespace MilaLin.util
{
    /// <summary>
    /// 打印任务处理器，
    /// 主要是用来处理某一项打印任务的
    /// </summary>
    partial class MyPrintHandler
    {
        /// <summary>
        /// Each line is built by one or more POS_S_TextOut calls at explicit x offsets and ended
        /// with POS_FeedLine. printname is never read here. psize and fontsize are parsed with
        /// int.Parse, so a missing or non-numeric entry throws before anything past that point is
        /// printed.
        /// </summary>
        private void huadanComPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent == null) return;
            // main holds the order header fields (tablename, serialno, orderno, addtime, sctime,
            // payway, amount, exceptionamount, youhui, remark, customremark). Each is read with an
            // indexer followed by ToString, except payway, remark and customremark, which tolerate
            // a missing key.
            JObject main = (JObject)pcontent["main"];

            // mtimes is passed as the size multiplier for the table name, payment line and remark,
            // and it also shifts those runs left by 12 * mtimes in their offset formulas.
            uint mtimes = 2;//字节扩大倍数
            //纸张大小
            int psize = int.Parse(printer["psize"].ToString());
            // For a psize not matched below, width stays equal to psize and mtimes stays 2. For
            // example, psize 60 gives width 60 and the 48-dash divider.
            int width = psize;
            string line = "------------------------------------------------";
            // Each supported paper size sets the offset base width and a divider string sized to
            // that paper. Only the 80 size keeps the default 48-dash divider.
            if (psize == 58)
            {
                PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
                mtimes = 1;
                width = 190;
                line = "-------------------------------";
            }
            else if (psize == 70)
            {
                mtimes = 2;
                width = 250;
                line = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                mtimes = 2;
                width = 270;
                line = "---------------------------------------------";
            }
            else if (psize == 80)
            {
                mtimes = 2;
                width = 286;
            }
            // Line spacing 30 is set again here for every size, so it applies to all paper widths
            // before the shop name is printed.
            PosPrintService.ComBeiYangOPOS.POS_SetLineSpacing(30);
            int shopstrWidth = getStringLength(shopname);
            // The shop name offset is (width - len*6) - 12*mtimes, with len taken from
            // getStringLength. For example, on 58 paper with len 10 this gives 190 - 60 - 12 =
            // 118.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(shopname, (uint)((width - shopstrWidth * 6) - (12 * mtimes)), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            string tablename = main["tablename"].ToString();
            bool isChinese = HasChinese(tablename);
            string serialno = main["serialno"].ToString();
            // A serialno that Convert.ToInt32 rejects is caught and left unchanged. A valid number
            // is formatted below.
            try
            {
                int _serialno = Convert.ToInt32(serialno);
                // D3 zero-pads the number to three digits and -4 left-aligns it in four
                // characters. So 7 becomes "007 ", 12 becomes "012 ", and 1234 stays "1234".
                serialno = string.Format("{0,-4:D3}", _serialno);
            }
            catch (Exception E)
            {
                Console.WriteLine("结款小票的打印:" + E.Message);
            }

            // A table name containing Chinese is used as is. Any other name gets the 号桌 suffix, so
            // "12" with serial 7 prints as "12号桌 007 ".
            if (isChinese)
            {
                tablename = tablename + " " + serialno;
            }
            else
            {
                tablename = tablename + "号桌 " + serialno;
            }
            int strWidth = getStringLength(tablename);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            // The table name is drawn with the Chinese font at height multiplier 2. Its offset is
            // width - len*12 - 12*mtimes; for example, on 80 paper with len 8 that is 286 - 96 -
            // 24 = 166.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(tablename, (uint)(width - strWidth * 12 - (12 * mtimes)), mtimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("订单编号", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            int ordernoLen = getStringLength(main["orderno"].ToString());
            // Value columns are right-aligned at width*2 - len*12 while their labels sit at offset
            // 0. For example, on 80 paper a 16-unit order number starts at 572 - 192 = 380. The
            // same pattern is used for the two time fields below.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["orderno"].ToString(), (uint)(width * 2 - ordernoLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("点餐时间", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            int addtimeLen = getStringLength(main["addtime"].ToString());
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["addtime"].ToString(), (uint)(width * 2 - addtimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("用餐时间", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            int sctimeLen = getStringLength(main["sctime"].ToString());
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["sctime"].ToString(), (uint)(width * 2 - sctimeLen * 12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            // The divider is printed without a following feed here. The feed comes either inside
            // the payway block or just after it.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

            // The payment line is printed only when payway exists and is non-empty. Its text ends
            // with "\n" and is followed by another divider.
            if (main["payway"] != null && !"".Equals(main["payway"].ToString()))
            {
                string payway = main["payway"].ToString();
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                int payLen = getStringLength(payway);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(payway + "买单\n", (uint)(width - payLen * 12 - (12 * mtimes)), mtimes, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            }
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("项目", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

            // The quantity header sits 24 units left of the quantity column, whose offset is
            // (width-120)*2. On 80 paper that is 332 - 24 = 308.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("数量", (uint)((width -120) * 2 - 24), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            int _jewidth = getpos(1, "金额");
            // The amount header offset is (width - n*12)*2 - 24, where n is the count getpos
            // returns for the label.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("金额", (uint)((width - _jewidth * 12) * 2 - 24), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            JArray items = (JArray)pcontent["items"];

            // fontsize selects the size multipliers fs and lm passed to POS_S_TextOut for item
            // rows, and m, the name width at which an item name is split onto a second line.
            int fontsize = int.Parse(printer["fontsize"].ToString());
            uint fs = 2; //大字
            uint lm = mtimes;//双倍

            int m = 6;
            // Case 0 and unknown values keep fs 2, lm = mtimes and m 6. Case 1 gives 1/1/12, case
            // 2 gives 2/1/10, and case 3 gives 2/2/6.
            switch (fontsize) {
                //1：小字号，其余参照
                case 0:
                    break;
                case 1:
                    fs = 1;
                    lm = 1;
                    m = 12;
                    break;
                case 2:
                    fs = 2;
                    lm = 1;
                    m = 10;
                    break;
                case 3:
                    fs = 2;
                    lm = 2;
                    break;
                default:
                    break;
            }

            if (items.Count > 0) {
                for (int i = 0; i < items.Count; i++)
                {
                    string num = items[i]["num"].ToString();
                    string price = items[i]["price"].ToString();
                    // A positive weight replaces num with the weight as printed by
                    // float-to-string, so a weight of "0.50" prints as 0.5. A zero or negative
                    // weight keeps num.
                    if (items[i]["weight"] != null) {
                        string weight = items[i]["weight"].ToString();
                        float fweight = float.Parse(weight);
                        if (fweight > 0)
                        {
                            num = fweight + "";
                        }
                    }
                    string name = items[i]["name"].ToString();
                    string zuofa = items[i]["zuofa"].ToString();
                    string agioprice = "0";
                    if (items[i]["agioprice"] != null) {
                        agioprice = items[i]["agioprice"].ToString();
                    }
                    // When isexception is present and not "1", a zero price tags the item (赠).
                    // Otherwise a price string exactly equal to agioprice tags it (折); this is a
                    // string comparison, so "10" and "10.00" do not match. A missing isexception,
                    // or "1", tags the item (退).
                    if (items[i]["isexception"] != null && !items[i]["isexception"].ToString().Equals("1")) {
                        float fprice = float.Parse(price);
                        if (fprice == 0)
                        {
                            name = "(赠)" + name;
                        }
                        else {
                            if (agioprice.Equals(price)) {
                                name = "(折)" + name;
                            }
                        }
                    }
                    else {
                        name = "(退)" + name;
                    }
                    // Items whose istaocan is "0" are skipped entirely, after the tagging above. A
                    // missing istaocan prints the item.
                    if (items[i]["istaocan"] != null) {
                        string istaocan = items[i]["istaocan"].ToString();
                        if (istaocan.Equals("0"))
                        {
                            continue;
                        }
                    }
                    if (items[i]["guigename"] != null && !items[i]["guigename"].ToString().Equals(""))
                    {
                        name = name + "(" + items[i]["guigename"].ToString() + ")";
                    }
                    string name1 = "";
                    // The name's width is its Han count plus half the remaining characters,
                    // rounded up. For example, 5 Han and 4 other characters give 5 + 2 = 7, which
                    // exceeds the default m of 6.
                    int hanNum = GetHanNumFromString(name);
                    int otherNum = (int)Math.Ceiling((name.Length - hanNum) / 2d);
                    int nameWidth = hanNum + otherNum;
                    if (nameWidth > m)
                    {
                        // The split is by character index, not by width. The first m characters
                        // stay on the row and the rest go to name1, which is printed on its own
                        // line after the row.
                        name1 = name.Substring(m, name.Length - m);
                        name = name.Substring(0, m);
                    }
                    // The unit is appended after the name split, so it never affects the name
                    // width.
                    if (items[i]["unit"] != null && !"".Equals(items[i]["unit"].ToString()))
                    {
                        num = num + items[i]["unit"];
                    }
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(name, (uint)0, fs, lm, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    // The quantity column offset is (width-120)*2 and does not depend on the
                    // quantity's length. On 80 paper it is 332.
                    PosPrintService.ComBeiYangOPOS.POS_S_TextOut(num, (uint)((width - 120) * 2), fs, lm, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    // The price is parsed from the raw price string, fixed to two decimals and
                    // right-aligned in six characters, so 8.5 becomes "  8.50".
                    string _price = float.Parse(price).ToString("F2");
                    if (items[i]["isexception"] != null && !items[i]["isexception"].ToString().Equals("1")){
                        _price = string.Format("{0,6}", _price);
                        int priceLen = getStringLength(_price);
                        // The price's right-alignment offset is scaled by fs. With fs 2 and a
                        // six-character price on 80 paper, it is 572 - 144 = 428.
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut(_price, (uint)(width * 2 - priceLen * 12 * fs), fs, lm, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    }
                    else {
                        _price = string.Format("{0,6}", _price);
                        int priceLen = getStringLength(_price);
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut(_price, (uint)(width * 2 - priceLen * 12 * fs), fs, lm, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    }
                    PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                    // name1 is non-empty only when the name was split above. It uses the same
                    // fs/lm multipliers as the main row.
                    if (!name1.Equals(""))
                    {
                        PosPrintService.ComBeiYangOPOS.POS_S_TextOut(name1, (uint)0, fs, lm, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                    }
                    // The cooking note (zuofa) is indented and printed at multiplier 1 whatever
                    // the fontsize setting.
                    if (zuofa != null && !zuofa.Equals(""))
                    {
                      PosPrintService.ComBeiYangOPOS.POS_S_TextOut("    <" + zuofa + ">", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                      PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                    }
                }
            }
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("总金额", (uint)0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            int total = getStringLength(main["amount"].ToString() + "元");
            // The total is the raw amount string plus 元, right-aligned with the same width*2 -
            // len*12 rule used for the header values.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["amount"].ToString() + "元", (uint)(width * 2  - total  *( 12 )), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            // exceptionamount and youhui are parsed with float.Parse, so they must be present and
            // numeric. Each line prints only when its value is above zero.
            float examount = float.Parse(main["exceptionamount"].ToString());
            if (examount > 0)
            {
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("异常金额", (uint)0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int exceptionLen = getpos(1, main["exceptionamount"].ToString() + "元");
                // This offset uses (width - n*12)*2 + 12, where n comes from getpos. On 80 paper
                // with n 5 it is (286 - 60)*2 + 12 = 464.
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["exceptionamount"].ToString() + "元", (uint)((width - (exceptionLen * 12)) * 2+12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            }
            float youhui = float.Parse(main["youhui"].ToString());
            if (youhui > 0)
            {
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("优惠", (uint)0, 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int youhuiLen = getpos(1, main["youhui"].ToString() + "元");
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(main["youhui"].ToString() + "元", (uint)((width - youhuiLen * 12) * 2+12), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            }
            // The net-received line appears only when there is an exception amount or a discount.
            // Otherwise the total stands alone before the divider.
            if ((youhui + examount) > 0)
            {
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut("实收", (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                float hj = float.Parse(main["amount"].ToString());
                // The net amount is amount minus exceptionamount minus youhui, rounded to two
                // places. For example, 100 - 5 - 10.5 prints as 84.5元.
                string shishou = Math.Round((double)(hj - examount - youhui), 2) + "元";
                int shishouLen = getpos(1, shishou);
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(shishou, (uint)((width - shishouLen * 12) * 2), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            }
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut(line, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            PosPrintService.ComBeiYangOPOS.POS_FeedLine();
            // 备注: is three characters long, so the length test passes only when remark or
            // customremark adds text. A missing key adds nothing.
            string mark= "备注:" + main["remark"] + main["customremark"];
            if (mark.Length > 3)
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(mark, (uint)(0), mtimes, 2, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            // The optional comm text is printed after a feed, with a leading newline.
            if (pcontent.Keys.Contains("comm")) {
                PosPrintService.ComBeiYangOPOS.POS_FeedLine();
                string pscomm = "\n" + (string)pcontent["comm"];
                PosPrintService.ComBeiYangOPOS.POS_S_TextOut(pscomm, (uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            }
            
            // Two blank lines are sent, then the method waits one second before issuing the paper
            // cut.
            PosPrintService.ComBeiYangOPOS.POS_S_TextOut("\n\n",(uint)(0), 1, 1, PosPrintService.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
            System.Threading.Thread.Sleep(1000);
            PosPrintService.ComBeiYangOPOS.POS_CutPaper(1, 30);
        }


        //打印单元
        private void huadanUsbPrintPage(string printname, Dictionary<string, object> printer)
        {
            // Unlike the serial path, this path lays out each line as a single padded string.
            // Offsets are never computed from width; position comes from space counts inside the
            // strings.
            if (pcontent == null) return;
            JObject main = (JObject)pcontent["main"];

            uint mtimes = 2;//字节扩大倍数
            //纸张大小
            int psize = int.Parse(printer["psize"].ToString());
            int width = psize;
            // The psize branches below set the divider length used for every separator line in
            // this path.
            string line = "------------------------------------------------";
            if (psize == 58)
            {
                mtimes = 1;
                width = 190;
                line = "--------------------------------";
            }
            else if (psize == 70)
            {
                mtimes = 2;
                width = 250;
                line = "-----------------------------------------";
            }
            else if (psize == 76)
            {
                mtimes = 2;
                width = 260;
                line = "----------------------------------------";
            }
            else if (psize == 80)
            {
                mtimes = 2;
                width = 260;
            }

            // The handle is opened from printname and wrapped in a read/write FileStream. Both
            // using blocks dispose the stream and then the handle when printing ends or throws.
            using (Microsoft.Win32.SafeHandles.SafeFileHandle printerHandle = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
            {
                using (System.IO.FileStream outfile = new System.IO.FileStream(printerHandle, System.IO.FileAccess.ReadWrite))
                {
                    // The shop name is the first write, with both double flags false and a final
                    // argument of 2, matching the table name and payment lines.
                    OnWriteData(outfile, shopname, false, false, false, 2);
                    // fontsize 3 sets double width and height, 2 sets double height only, 1 sets
                    // double width only, and 0 or any other value leaves both off. These flags
                    // apply only to item rows.
                    int fontsize = int.Parse(printer["fontsize"].ToString());
                    bool double_width = false;
                    bool double_height = false;
                    bool onera = false;
                    // length is the column width, as measured by getStringLength, reserved for the
                    // item name before the quantity column.
                    int length = 18;
                    if (fontsize != 0) {
                        if (fontsize == 3) {
                            double_height = true;
                            double_width = true;
                            length = 18;
                        }
                        else if (fontsize == 2) {
                            double_height = true;
                        }
                        else if (fontsize == 1) {
                            double_width = true;
                        }
                    }
                    string tablename = main["tablename"].ToString();
                    bool isChinese = HasChinese(tablename);
                    string serialno = main["serialno"].ToString();
                    try
                    {
                        int _serialno = Convert.ToInt32(serialno);
                        // This uses the same serial formatting as the serial-port path: 7 becomes
                        // "007 ", and a non-numeric serial is kept as is.
                        serialno = string.Format("{0,-4:D3}", _serialno);
                    }
                    catch (Exception E)
                    {
                        Console.WriteLine("结款小票的打印:" + E.Message);
                    }
                    if (isChinese)
                    {
                        tablename = tablename + " " + serialno;
                    }
                    else
                    {
                        tablename = tablename + "号桌 " + serialno;
                    }
                    // The table name is written with both double flags set.
                    OnWriteData(outfile, tablename, true, true, false, 2);
                    string orderno = main["orderno"].ToString();
                    // The order number is right-aligned in 19 characters after a fixed label, so
                    // shorter numbers are padded on the left.
                    orderno = string.Format("{0,19}", orderno);
                    OnWriteData(outfile, "订单编号     " + orderno, false, false, false, 1);
                    OnWriteData(outfile, "点餐时间             " + main["addtime"].ToString(), false, false, false, 1);
                    // A sctime shorter than three characters gets a longer run of spaces after the
                    // label than a longer value does, shifting it further right.
                    if (main["sctime"].ToString().Length < 3) OnWriteData(outfile, "用餐时间                    " + main["sctime"].ToString(), false, false, false, 1);
                    else OnWriteData(outfile, "用餐时间                " + main["sctime"].ToString(), false, false, false, 1);
                    // When payway is present and non-empty, a divider and a payment line are
                    // added. The common divider follows either way.
                    if (main["payway"] != null && !"".Equals(main["payway"].ToString())) {
                        string payway = main["payway"].ToString();
                        OnWriteData(outfile, line, false, false, false, 1);
                        OnWriteData(outfile, payway + "买单", false, false, false, 2);
                    }
                    OnWriteData(outfile, line, false, false, false, 1);
                    // This header's spacing lines up with the padded columns built for each item:
                    // name up to length, five for quantity, three spaces, then a six-character
                    // price.
                    OnWriteData(outfile, "项目              数量      金额", false, false, false, 1);
                    OnWriteData(outfile, line, false, false, false, 1);
                    JArray items = (JArray)pcontent["items"];
                    if (items.Count > 0)
                    {
                        for (int i = 0; i < items.Count; i++)
                        {
                            string num = items[i]["num"].ToString();
                            // The weight, tagging and istaocan rules match the serial path: a
                            // positive weight replaces num, tags are (赠), (折) or (退), and istaocan
                            // "0" skips the item.
                            if (items[i]["weight"] != null) {
                                string weight = items[i]["weight"].ToString();
                                float fweight = float.Parse(weight);
                                if (fweight > 0)
                                {
                                    num = fweight + "";
                                }
                            }
                            string name = items[i]["name"].ToString();
                            string zuofa = items[i]["zuofa"].ToString();
                            string price0 = items[i]["price"].ToString();
                            string agioprice = "0";
                            if (items[i]["agioprice"] != null) {
                                agioprice = items[i]["agioprice"].ToString();
                            }
                            string extline = "";
                            if (items[i]["isexception"] != null && !items[i]["isexception"].ToString().Equals("1")) {
                                float fprice0 = float.Parse(price0);
                                if (fprice0 == 0)
                                {
                                    name = "(赠)" + name;
                                    extline = " ";
                                }
                                else {
                                    if (agioprice.Equals(price0)){
                                        name = "(折)" + name;
                                        extline = " ";
                                    }
                                }
                            }
                            else {
                                name = "(退)" + name;
                                extline = " ";
                            }
                            if (items[i]["istaocan"] != null) {
                                string istaocan = items[i]["istaocan"].ToString();
                                if (istaocan.Equals("0"))
                                {
                                    continue;
                                }
                            }
                            if (items[i]["guigename"] != null && !items[i]["guigename"].ToString().Equals(""))
                            {
                                name = name + "(" + items[i]["guigename"].ToString() + ")";
                            }
                            string name1 = "";
                            // A name measuring over length is split at character length/2, so with
                            // 18 the first 9 characters stay in the name column and the rest go to
                            // name1.
                            int namelength = getStringLength(name);
                            if (namelength > length)
                            {
                                int cwidth = length / 2;
                                name1 = name.Substring(cwidth, name.Length - cwidth);
                                name = name.Substring(0, cwidth);
                            }

                            // The name is padded with fillLength spaces so the quantity column
                            // starts at a fixed place. For example, a measure of 10 adds 8 spaces,
                            // and a measure at or above 18 adds none.
                            int fillLength = (length - getStringLength(name));
                            if (fillLength > 0)
                            {
                                string _name = string.Format("{0,-" + fillLength + "}", "");
                                name += _name;
                            }
                            if (items[i]["unit"] != null && !"".Equals(items[i]["unit"].ToString()))
                            {
                                num = num + items[i]["unit"];
                            }
                            int numLength = getStringLength(num);

                            // The quantity with its unit fills five columns. Wider text is cut to
                            // at most five characters, and narrower text is padded with spaces.
                            if (numLength > 5)
                            {
                                num = num.Substring(0, Math.Min(5, num.Length));//对3位数以上截取
                            }
                            else
                            {
                                // A measure of exactly 5 gives alignment 0, which adds no spaces.
                                // A measure of 3 adds 2 spaces.
                                string _num = string.Format("{0,-" + (5 - numLength) + "}", "");
                                num += _num;
                            }
                            // The price is fixed to two decimals and right-aligned in six
                            // characters, so 12 becomes " 12.00".
                            string _price = float.Parse(price0).ToString("F2");
                            // ext is the gap between the quantity and price columns. It stays
                            // three spaces unless onera is set.
                            string ext = "   ";
                            if (onera) {
                                ext = "";
                            }
                            if (items[i]["isexception"] != null && !items[i]["isexception"].ToString().Equals("1"))
                            {
                                _price = string.Format("{0,6}", _price);
                                // Each item row is one OnWriteData call whose text is name,
                                // quantity, gap, price and then any name overflow (name1). The
                                // overflow follows the price in the same write rather than going
                                // on a separate call.
                                if (i == items.Count - 1)
                                    OnWriteData(outfile, name + num + ext + _price + name1, double_width, double_height, onera, 1);
                                else
                                    OnWriteData(outfile, name + num + ext + _price + name1, double_width, double_height, onera, 1);
                            }
                            else
                            {
                                _price = string.Format("{0,6}", _price);
                                if (i == items.Count - 1)
                                    OnWriteData(outfile, name + num + ext + _price + name1, double_width, double_height, onera, 1);
                                else
                                    OnWriteData(outfile, name + num + ext + _price + name1, double_width, double_height, onera, 1);
                            }
                            // The cooking note goes on its own indented line, written without
                            // doubling.
                            if (zuofa != null && !"".Equals(zuofa))
                            {
                                OnWriteData(outfile, "    <" + zuofa + ">", false, false, false, 1);
                            }
                        }
                    }
                    OnWriteData(outfile, line, false, false, false, 1);
                    // The total is the raw amount plus 元, right-aligned in seven characters, so
                    // "100元" gains three leading spaces.
                    string totalprice = string.Format("{0,7}", main["amount"].ToString() + "元");
                    OnWriteData(outfile, "总金额                  " + totalprice, false, false, false, 1);
                    float examount = float.Parse(main["exceptionamount"].ToString());
                    if (examount > 0)
                    {
                        string exceptionamount = main["exceptionamount"].ToString();
                        exceptionamount = string.Format("{0,7}", (exceptionamount + "元"));
                        // The exception amount line uses the raw string, while the discount below
                        // formats the parsed float, so "5.00" in youhui prints as 5元.
                        OnWriteData(outfile, "-异常金额               " + exceptionamount, false, false, false, 1);
                    }
                    float youhui = float.Parse(main["youhui"].ToString());
                    if (youhui > 0)
                    {
                        string discount = string.Format("{0,7}", youhui + "元");
                        OnWriteData(outfile, "优惠                    " + discount, false, false, false, 1);

                    }
                    if ((youhui + examount) > 0)
                    {
                        OnWriteData(outfile, line, false, false, false, 1);
                        float hj = float.Parse(main["amount"].ToString());
                        // The net amount is amount minus exceptionamount minus youhui, rounded to
                        // two places and right-aligned in seven characters. It is printed only
                        // when either deduction is above zero.
                        string shishou = Math.Round((double)(hj - examount - youhui), 2) + "元";
                        shishou = string.Format("{0,7}", shishou);
                        OnWriteData(outfile, "实收                    " + shishou, false, false, false, 1);
                    }
                    OnWriteData(outfile, line, false, false, false, 1);
                    // The remark prints, doubled in both directions, only when remark or
                    // customremark adds text after the three-character 备注: label.
                    string mark = "备注:" + main["remark"] + main["customremark"];
                    if (mark.Length > 3)
                        OnWriteData(outfile, mark, true, true, false, 1);
                    // The optional comm text is written as a plain line, without the leading
                    // newline the serial path adds.
                    if (pcontent.Keys.Contains("comm"))
                    {
                        string pscomm = (string)pcontent["comm"];
                        OnWriteData(outfile, pscomm, false, false, false, 1);
                    }
                    // The cut command is written through the stream, then the thread waits one
                    // second before the stream is closed.
                    cutPage(outfile);
                    System.Threading.Thread.Sleep(1000);
                    outfile.Close();
                }
            }

        }

    }
}
