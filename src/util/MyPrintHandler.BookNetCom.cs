/*
 * Prints a food-order receipt from the shared pcontent dictionary and shopname field through two
 * near-identical methods: bookPrintPage drives BeiYangOPOS and bookComPrintPage drives
 * ComBeiYangOPOS. Each reads paper width and font size from the printer dictionary and turns them
 * into a base offset k, a divider string and the arguments used for the heading and item rows. It
 * then prints, in order, the shop name, an order-type heading, order number and times, an item
 * table, the total, the note and the contact lines. The BeiYangOPOS method checks getNetStatus
 * before cutting and throws if the check fails, while the ComBeiYangOPOS method cuts without a
 * check.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Newtonsoft.Json;
using PosPrintService;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        //校园外卖小票格式
        private void bookPrintPage(string printname, Dictionary<string, object> printer)
        {
            // Nothing is printed when pcontent is null. Otherwise every map lookup below throws
            // KeyNotFoundException if its key is absent, and lookups followed by ToString also
            // throw on a null value. Any such failure stops the receipt part-way, after the
            // earlier lines have already been sent to the printer.
            if (pcontent != null)
            {
                // map is the same dictionary object as pcontent, not a copy, and the item list
                // further down is read through pcontent directly.
                Dictionary<string, Object> map = pcontent;

                // a is passed as the third argument of the heading, note and contact TextOut calls
                // and also seeds a1 below. It drops to 1 only for 58 mm paper.
                uint a = 0x02;
                // psize must parse as an integer or int.Parse throws. k starts as the raw width
                // and is replaced for the four known sizes. Any other width, e.g. 90, keeps k = 90
                // and the default divider.
                int paperWidth = int.Parse(printer["psize"].ToString());
                int k = paperWidth;
                string xline = "------------------------------------------------";
                // The known widths map to k as follows: 58 gives 190, 70 gives 250, 76 gives 260
                // and 80 gives 280. Widths 58, 70 and 76 each get their own shorter divider, while
                // 80 keeps the default one.
                if (paperWidth == 58)
                {
                    BeiYangOPOS.POS_SetLineSpacing(30);
                    a = 0x01;
                    k = 190;
                    xline = "-------------------------------";
                }
                else if (paperWidth == 70)
                {
                    a = 0x02;
                    k = 250;
                    xline = "-----------------------------------------";
                }
                else if (paperWidth == 76)
                {
                    a = 0x02;
                    k = 260;
                    xline = "----------------------------------------";
                }
                else if (paperWidth == 80)
                {
                    a = 0x02;
                    k = 280;
                }

                // Line spacing is set to 30 for every paper width before the first text is sent.
                BeiYangOPOS.POS_SetLineSpacing(30);
                // The shop name is placed at k - pos*12, where pos is getpos's result for
                // shopname; e.g. k = 190 and pos = 5 give offset 130. The int result is cast to
                // uint, so under the default unchecked context a negative difference becomes a
                // very large offset.
                int pos = getpos(0, shopname);
                BeiYangOPOS.POS_S_TextOut(shopname, (uint)(k - pos * 12), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                string type = map["type"].ToString();
                string otype = map["otype"].ToString();
                string noticetype = map["noticetype"].ToString();
                string typeStr = "";
                // The heading is built in three steps: the platform suffix first, then the
                // order-kind prefix, then the refund suffix. For example, type "0", otype "eleme"
                // and noticetype "14" give 预定订单（饿了么）（退）. Any otype other than the two names adds
                // nothing.
                if (otype != null && "meituan".Equals(otype))
                {
                    typeStr += "（美团）";
                }
                else if (otype != null && "eleme".Equals(otype))
                {
                    typeStr += "（饿了么）";
                }
                // Only type "0" yields 预定订单. Every other value, including "1", is labelled 外卖订单.
                if (type != null && "0".Equals(type))
                {
                    typeStr = "预定订单" + typeStr;
                }
                else
                {
                    typeStr = "外卖订单" + typeStr;
                }
                if (noticetype != null && "14".Equals(noticetype))
                {
                    typeStr += "（退）";
                }
                bool haveChinese = HasChinese(typeStr);
                // pos is recomputed from typeStr, so the heading's offset below depends on the
                // heading text rather than on the shop name.
                pos = getpos(0, typeStr);
                

                // fontsize selects the item-row arguments: b and a1 go to each item's TextOut
                // calls, and maxlen caps the name width before it wraps. The defaults (b = 2, a1 =
                // a, maxlen = 6) apply to 0 and to any unlisted value. A value of 1 gives 1, 1 and
                // 13; 2 gives 1, 2 and 10; 3 gives 2, 2 and 6. fontsize must also parse as an
                // integer.
                int fontsize = int.Parse(printer["fontsize"].ToString());

                uint b = 2,a1=a;
                int maxlen = 6;
                if (fontsize == 0)
                {
                }
                else if (fontsize == 1)
                {
                    b = 1;
                    a1 = 1;
                    maxlen = 13;
                }
                else if (fontsize == 2)
                {
                    b = 1;
                    a1 = 2;
                    maxlen = 10;
                }
                else if (fontsize == 3)
                {
                    b = 2;
                    a1 = 2;
                
                }
          

                BeiYangOPOS.POS_FeedLine();
                // The heading steps 24 per pos unit instead of 12 and uses the Chinese font type;
                // e.g. k = 280 and pos = 4 give offset 184.
                BeiYangOPOS.POS_S_TextOut(typeStr, (uint)(k - pos * 12 * 2), a, 0x02, BeiYangOPOS.POS_FONT_TYPE_CHINESE, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // Labels print at offset 0, and each value on the same line goes to (k -
                // getStringLength(value)*6)*2. For example, k = 280 and a length of 16 give (280 -
                // 96)*2 = 368, so longer values start further left.
                BeiYangOPOS.POS_S_TextOut("订单编号", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut(map["orderno"].ToString(), (uint)((k - getStringLength(map["orderno"].ToString()) * 6) * 2), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut(map["addtime"].ToString(), (uint)((k - getStringLength(map["addtime"].ToString()) * 6) * 2), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("用餐时间", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut(map["jctime"].ToString(), (uint)((k - getStringLength(map["jctime"].ToString()) * 6) * 2), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("项目", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // In the table header, 数量 sits at k + 48, 12 units left of the quantities printed
                // at k + 60. 金额 uses the same right-hand formula as the order values above.
                BeiYangOPOS.POS_S_TextOut("数量", (uint)(k + 48), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_S_TextOut("金额", (uint)((k - getStringLength("金额") * 6) * 2), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // pcontent["items"] must hold a JArray: any other token type fails the cast, and a
                // null value fails at items.Count.
                JArray items = (JArray)pcontent["items"];
                if (items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        // num, price and name are required on every item. A missing token comes
                        // back null from the JToken indexer, and ToString then throws.
                        String nums = items[i]["num"].ToString();
                        String pricex = items[i]["price"].ToString();

                        // A positive weight replaces the count, e.g. weight "0.5" shows 0.5
                        // instead of num. A zero or negative weight keeps num, and a non-numeric
                        // weight makes float.Parse throw.
                        if (items[i]["weight"] != null)
                        {
                            string weight = items[i]["weight"].ToString();
                            float weightf = float.Parse(weight);
                            if (weightf > 0)
                            {
                                nums = weightf + "";
                            }
                        }

                        String itemname = items[i]["name"].ToString();

                        // Items whose istaocan is "0" are skipped entirely and print no row. Items
                        // without that key, or with any other value, are printed.
                        if (items[i]["istaocan"] != null)
                        {
                            string istaocan = items[i]["istaocan"].ToString();
                            if (istaocan.Equals("0"))
                            {
                                continue;
                            }
                        }

                        // A non-empty unit is appended straight after the count with no space,
                        // e.g. "2" and "kg" give "2kg".
                        if (items[i]["unit"] != null && !"".Equals(items[i]["unit"].ToString()))
                        {
                            nums = nums + items[i]["unit"];
                        }
                        string yushi = "";
                        // namewidth counts each character reported by GetHanNumFromString as one
                        // unit and all other characters together as half a unit each, rounded up.
                        // For example, 8 characters with hannum 4 give 4 + ceil(4/2) = 6, which
                        // fits maxlen 6, while 8 characters with hannum 8 give 8 and wrap.
                        int hannum = GetHanNumFromString(itemname);
                        int restwidth = (int)Math.Ceiling(((double)itemname.Length - hannum) / 2);
                        int namewidth = hannum + restwidth;
                        // The wrap splits at character index maxlen, not at a width, so the first
                        // line always holds exactly maxlen characters. yushi receives the rest of
                        // the name.
                        if (namewidth > maxlen)
                        {
                            yushi = itemname.Substring(maxlen, itemname.Length - maxlen);
                            itemname = itemname.Substring(0, maxlen);
                        }
                        // Each row prints the name at offset 0 and the quantity at k + 60, both
                        // with the b and a1 chosen from fontsize.
                        BeiYangOPOS.POS_S_TextOut(itemname, 0, b, a1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_S_TextOut(nums, (uint)(k + 60), b, a1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                        // The price is reformatted with two decimals, e.g. "12.5" becomes 12.50.
                        // Its offset also multiplies the length by b, so with b = 2, k = 280 and a
                        // length of 5 the offset is (280 - 60)*2 = 440.
                        string itemprice = float.Parse(pricex).ToString("F2");
                        BeiYangOPOS.POS_S_TextOut(itemprice, (uint)((k - getStringLength(itemprice) * 6 * b) * 2), b, a1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        BeiYangOPOS.POS_FeedLine();
                        // The remainder of a wrapped name goes on its own line at offset 0, after
                        // the row's line feed.
                        if (!yushi.Equals(""))
                        {
                            BeiYangOPOS.POS_S_TextOut(yushi, 0, b, a1, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            BeiYangOPOS.POS_FeedLine();
                        }
                    }
                }
                BeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                BeiYangOPOS.POS_S_TextOut("总金额", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // 元 is appended before the length is measured, so the unit counts toward the
                // right-hand offset of the total.
                BeiYangOPOS.POS_S_TextOut(map["realamount"].ToString() + "元", (uint)((k - getStringLength(map["realamount"].ToString() + "元") * 6) * 2), 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
               
                BeiYangOPOS.POS_FeedLine();
              

                BeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();
                // 备注: is three characters long, so Length > 3 only when the note is non-empty. A
                // null comm concatenates as an empty string and prints nothing, but a missing key
                // still throws.
                string comm = "备注:" + map["comm"];
                if(comm.Length>3)BeiYangOPOS.POS_S_TextOut(comm+"\n", 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // Orders of type "1" print the address before the contact details. Every other
                // type prints the contact details and then the party size, with no address.
                string stype = map["type"].ToString();
                if ("1".Equals(stype))
                {
                    string address = map["address"]+"\n";
                    BeiYangOPOS.POS_S_TextOut(address, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linkman = map["linkman"] + "  " + map["sex"]+"\n";
                    BeiYangOPOS.POS_S_TextOut(linkman, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linktel = map["linktel"] + "";
                    BeiYangOPOS.POS_S_TextOut(linktel, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                else
                {
                    string linkman = map["linkman"] + "  " + map["sex"] + "\n";
                    BeiYangOPOS.POS_S_TextOut(linkman, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linktel = map["linktel"] + "";
                    BeiYangOPOS.POS_S_TextOut(linktel, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string userpeople = "用餐人数:" + map["usepeoples"] + "人";
                    BeiYangOPOS.POS_S_TextOut(userpeople, 0, a, 0x02, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                // Two blank lines and a feed move the paper past the last text before the cut.
                BeiYangOPOS.POS_S_TextOut("\n\n", 0, 0x01, 0x01, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                BeiYangOPOS.POS_FeedLine();

                // After a two-second wait, getNetStatus is queried. If it returns false, an
                // Exception is thrown before POS_CutPaper, so the receipt is left uncut and the
                // caller receives the failure.
                Thread.Sleep(2000);
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }
                BeiYangOPOS.POS_CutPaper(0x01, 30);
            }
        }

        //校园外卖小票格式
        private void bookComPrintPage(string printname, Dictionary<string, object> printer)
        {
            // This method follows bookPrintPage line for line, but issues every command through
            // ComBeiYangOPOS. The same key requirements, offsets and worked numbers apply, and
            // only the ending differs.
            if (pcontent != null)
            {
                Dictionary<string, Object> map = pcontent;

                uint a = 0x02;
                // As before, psize must parse as an integer, and unknown widths keep k equal to
                // the raw width with the default divider.
                int paperWidth = int.Parse(printer["psize"].ToString());
                int k = paperWidth;
                string xline = "------------------------------------------------";
                if (paperWidth == 58)
                {
                    ComBeiYangOPOS.POS_SetLineSpacing(30);
                    a = 0x01;
                    k = 190;
                    xline = "-------------------------------";
                }
                else if (paperWidth == 70)
                {
                    a = 0x02;
                    k = 250;
                    xline = "-----------------------------------------";
                }
                else if (paperWidth == 76)
                {
                    a = 0x02;
                    k = 260;
                    xline = "----------------------------------------";
                }
                else if (paperWidth == 80)
                {
                    a = 0x02;
                    k = 280;
                }

                ComBeiYangOPOS.POS_SetLineSpacing(30);
                int pos = getpos(0, shopname);
                ComBeiYangOPOS.POS_S_TextOut(shopname, (uint)(k - pos * 12), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                string type = map["type"].ToString();
                string otype = map["otype"].ToString();
                string noticetype = map["noticetype"].ToString();
                string typeStr = "";
                if (otype != null && "meituan".Equals(otype))
                {
                    typeStr += "（美团）";
                }
                else if (otype != null && "eleme".Equals(otype))
                {
                    typeStr += "（饿了么）";
                }
                if (type != null && "0".Equals(type))
                {
                    typeStr = "预定订单" + typeStr;
                }
                else
                {
                    typeStr = "外卖订单" + typeStr;
                }
                if (noticetype != null && "14".Equals(noticetype))
                {
                    typeStr += "（退）";
                }
                bool haveChinese = HasChinese(typeStr);
                pos = getpos(0, typeStr);


                // The fontsize mapping is the same as in bookPrintPage: 0 and unlisted values keep
                // b = 2, a1 = a and maxlen = 6.
                int fontsize = int.Parse(printer["fontsize"].ToString());

                uint b = 2, a1 = a;
                int maxlen = 6;
                if (fontsize == 0)
                {
                }
                else if (fontsize == 1)
                {
                    b = 1;
                    a1 = 1;
                    maxlen = 13;
                }
                else if (fontsize == 2)
                {
                    b = 1;
                    a1 = 2;
                    maxlen = 10;
                }
                else if (fontsize == 3)
                {
                    b = 2;
                    a1 = 2;

                }


                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(typeStr, (uint)(k - pos * 12 * 2), a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("订单编号", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut(map["orderno"].ToString(), (uint)((k - getStringLength(map["orderno"].ToString()) * 6) * 2), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut(map["addtime"].ToString(), (uint)((k - getStringLength(map["addtime"].ToString()) * 6) * 2), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("用餐时间", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut(map["jctime"].ToString(), (uint)((k - getStringLength(map["jctime"].ToString()) * 6) * 2), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("项目", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut("数量", (uint)(k + 48), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut("金额", (uint)((k - getStringLength("金额") * 6) * 2), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                // The items come from pcontent, which is the same object as map. Skipped istaocan
                // "0" entries leave no gap in the printed table.
                JArray items = (JArray)pcontent["items"];
                if (items.Count > 0)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        String nums = items[i]["num"].ToString();
                        String pricex = items[i]["price"].ToString();

                        if (items[i]["weight"] != null)
                        {
                            string weight = items[i]["weight"].ToString();
                            float weightf = float.Parse(weight);
                            if (weightf > 0)
                            {
                                nums = weightf + "";
                            }
                        }

                        String itemname = items[i]["name"].ToString();

                        if (items[i]["istaocan"] != null)
                        {
                            string istaocan = items[i]["istaocan"].ToString();
                            if (istaocan.Equals("0"))
                            {
                                continue;
                            }
                        }

                        if (items[i]["unit"] != null && !"".Equals(items[i]["unit"].ToString()))
                        {
                            nums = nums + items[i]["unit"];
                        }
                        string yushi = "";
                        int hannum = GetHanNumFromString(itemname);
                        int restwidth = (int)Math.Ceiling(((double)itemname.Length - hannum) / 2);
                        int namewidth = hannum + restwidth;
                        // As above, the wrap cuts at character index maxlen, so a wide name with
                        // few characters can still be split mid-name.
                        if (namewidth > maxlen)
                        {
                            yushi = itemname.Substring(maxlen, itemname.Length - maxlen);
                            itemname = itemname.Substring(0, maxlen);
                        }
                        ComBeiYangOPOS.POS_S_TextOut(itemname, 0, b, a1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        ComBeiYangOPOS.POS_S_TextOut(nums, (uint)(k + 60), b, a1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                        string itemprice = float.Parse(pricex).ToString("F2");
                        ComBeiYangOPOS.POS_S_TextOut(itemprice, (uint)((k - getStringLength(itemprice) * 6 * b) * 2), b, a1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        ComBeiYangOPOS.POS_FeedLine();
                        if (!yushi.Equals(""))
                        {
                            ComBeiYangOPOS.POS_S_TextOut(yushi, 0, b, a1, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            ComBeiYangOPOS.POS_FeedLine();
                        }
                    }
                }
                ComBeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                ComBeiYangOPOS.POS_S_TextOut("总金额", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_S_TextOut(map["realamount"].ToString() + "元", (uint)((k - getStringLength(map["realamount"].ToString() + "元") * 6) * 2), 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                ComBeiYangOPOS.POS_FeedLine();


                ComBeiYangOPOS.POS_S_TextOut(xline, 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();
                string comm = "备注:" + map["comm"];
                // The note prints only when comm is non-empty, using the width-dependent a as its
                // third argument.
                if (comm.Length > 3) ComBeiYangOPOS.POS_S_TextOut(comm + "\n", 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                string stype = map["type"].ToString();
                if ("1".Equals(stype))
                {
                    string address = map["address"] + "\n";
                    ComBeiYangOPOS.POS_S_TextOut(address, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linkman = map["linkman"] + "  " + map["sex"] + "\n";
                    ComBeiYangOPOS.POS_S_TextOut(linkman, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linktel = map["linktel"] + "";
                    ComBeiYangOPOS.POS_S_TextOut(linktel, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                else
                {
                    string linkman = map["linkman"] + "  " + map["sex"] + "\n";
                    ComBeiYangOPOS.POS_S_TextOut(linkman, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string linktel = map["linktel"] + "";
                    ComBeiYangOPOS.POS_S_TextOut(linktel, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    string userpeople = "用餐人数:" + map["usepeoples"] + "人";
                    ComBeiYangOPOS.POS_S_TextOut(userpeople, 0, a, 0x02, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                ComBeiYangOPOS.POS_S_TextOut("\n\n", 0, 0x01, 0x01, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                ComBeiYangOPOS.POS_FeedLine();

                // This method waits one second and then cuts without any status check, so a
                // printer fault does not raise an exception here.
                Thread.Sleep(1000);
                ComBeiYangOPOS.POS_CutPaper(0x01, 30);
            }
        }
    }
}
