/*
 * Prints one order receipt on a printer driven through ComBeiYangOPOS, using the JSON order in
 * pcontent["main"], and prints nothing when pcontent is null. Text is placed by horizontal offsets
 * worked out from halfsize, which the paper width in printer["psize"] sets, and from the class
 * helpers getStringLength, getpos, GetLongString and HasChinese. The output runs in this order:
 * the shop name, the table, the order number and time, a paid or unpaid status, a column header,
 * each category heading with its items, the totals, then either the amount due or the payments,
 * then remarks and optional pcontent["comm"] text, and finally the cut. Most rows are several
 * POS_S_TextOut calls at different offsets followed by one POS_FeedLine, so all pieces of a row
 * must be sent before that row's feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PosPrintService;
using POSApi = PosPrintService;
using Newtonsoft.Json.Linq;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Each field read as pro[...].ToString() must exist, and amount, weifuamount, yifuamount
        /// and amountexception must parse as numbers. If not, the method throws after the earlier
        /// lines have already been sent to the printer.
        /// </summary>
        private void jiedanComPrintPage(String printname, Dictionary<String, Object> printer)
        {
            if (this.pcontent != null) {
                JObject pro = (JObject)pcontent["main"];
                // These are the defaults, used unchanged for any paper value other than 58, 70, 76
                // or 80: a 48-dash separator, halfsize equal to the paper value itself, catlen 7,
                // itemlijilen 3, accprice 6 and alllen 24. expandtype is the width multiplier for
                // the table line and the remark.
                UInt32 expandtype = 2;
                int paper = int.Parse(printer["psize"].ToString());
                int halfsize = paper;
                String fenge = @"------------------------------------------------";
                int catlen = 7;
                int itemlijilen = 3;
                int accprice = 6;
                String centerstr = "-------";
                int alllen = 24;
                // halfsize is half the line width in offset units. Centred text starts at halfsize
                // minus half its width, and right-aligned text ends at halfsize * 2, which is 572
                // for paper 80.
                if (paper==58) {
                    expandtype = 1;
                    POSApi.ComBeiYangOPOS.POS_SetLineSpacing(30);
                    halfsize = 190;
                    fenge = @"--------------------------------";
                    catlen = 5;
                }
                else if (paper == 70) {
                    expandtype = 2;
                    halfsize = 250;
                    fenge = @"-----------------------------------------";
                    catlen = 6;
                    centerstr = "------";
                    alllen = 32;
                } else if (paper == 76) {
                    expandtype = 2;
                    halfsize = 270;
                    fenge = @"---------------------------------------------";
                    catlen = 6;
                    centerstr = "------";
                    alllen = 32;
                } else if (paper == 80) {
                    expandtype = 2;
                    halfsize = 286;
                    centerstr = "--------";
                    alllen = 34;
                }
                // Line spacing is set to 30 for every paper width before the first row prints.
                POSApi.ComBeiYangOPOS.POS_SetRightSpacing(0);
                POSApi.ComBeiYangOPOS.POS_SetLineSpacing(30);
                // The shop name is centred at 6 units per counted character and then moved left by
                // 12 * expandtype. For paper 80, a name counted as 10 starts at 286 - 60 - 24 =
                // 202.
                int len = getStringLength(shopname);
                POSApi.ComBeiYangOPOS.POS_S_TextOut(shopname, (UInt32)(halfsize - len * 6) - (12 * expandtype), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();
                String tablestr = pro["tablename"].ToString();

                String daocident = "";


                // A table name that HasChinese accepts is used as given. Any other name gets the
                // 号桌 suffix. daocident is empty, so in either case only a trailing space follows.
                if (HasChinese(tablestr)) {
                    tablestr = tablestr +" "+ daocident;
                } else {
                    tablestr = tablestr + "号桌 " + daocident;
                }

                len = getStringLength(tablestr);
                POSApi.ComBeiYangOPOS.POS_FeedLine();
                // The table line prints at width expandtype and double height with the Chinese
                // font, centred at 12 units per character. For paper 80, a length of 4 gives a
                // start of 286 - 48 - 24 = 214.
                POSApi.ComBeiYangOPOS.POS_S_TextOut(tablestr, (UInt32)(halfsize - len * 12) - (12 * expandtype), expandtype, 2, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_CHINESE, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);


                POSApi.ComBeiYangOPOS.POS_FeedLine();



                POSApi.ComBeiYangOPOS.POS_S_TextOut("订单编号", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                // The order number and the time are right-aligned: each starts at halfsize * 2
                // minus 12 units per character, while its label sits at offset 0 on the same row.
                // For paper 80, a 14-character order number starts at 572 - 168 = 404.
                len = getStringLength(pro["orderno"].ToString());
                POSApi.ComBeiYangOPOS.POS_S_TextOut(pro["orderno"].ToString(), (UInt32)(halfsize * 2 - len * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                POSApi.ComBeiYangOPOS.POS_FeedLine();


                POSApi.ComBeiYangOPOS.POS_S_TextOut("点餐时间", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                len = getStringLength(pro["addtime"].ToString());
                POSApi.ComBeiYangOPOS.POS_S_TextOut(pro["addtime"].ToString(), (UInt32)(halfsize * 2 - len * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();


                POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                POSApi.ComBeiYangOPOS.POS_FeedLine();

                // The amounts are parsed once here and reused further down. A dweifuamount above 0
                // prints 未支付 here and later chooses the branch that ends with 需收. Any other value
                // prints 已支付 and chooses the payment-list branch.
                String amountall = pro["amount"].ToString();
                String weifuamount = pro["weifuamount"].ToString();
                double famount = double.Parse(amountall);
                String yifufee = pro["yifuamount"].ToString();
                double yifuamount = double.Parse(yifufee);
                String feeexception = pro["amountexception"].ToString();
                double amountexception = double.Parse(feeexception);
                double dweifuamount = double.Parse(weifuamount);
                if (dweifuamount > 0)
                {
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( "未支付", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }
                else
                {
                    POSApi.ComBeiYangOPOS.POS_S_TextOut("已支付", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }


                POSApi.ComBeiYangOPOS.POS_FeedLine();

                POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);

                POSApi.ComBeiYangOPOS.POS_FeedLine();



                // The quantity column starts at (halfsize - 108) * 2, which is 356 for paper 80.
                // Item rows and their continuation lines use the same offset.
                POSApi.ComBeiYangOPOS.POS_S_TextOut("项目", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_S_TextOut("数量", (UInt32)((halfsize - 108) * 2), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_S_TextOut("小计", (UInt32)((halfsize - getpos(1, "小计") * 12) * 2 - 24), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();
                POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();
                // Items print only when vcats holds at least one category. vcats must be present,
                // because Count is read on it without a null check.
                JArray arrcats = (JArray)pro["vcats"];
                if (arrcats.Count > 0) {
                    // printer["fontsize"] sets the scale of the item rows: zm is the width
                    // multiplier and hm the height multiplier. Any value other than 0 to 3 keeps
                    // zm at 2 and hm at expandtype. Sizes 1 and 2 add 3 to catlen, which raises
                    // the name wrap width from 13 to 19 with the default catlen.
                    int fsize = int.Parse(printer["fontsize"].ToString());
                    UInt32 zm = 2;
                    UInt32 hm = expandtype;
                    if (fsize == 0) {
                        centerstr = "-------";
                    } else if (fsize == 1) {
                        zm = 1;
                        hm = 1;
                        catlen = catlen + 3;
                    } else if (fsize == 2) {
                        zm = 1;
                        hm = 2;
                        catlen = catlen + 3;
                    } else if (fsize ==3) {
                        zm = 2;
                        hm = 2;
                        centerstr = "-------";
                        if (paper == 80) {
                            alllen = 18;
                        } else {
                            alllen = 10;
                        }
                    }
                    // centerstr is reassigned in both branches below before it is used, so its
                    // value never carries from one category to the next.
                    for (int i = 0; i < arrcats.Count; i++) {
                        // A category whose catname is missing or empty prints no heading, but its
                        // items still print.
                        if (arrcats[i]["catname"] != null && !arrcats[i]["catname"].ToString().Equals("")) {
                            String catstr = arrcats[i]["catname"].ToString();
                            int catnamelen = getStringLength(catstr);
                            // A name longer than alllen gets exactly three dashes on each side,
                            // for example ---name---. A shorter name is padded by the rule below.
                            if (catnamelen > alllen) {
                                centerstr = "---";
                                catstr = centerstr + arrcats[i]["catname"].ToString() + centerstr;
                            } else {
                                // catnamelen <= alllen here, so the width is zero or negative. A
                                // negative width left-aligns the empty string, which gives that many
                                // spaces. With alllen 24 and catnamelen 10, (10 - 24)/2 = -7, so 7
                                // dashes go on each side.
                                string centerblank = string.Format("{0," + ((catnamelen - alllen) / 2) + "}", "");
                                centerblank = centerblank.Replace(" ", "-");
                                centerstr = centerblank;
                                catstr = centerstr + arrcats[i]["catname"].ToString() + centerstr;
                            }
                            // The heading is centred on halfsize using the length of the dashed
                            // string, at 6 units per counted character.
                            catnamelen = getStringLength(catstr);
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(catstr, (UInt32)(halfsize - catnamelen * 6), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            POSApi.ComBeiYangOPOS.POS_FeedLine();
                        }
                        // Every category must carry an items array, because it is read without a
                        // null check.
                        JArray items = (JArray)arrcats[i]["items"];
                        for (int j = 0; j < items.Count; j++) {
                            // The subtotal is price times quantity, and a weight above 0 replaces
                            // num as the quantity. Price 12.5 with num 2 gives "25". Weight 0.5
                            // with price 30 gives the quantity "0.5" and the subtotal "15".
                            String len1str = items[j]["num"].ToString();
                            String price1str = items[j]["price"].ToString();
                            if (items[j]["weight"] != null) {
                                string weightstr = items[j]["weight"].ToString();
                                float weight = float.Parse(weightstr);
                              
                                if (weight > 0) {
                                   
                                    len1str = "" +weight ;
                                    double dnum = double.Parse(len1str);
                                    double price = double.Parse(price1str);
                                    price1str = "" + (price * dnum);
                                } else {
                                    // A weight of 0 or less falls back to num, just as a missing
                                    // weight does.
                                    double dnum = double.Parse(len1str);
                                    double price = double.Parse(price1str);
                                    price1str = "" + (price * dnum);
                                }
                            } else {
                                double dnum = double.Parse(len1str);
                                double price = double.Parse(price1str);
                                price1str = "" + (price * dnum);
                            }
                            String name = items[j]["name"].ToString();

                            // A missing or empty agioprice counts as 0, so that item never gets
                            // the discount mark.
                            String agioprice = "0";
                            if (items[j]["agioprice"] != null && !"".Equals(items[j]["agioprice"].ToString())) agioprice = items[j]["agioprice"].ToString();
                            // discountprice defaults to "0" when it is absent. It is compared with
                            // agioprice as text, not as a number.
                            String dpricestr = items[j]["discountprice"] != null ? items[j]["discountprice"].ToString() : "0";
                            double dagioprice = double.Parse(agioprice);

                            // A non-empty guigename is appended in brackets before wrapping, so it
                            // counts toward the name width.
                            if (items[j]["guigename"] != null && !items[j]["guigename"].ToString().Equals(""))
                            {
                                name += "(" + items[j]["guigename"].ToString() + ")";
                            }
                            

                            // The unit is appended to the quantity text before wrapping, so it
                            // counts toward the quantity width of 3.
                            if (items[j]["unit"] != null && !"".Equals(items[j]["unit"].ToString()))
                            {
                                len1str += items[j]["unit"];
                            }

                            String subentry = ""; //名称分行 2
                            String subentry1 = "";//数量分行 2
                            String subentry2 = "";//  小计分行 2
                            // The subtotal is parsed again as a float and given two decimals, so
                            // "15" becomes "15.00".
                            String priceresult = float.Parse(price1str).ToString("F2");
                            // An item counts as normal only when isexception is present and is not
                            // "1". A missing isexception, or "1", prints the item as a return with
                            // 退 and a negative subtotal. A normal item gets the 折 mark when
                            // agioprice is above 0 and its text differs from discountprice, for
                            // example "8" against "10".
                            if (items[j]["isexception"] != null && !items[j]["isexception"].ToString().Equals("1")) {
                                if (dagioprice>0 && !agioprice.Equals(dpricestr)) {
                                    name = "(折)" + name;
                                }
                            } else {
                                // The minus sign is added before the width check below, so
                                // "-25.00" uses all 6 characters.
                                priceresult = "-"+priceresult;
                                name = "(退)" + name;
                            }

                            // Any result other than -1 is taken as the split index: the text
                            // before it stays on this row, and the rest goes to a continuation
                            // line in the same column. The name width is (catlen - 1) * 2 + 1,
                            // which is 13 when catlen is 7.
                            int longStr = GetLongString(name, (catlen - 1) * 2 + 1);
                            if (longStr != -1) {
                                subentry = name.Substring(longStr, name.Length - longStr);
                                name = name.Substring(0, longStr);
                            }
                            longStr = GetLongString(len1str, itemlijilen);
                            if (longStr != -1) {
                                subentry1 = len1str.Substring(longStr, len1str.Length - longStr);
                                len1str = len1str.Substring(0, longStr);
                            }
                            // A price longer than accprice is cut after 6 characters, so "1234.50"
                            // prints "1234.5" on the row and "0" on the next line.
                            if (priceresult.Length > accprice) {
                                subentry2 = priceresult.Substring(6, priceresult.Length - 6);
                                priceresult = priceresult.Substring(0, 6);
                            }

                            POSApi.ComBeiYangOPOS.POS_S_TextOut(name, 0, zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(len1str, (UInt32)((halfsize - 108) * 2), zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // The price is right-aligned within 6 characters, so "9.50" becomes "
                            // 9.50". With itemlen 6 and zm 2 on paper 80, it starts at 572 - 144 =
                            // 428.
                            priceresult = String.Format("{0,6}", priceresult);
                            int itemlen = getStringLength(priceresult);
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(priceresult, (UInt32)(halfsize * 2 - itemlen * 12 * zm), zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            POSApi.ComBeiYangOPOS.POS_FeedLine();
                            // Each continuation piece reuses its column's offset. The price tail
                            // uses the offset of the padded main price, so it starts where that
                            // price started.
                            if (!subentry.Equals("")) POSApi.ComBeiYangOPOS.POS_S_TextOut(subentry, 0, zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            if (!subentry1.Equals("")) POSApi.ComBeiYangOPOS.POS_S_TextOut(subentry1, (UInt32)((halfsize - 108) * 2), zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            if (!subentry2.Equals("")) POSApi.ComBeiYangOPOS.POS_S_TextOut(subentry2, (UInt32)(halfsize * 2 - itemlen * 12 * zm), zm, hm, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            // One extra feed is sent only when at least one piece wrapped, so an
                            // item that fits uses a single row.
                            if (!subentry.Equals("") || !subentry1.Equals("") || !subentry2.Equals("")) POSApi.ComBeiYangOPOS.POS_FeedLine();


                        }
                    }
                }

                POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);


                POSApi.ComBeiYangOPOS.POS_FeedLine();

                // The total prints at scale 1 as the raw amount text followed by 元, right-aligned
                // like the header values.
                POSApi.ComBeiYangOPOS.POS_S_TextOut("总金额", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                int lenofamount = getStringLength(pro["amount"].ToString() + "元");
                POSApi.ComBeiYangOPOS.POS_S_TextOut( pro["amount"].ToString() + "元", (UInt32)(halfsize * 2 - lenofamount * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();

                // The exception amount prints only when it is above 0, and it is shown with a
                // leading minus.
                if (amountexception > 0) {
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( "异常金额", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    feeexception = "-" + feeexception;
                    int lenofexception = getStringLength(feeexception + "元");
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( feeexception + "元", (UInt32)(halfsize * 2 - lenofexception * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    POSApi.ComBeiYangOPOS.POS_FeedLine();
                }

                // youhui and fuwufei are optional: a missing key leaves the value at 0 and skips
                // the line, but a present value must parse as a float. The raw field text is
                // printed, not the parsed number.
                float youhui = 0;
                if (pro["youhui"] != null) youhui = float.Parse(pro["youhui"].ToString());
                if (youhui > 0) {
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( "优惠", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int lenofyouhui = getStringLength(pro["youhui"].ToString() + "元");
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( pro["youhui"].ToString() + "元", (UInt32)(halfsize * 2 - lenofyouhui * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    POSApi.ComBeiYangOPOS.POS_FeedLine();
                }

                float fee = 0;
                if (pro["fuwufei"] != null) fee = float.Parse(pro["fuwufei"].ToString());
                if (fee>0) {
                    String fuwufeestr = String.Format("{0,7}", fee + "元");
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( "服务费", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    int lenoffuwufei = getStringLength(pro["fuwufei"].ToString() + "元");
                    POSApi.ComBeiYangOPOS.POS_S_TextOut( pro["fuwufei"].ToString() + "元", (UInt32)(halfsize * 2 - lenoffuwufei * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    POSApi.ComBeiYangOPOS.POS_FeedLine();
                }


                // When money is still owed, the paid amount prints only if it is above 0. A
                // separator and the amount due, rounded to 2 places, follow. Converting the double
                // to text drops trailing zeros, so 12.3456 prints as "12.35元" and 10.0 as "10元".
                if (dweifuamount > 0) {
                    if (yifuamount > 0) {
                        POSApi.ComBeiYangOPOS.POS_S_TextOut( "已付", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        int lenofyifu = getStringLength(yifufee + "元");
                        POSApi.ComBeiYangOPOS.POS_S_TextOut( yifufee + "元", (UInt32)(halfsize * 2 - lenofyifu * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                        POSApi.ComBeiYangOPOS.POS_FeedLine();
                    }
                    POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    POSApi.ComBeiYangOPOS.POS_FeedLine();

                    POSApi.ComBeiYangOPOS.POS_S_TextOut("需收", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    String weifustr = Math.Round(dweifuamount, 2) + "元";
                    int lenofweifu = getStringLength(weifustr);
                    POSApi.ComBeiYangOPOS.POS_S_TextOut(weifustr, (UInt32)(halfsize * 2 - lenofweifu * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                    POSApi.ComBeiYangOPOS.POS_FeedLine();


                } else {
                    // When nothing is owed, this block prints only if youhui, amountexception and
                    // yifuamount add up to more than 0. Otherwise nothing appears between the
                    // totals and the closing separator.
                    if (youhui + amountexception + yifuamount > 0) {

                        POSApi.ComBeiYangOPOS.POS_FeedLine();

                        // A non-empty pays array prints one labelled row per payment, followed by
                        // any refunds from reorders. Refunds never print when pays is missing or
                        // empty.
                        JArray paylist = (JArray)pro["pays"];
                        if (paylist!=null && paylist.Count>0) {
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge + "\n", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            for (int i = 0; i < paylist.Count; i++) {
                                String pricestr = paylist[i]["money"].ToString() + "元";
                                String desp = "";
                                // Type "7" prints as change given (找零). Every other type,
                                // including a missing type, prints as a payment (支付).
                                if (paylist[i]["type"] != null && "7".Equals(paylist[i]["type"].ToString())) {
                                    desp = paylist[i]["payway"].ToString() + "找零";
                                } else {
                                    desp = paylist[i]["payway"].ToString() + "支付";
                                }
                                POSApi.ComBeiYangOPOS.POS_S_TextOut(desp, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                int lenofprice = getStringLength(pricestr);
                                POSApi.ComBeiYangOPOS.POS_S_TextOut(pricestr, (UInt32)(halfsize * 2 - lenofprice * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                POSApi.ComBeiYangOPOS.POS_FeedLine();
                            }
                            JArray reorders = (JArray)pro["reorders"];
                            if (reorders != null && reorders.Count > 0)
                            {
                                for (int i = 0; i < reorders.Count; i++)
                                {
                                    String pricestr = reorders[i]["refund_fee"].ToString() + "元";
                                    // A refund row puts its minus sign in the label, and the
                                    // refund_fee amount prints unsigned.
                                    String desp = "-"+reorders[i]["payway"].ToString() + "退款";
                                    POSApi.ComBeiYangOPOS.POS_S_TextOut(desp, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    int lenofprice = getStringLength(pricestr);
                                    POSApi.ComBeiYangOPOS.POS_S_TextOut(pricestr, (UInt32)(halfsize * 2 - lenofprice * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                                    POSApi.ComBeiYangOPOS.POS_FeedLine();
                                }
                            }

                        }else {
                            // Without a payment list, only the paid amount prints, as the amount
                            // received (实收).
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            POSApi.ComBeiYangOPOS.POS_FeedLine();

                            POSApi.ComBeiYangOPOS.POS_S_TextOut("实收", 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            yifufee += "元";
                            int lenofyifu = getStringLength(yifufee);
                            POSApi.ComBeiYangOPOS.POS_S_TextOut(yifufee, (UInt32)(halfsize * 2 - lenofyifu * 12), 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                            POSApi.ComBeiYangOPOS.POS_FeedLine();

                        }

                    }
                }

                POSApi.ComBeiYangOPOS.POS_S_TextOut(fenge, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                POSApi.ComBeiYangOPOS.POS_FeedLine();


                    // A missing remark or customremark adds empty text to the string. When both
                    // are absent or empty, pstr is just the 3-character "备注:", and the length
                    // check skips it.
                    String pstr = "备注:" + pro["remark"] + pro["customremark"];
                // The remark prints at width expandtype and double height, and it ends its own
                // line with \n instead of POS_FeedLine.
                if (pstr.Length > 3) POSApi.ComBeiYangOPOS.POS_S_TextOut(pstr + "\n", 0, expandtype, (UInt32)2, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);



                // The optional pcontent["comm"] text prints after the remark, with one line break
                // before it and two after it.
                if (pcontent.Keys.Contains("comm")) {
                    String onlyCommon = "\n" + (String)pcontent["comm"] + "\n\n";
                    POSApi.ComBeiYangOPOS.POS_S_TextOut(onlyCommon, 0, 1, 1, POSApi.ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, POSApi.ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
                }

                POSApi.ComBeiYangOPOS.POS_FeedLine();
                // After the last feed, the thread blocks for one second before POS_CutPaper is
                // sent, so each call holds the calling thread at least that long.
                System.Threading.Thread.Sleep(1000);
                POSApi.ComBeiYangOPOS.POS_CutPaper(1, 30);

            }
        }
    }
}
