/*
 * Lays out and prints one dining-order receipt through the PosPrintService.BeiYangOPOS text-out
 * calls. It reads the order from pcontent["main"] and the page settings from the printer
 * dictionary. The paper size sets the width, divider string and column limits once at the top, and
 * every later line is placed from that width: labels sit at x 0, and right-side values go at width
 * * 2 minus a multiple of their measured length. The receipt runs as header, paid state,
 * categorised dish lines, totals, then either the amount due or the payment list, then the remark
 * and optional footer text. Only after all text is sent does it wait, check the printer through
 * getNetStatus and cut the paper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Does nothing when pcontent is null. printer must hold numeric psize and fontsize
        /// entries, or the lookup or int.Parse throws. psize is read before anything prints, while
        /// fontsize is read only when the order has at least one category.
        /// </summary>
        private void jiedanPrintPage(string printname, Dictionary<string, object> printer)
        {
            if (pcontent != null)
            {
                // Every order field below is read from this object. Fields read straight through
                // ToString, such as tablename, orderno, addtime, the amount strings and vcats,
                // must be present or a NullReferenceException follows. youhui, fuwufei, pays and
                // reorders are checked for null first.
                JObject diningsheet = (JObject)pcontent["main"];

                // Width multiplier for the table name and remark, the step in the shop-name
                // offset, and the default height of dish lines; it is 2 unless psize is 58.
                uint doublewidth = 2;
                // Any psize other than 58, 70, 76 or 80 leaves width equal to psize itself,
                // together with the defaults set on the next lines: a 48-dash divider, name limit
                // 7 and category threshold 24.
                int maxlen = int.Parse(printer["psize"].ToString());
                int width = maxlen;
                string dline = "------------------------------------------------";
                // itemnamelen sets the dish-name cut point through (itemnamelen - 1) * 2 + 1,
                // numlen the quantity cut point and pricelen the price character limit, while
                // skglen is the category-name length that decides how many dashes frame it.
                int itemnamelen = 7;
                int numlen = 3;
                int pricelen = 6;
                string skgname = "-------";
                int skglen = 24;
                // 58 is the only size that drops the multiplier to 1 and shortens the name limit
                // to 5.
                if (maxlen == 58)
                {
                    doublewidth = 1;
                    //调整倍高宽字行间距
                    PosPrintService.BeiYangOPOS.POS_SetLineSpacing(30);
                    width = 190;
                    dline = "--------------------------------";
                    itemnamelen = 5;
                }
                else if (maxlen == 70)
                {
                    doublewidth = 2;
                    width = 250;
                    dline = "-----------------------------------------";
                    itemnamelen = 6;
                    skgname = "------";
                    skglen = 32;
                }
                else if (maxlen == 76)
                {
                    doublewidth = 2;
                    width = 270;
                    dline = "---------------------------------------------";
                    itemnamelen = 6;
                    skgname = "------";
                    skglen = 32;
                }
                else if (maxlen == 80)
                {
                    // 80 changes only width and the category frame settings; its divider and name
                    // limit stay at the defaults.
                    doublewidth = 2;
                    width = 286;
                    skgname = "--------";
                    skglen = 34;
                }
                // Runs for every paper size, so line spacing ends at 30 whichever branch was taken
                // above.
                PosPrintService.BeiYangOPOS.POS_SetRightSpacing(0);
                PosPrintService.BeiYangOPOS.POS_SetLineSpacing(30);

                //print shop name 
                int lenofshopname = getStringLength(shopname);
                // The x position is width minus six per measured length unit, then 12 less per
                // width multiplier. For psize 80 (width 286, doublewidth 2) and a measured length
                // of 10, it lands at 286 - 60 - 24 = 202.
                PosPrintService.BeiYangOPOS.POS_S_TextOut(shopname, (uint)(width - lenofshopname * 6) - 12 * doublewidth, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();

                //print tablename
                string tablename = diningsheet["tablename"].ToString();
                string smart = "";
                // smart is always empty here, so the Chinese-name branch adds only a space, and
                // other names get the 号桌 suffix before being measured.
                if (HasChinese(tablename))
                {
                    tablename = tablename + " " + smart;
                }
                else
                {
                    tablename = tablename + "号桌 " + smart;
                }
                int lenoftablename = getStringLength(tablename);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                // Printed in the Chinese font at doublewidth by 2, so its offset uses 12 per
                // length unit where the shop name uses 6.
                PosPrintService.BeiYangOPOS.POS_S_TextOut(tablename, (uint)(width - lenoftablename * 12) - 12 * doublewidth, doublewidth, 2, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_CHINESE, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();

                //print orderno
                PosPrintService.BeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int lenoforderno = getStringLength(diningsheet["orderno"].ToString());
                // The value is right-aligned at width * 2 less 12 per measured length unit; width
                // 286 and length 14 give 572 - 168 = 404. Totals and payment lines below use the
                // same rule.
                PosPrintService.BeiYangOPOS.POS_S_TextOut(diningsheet["orderno"].ToString(), (uint)(width * 2 - lenoforderno * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();

                PosPrintService.BeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int lenofaddtime = getStringLength(diningsheet["addtime"].ToString());
                PosPrintService.BeiYangOPOS.POS_S_TextOut(diningsheet["addtime"].ToString(), (uint)(width * 2 - lenofaddtime * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                //print 已支付打印
                string totalamount = diningsheet["amount"].ToString();
                string weifuamount = diningsheet["weifuamount"].ToString();
                double totalamountval = double.Parse(totalamount);
                string yifuamount = diningsheet["yifuamount"].ToString();
                double yifuamountval = double.Parse(yifuamount);
                string amountexceptionstr = diningsheet["amountexception"].ToString();
                double amountexception = double.Parse(amountexceptionstr);
                double weifuamountval = double.Parse(weifuamount);
                // Any weifuamount above zero marks the order unpaid; the same test later chooses
                // between the amount-due block and the payment block.
                if (weifuamountval > 0)
                {
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("未支付", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                else
                {
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("已支付", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                PosPrintService.BeiYangOPOS.POS_FeedLine();

                PosPrintService.BeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The quantity column sits at (width - 108) * 2, which is 356 for width 286 or 164
                // for width 190; dish quantities and their continuation lines use the same x.
                PosPrintService.BeiYangOPOS.POS_S_TextOut("数量", (uint)((width - 108) * 2), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_S_TextOut("小计", (uint)((width - getpos(1, "小计") * 12) * 2 - 24), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();

                // An empty array skips the whole dish section, but the divider and totals still
                // print. A missing vcats casts to null, and reading Count then throws.
                JArray vcats = (JArray)diningsheet["vcats"];

                if (vcats.Count > 0)
                {
                    // fontsize sets the dish-line scale. 1 gives 1x1 and three more name units, 2
                    // gives 1x2 and two more, and 3 gives 2x2. 0 or any other value keeps width 2
                    // and height doublewidth. Raising itemnamelen here moves the cut point
                    // computed for every dish.
                    int fontsize = int.Parse(printer["fontsize"].ToString());
                    uint itemfontwidth = 2;
                    uint itemfontheight = doublewidth;
                    if (fontsize == 1)
                    {
                        itemfontwidth = 1;
                        itemfontheight = 1;
                        itemnamelen = itemnamelen + 3;
                    }
                    else if (fontsize == 2)
                    {
                        itemfontwidth = 1;
                        itemfontheight = 2;
                        itemnamelen = itemnamelen + 2;
                    }
                    else if (fontsize == 3)
                    {
                        itemfontwidth = 2;
                        itemfontheight = 2;
                        // With fontsize 3 the category threshold drops to 18 on psize 80 and to 10
                        // otherwise, so long names switch sooner to the three-dash frame.
                        skgname = "-------";
                        if (maxlen == 80)
                        {
                            skglen = 18;
                        }
                        else
                        {
                            skglen = 10;
                        }
                    }
                    else if (fontsize == 0)
                    {
                        skgname = "-------";
                    }
                    // Each category prints an optional framed heading and then all of its dishes;
                    // items must be an array in every category.
                    for (int i = 0; i < vcats.Count; i++)
                    {
                        // A null or empty catname prints no heading, but that category's items
                        // still print.
                        if (vcats[i]["catname"] != null && !vcats[i]["catname"].ToString().Equals(""))
                        {
                            string catagoryname = vcats[i]["catname"].ToString();
                            int lenofname = getStringLength(catagoryname);

                            // Names longer than skglen get a fixed three-dash frame on each side.
                            // Shorter ones are padded so that name plus dashes comes close to
                            // skglen.
                            if (lenofname > skglen)
                            {
                                skgname = "---";
                                catagoryname = skgname + vcats[i]["catname"].ToString() + skgname;
                            }
                            else
                            {
                                // lenofname - skglen is zero or negative here, and a negative
                                // alignment pads the empty string to that many spaces, which then
                                // become dashes. With skglen 24 and length 8, (8 - 24) / 2 = -8
                                // gives 8 dashes per side. Length 9 gives -15 / 2 = -7, since
                                // integer division truncates, and an equal length gives no dashes.
                                string format = string.Format("{0," + (lenofname - skglen) / 2 + "}", "");
                                format = format.Replace(" ", "-");
                                skgname = format;
                                catagoryname = skgname + vcats[i]["catname"].ToString() + skgname;
                            }
                            lenofname = getStringLength(catagoryname);
                            // The framed heading is centred like the shop name, at width minus six
                            // per length unit, but without the doublewidth shift.
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(catagoryname, (uint)(width - lenofname * 6), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.BeiYangOPOS.POS_FeedLine();
                        }
                        JArray items = (JArray)vcats[i]["items"];
                        for (int j = 0; j < items.Count; j++)
                        {
                            // num and price are required on every dish. The price shown is the
                            // line subtotal, not the unit price.
                            string itemnum = items[j]["num"].ToString();
                            string itemprice = items[j]["price"].ToString();
                            // A positive weight replaces the quantity and multiplies the price, so
                            // weight 0.5 at 30 shows quantity "0.5" and 15. A zero or negative
                            // weight, or no weight field, uses num instead, so 2 at 12.5 gives 25.
                            if (items[j]["weight"] != null)
                            {
                                string weight = items[j]["weight"].ToString();
                                float weightval = float.Parse(weight);
                                if (weightval > 0)
                                {
                                    itemnum = weightval + "";

                                    double itemnumval = double.Parse(itemnum);
                                    double itempriceval = double.Parse(itemprice);
                                    itemprice = (itempriceval * itemnumval) + "";
                                }
                                else
                                {
                                    double itemnumval = double.Parse(itemnum);
                                    double itempriceval = double.Parse(itemprice);
                                    itemprice = (itempriceval * itemnumval) + "";
                                }
                            }
                            else
                            {
                                double itemnumval = double.Parse(itemnum);
                                double itempriceval = double.Parse(itemprice);
                                itemprice = (itempriceval * itemnumval) + "";
                            }

                            string itemname = items[j]["name"].ToString();
                            // agioprice and discountprice default to "0" when absent. An empty
                            // agioprice also falls back to "0" so that double.Parse below accepts
                            // it.
                            string itemagioprice = "0";

                            if (items[j]["agioprice"] != null && !"".Equals(items[j]["agioprice"].ToString()))
                                itemagioprice = items[j]["agioprice"].ToString();
                            string itemdiscountprice = items[j]["discountprice"] != null ? items[j]["discountprice"].ToString() : "0";
                            // A missing isexception reads as empty here; the check further down
                            // prints such a dish as returned.
                            string isexception = items[j]["isexception"] + "";
                            double agiopriceval = double.Parse(itemagioprice);
                            // The spec name is appended in parentheses before the name is measured
                            // for wrapping.
                            if (items[j]["guigename"] != null && !(items[j]["guigename"].ToString().Equals("")))
                            {
                                itemname = itemname + "(" + items[j]["guigename"].ToString() + ")";
                            }
                            // The unit is appended after the weight substitution, so a weighed
                            // dish shows its weight followed by the unit.
                            if (items[j]["unit"] != null && !"".Equals(items[j]["unit"].ToString()))
                            {
                                itemnum = itemnum + items[j]["unit"];
                            }
                            string goodsname1 = "";
                            string goodsnum1 = "";
                            string goodsprice1 = "";
                            // The subtotal is reformatted with two decimals, so "25" becomes
                            // "25.00".
                            string price = float.Parse(itemprice).ToString("F2");
                            // Only an isexception that is present and not "1" reaches the discount
                            // test. agioprice and discountprice are compared as strings, so "10"
                            // and "10.00" count as different and still get the mark. Both prefixes
                            // are added before wrapping and count toward the cut point.
                            if (items[j]["isexception"] != null && !(items[j]["isexception"].ToString().Equals("1")))
                            {
                                if (agiopriceval > 0 && !itemagioprice.Equals(itemdiscountprice))
                                {
                                    itemname = "(折)" + itemname;
                                }
                            }
                            else
                            {
                                price = "-" + price;
                                itemname = "(退)" + itemname;
                            }
                            // A result of -1 leaves the name whole; any other result is the split
                            // index, and the tail moves to a second line. The default itemnamelen
                            // of 7 gives a limit of 13, and fontsize 1 raises it to 19; on psize
                            // 58 the limits are 9 and 15.
                            int cha = GetLongString(itemname, (itemnamelen - 1) * 2 + 1);
                            if (cha != -1)
                            {
                                goodsname1 = itemname.Substring(cha, itemname.Length - cha);
                                itemname = itemname.Substring(0, cha);
                            }
                            // The quantity, including any unit suffix, is split the same way with
                            // a limit of numlen 3.
                            cha = GetLongString(itemnum, numlen);
                            if (cha != -1)
                            {
                                goodsnum1 = itemnum.Substring(cha, itemnum.Length - cha);
                                itemnum = itemnum.Substring(0, cha);
                            }
                            // The price is cut by character count at 6, so "1234.50" prints
                            // "1234.5" and then "0" on the next line. A returned dish's minus sign
                            // counts toward the six.
                            if (price.Length > pricelen)
                            {
                                goodsprice1 = price.Substring(6, price.Length - 6);
                                price = price.Substring(0, 6);
                            }
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(itemname, 0, itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(itemnum, (uint)((width - 108) * 2), itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // Padding on the left to six characters right-aligns shorter prices,
                            // so "25.00" becomes " 25.00".
                            price = string.Format("{0,6}", price);
                            int lenofprice = getStringLength(price);
                            // The offset scales with itemfontwidth because the glyphs do.
                            // lenofprice is the padded length, and the continuation below reuses
                            // it so the price tail starts at the same x.
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(price, (uint)(width * 2 - (lenofprice * 12 * itemfontwidth)), itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.BeiYangOPOS.POS_FeedLine();
                            //第二行信息
                            if (!goodsname1.Equals(""))
                                PosPrintService.BeiYangOPOS.POS_S_TextOut(goodsname1, 0, itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            if (!goodsnum1.Equals(""))
                                PosPrintService.BeiYangOPOS.POS_S_TextOut(goodsnum1, (uint)((width - 108) * 2), itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            if (!goodsprice1.Equals(""))
                                PosPrintService.BeiYangOPOS.POS_S_TextOut(goodsprice1, (uint)(width * 2 - (lenofprice * 12 * itemfontwidth)), itemfontwidth, itemfontheight, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // Feeds one more line whenever any of the three continuation parts was
                            // printed.
                            if (!(goodsname1.Equals("") && goodsnum1.Equals("")) || !(goodsprice1.Equals("")))
                                PosPrintService.BeiYangOPOS.POS_FeedLine();
                        }
                    }
                }
                PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                //print Payment Amount 
                PosPrintService.BeiYangOPOS.POS_S_TextOut("总金额", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The total prints the raw amount string with 元 appended, not a reformatted value.
                int lenofamount = getStringLength(diningsheet["amount"].ToString() + "元");
                PosPrintService.BeiYangOPOS.POS_S_TextOut(diningsheet["amount"].ToString() + "元", (uint)(width * 2 - lenofamount * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                // A positive amountexception is shown as a deduction by prefixing "-" to the
                // original string.
                if (amountexception > 0)
                {
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("异常金额", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    amountexceptionstr = "-" + amountexceptionstr;
                    int lenofexceptionamount = getStringLength(amountexceptionstr + "元");
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(amountexceptionstr + "元", (uint)(width * 2 - lenofexceptionamount * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                }

                // youhui is optional: when missing it stays 0 and its line is skipped, but when
                // present it must parse as a float.
                float youhui = 0;
                if (diningsheet["youhui"] != null)
                    youhui = float.Parse(diningsheet["youhui"].ToString());
                if (youhui > 0)
                {
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("优惠", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int lenofyouhui = getStringLength(diningsheet["youhui"].ToString() + "元");
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(diningsheet["youhui"].ToString() + "元", (uint)(width * 2 - lenofyouhui * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                }

                //服务费
                float fuwu = 0;

                // The service fee follows the same rule as youhui; only a value above zero prints.
                if (diningsheet["fuwufei"] != null)
                    fuwu = float.Parse(diningsheet["fuwufei"].ToString());

                if (fuwu > 0)
                {
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("服务费", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int lenoffuwufei = getStringLength(diningsheet["fuwufei"].ToString() + "元");
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(diningsheet["fuwufei"].ToString() + "元", (uint)(width * 2 - lenoffuwufei * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                }

                // An unpaid order shows any part already paid, then the amount still due. A
                // settled order goes to the payment list or the received total instead.
                if (weifuamountval > 0)
                {
                    if (yifuamountval > 0)
                    {
                        PosPrintService.BeiYangOPOS.POS_S_TextOut("已付", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        int lenofyifu = getStringLength(yifuamount + "元");
                        PosPrintService.BeiYangOPOS.POS_S_TextOut(yifuamount + "元", (uint)(width * 2 - lenofyifu * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        PosPrintService.BeiYangOPOS.POS_FeedLine();
                    }
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                    PosPrintService.BeiYangOPOS.POS_S_TextOut("需收", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    // The amount due is rounded to two decimals, so 37.456 becomes 37.46. Trailing
                    // zeros are not added, so 20.0 prints as 20元.
                    string weifuamountstr = Math.Round(weifuamountval, 2) + "元";
                    int lenofweifu = getStringLength(weifuamountstr);
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(weifuamountstr, (uint)(width * 2 - lenofweifu * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                }
                else
                {
                    // For a settled order the payment block appears only when the discount,
                    // exception amount and paid amount sum above zero. Otherwise no payment lines
                    // come before the closing divider.
                    if ((youhui + amountexception + yifuamountval) > 0)
                    {
                        // A missing pays entry gives null and, like an empty array, falls through
                        // to the 实收 branch.
                        JArray payorder = (JArray)diningsheet["pays"];

                        if (payorder != null && payorder.Count > 0)
                        {
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(dline + "\n", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            for (int k = 0; k < payorder.Count; k++)
                            {
                                string moneyval = payorder[k]["money"].ToString() + "元";
                                string paywayval = "";
                                // Entries of type "7" print as change given (找零); any other type,
                                // or none, prints as a payment (支付). payway and money are required
                                // in each entry.
                                if (payorder[k]["type"] != null && "7".Equals(payorder[k]["type"].ToString()))
                                {
                                    paywayval = payorder[k]["payway"].ToString() + "找零";
                                }
                                else
                                {
                                    paywayval = payorder[k]["payway"].ToString() + "支付";
                                }
                                PosPrintService.BeiYangOPOS.POS_S_TextOut(paywayval, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                int lenofmoneyval = getStringLength(moneyval);
                                PosPrintService.BeiYangOPOS.POS_S_TextOut(moneyval, (uint)(width * 2 - lenofmoneyval * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                PosPrintService.BeiYangOPOS.POS_FeedLine();
                            }

                            // Refunds print only inside this branch, so an order with refunds but
                            // no pays entries shows none of them.
                            JArray reorders = (JArray)diningsheet["reorders"];
                            if (reorders != null && reorders.Count > 0)
                            {
                                for (int v = 0; v < reorders.Count; v++)
                                {
                                    string refundfee = reorders[v]["refund_fee"].ToString() + "元";
                                    string payway = "-" + reorders[v]["payway"].ToString() + "退款";
                                    PosPrintService.BeiYangOPOS.POS_S_TextOut(payway, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    int lenofrefundfee = getStringLength(refundfee);
                                    PosPrintService.BeiYangOPOS.POS_S_TextOut(refundfee, (uint)(width * 2 - lenofrefundfee * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    PosPrintService.BeiYangOPOS.POS_FeedLine();
                                }
                            }
                        }
                        else
                        {
                            // Without payment entries only the paid total is shown, using the
                            // unrounded yifuamount string.
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(dline, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.BeiYangOPOS.POS_FeedLine();
                            PosPrintService.BeiYangOPOS.POS_S_TextOut("实收", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            yifuamount = yifuamount + "元";
                            int lenofyifu = getStringLength(yifuamount);
                            PosPrintService.BeiYangOPOS.POS_S_TextOut(yifuamount, (uint)(width * 2 - lenofyifu * 12), 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            PosPrintService.BeiYangOPOS.POS_FeedLine();
                        }
                    }
                }

                PosPrintService.BeiYangOPOS.POS_S_TextOut(dline + "\n", 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                string remark = "";
                // Missing remark fields concatenate as empty. The text is then only the
                // three-character prefix "备注:", and the length test skips printing it.
                remark = "备注:" + diningsheet["remark"] + diningsheet["customremark"];
                // The remark prints at doublewidth by 2, like the table name.
                if (remark.Length > 3)
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(remark + "\n", 0, doublewidth, 2, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);

                // Optional footer text is set off by blank lines; its value is cast straight to
                // string.
                if (pcontent.Keys.Contains("comm"))
                {
                    string comm = "\n" + (string)pcontent["comm"] + "\n\n";
                    PosPrintService.BeiYangOPOS.POS_S_TextOut(comm, 0, 1, 1, PosPrintService.BeiYangOPOS.POS_FONT_TYPE_STANDARD, PosPrintService.BeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                PosPrintService.BeiYangOPOS.POS_FeedLine();
                // Blocks the calling thread for two seconds after the last text is sent, before
                // the status is read.
                Thread.Sleep(2000);
                //读取状态，看看时候可以打印
                // On a bad status the receipt body has already been sent, but the paper is not cut
                // and the exception goes to the caller.
                if (!getNetStatus(printname))
                {
                    throw new Exception("打印机状态错误");
                }
                // Reached only when getNetStatus reports a good status; cutting the paper is the
                // last step of the receipt.
                PosPrintService.BeiYangOPOS.POS_CutPaper(1, 30);
            }
        }
    }
}
