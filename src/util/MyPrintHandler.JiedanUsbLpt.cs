/*
 * Prints an order receipt held in pcontent, either to a USB printer through a FileStream over a
 * device handle or to a parallel-port printer through LPTControls. Both methods read the "main"
 * JSON object and pick a separator line from the printer's psize. They then write the shop name,
 * table, order number and time, and payment state. Next come the item lines grouped by category,
 * the totals, the payments or amount due, the remarks and an optional "comm" text, and finally the
 * paper is cut. The fields pcontent and shopname must be set before either method runs. Columns
 * are padded using getStringLength's measure, with an 18-wide name column and a 5-wide quantity
 * column; the USB texts carry no newline characters, while every LPT write supplies its own.
 */
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MilaLin.util
{
    partial class MyPrintHandler
    {
        /// <summary>
        /// Uses the psize and fontsize entries of printer and the order in pcontent. Nothing is
        /// printed when pcontent or printer is null. A missing key or a non-numeric value in
        /// printer or in the order JSON throws. Once the device is open, the using blocks release
        /// the stream and handle in that case.
        /// </summary>
        private void jiedanUsbPrintPage(string printname,Dictionary<string,object> printer)
        {
            

            if (pcontent!=null)
            {
                // "main" holds every order field read below, and the cast requires it to be a JSON
                // object. It is read before the printer null check, so it is fetched even when the
                // method then returns.
                JObject mainjson = (JObject)pcontent["main"];
                uint headersize = 2;
               
                if (printer==null)
                {
                    return;
                }
               
     
                // psize is parsed before the device is opened, so a bad value throws without
                // touching the printer. Only the separator line fenge matters for the printed
                // layout: 58, 70 and 76 give shorter dash lines, while 80 and any other value keep
                // the full-length default.
                int psize = int.Parse(printer["psize"].ToString());
                int psize2 = psize;
                string fenge = "------------------------------------------------";
                string kongge = "---------";
                if (psize == 58)
                {
                    headersize = 1;
                    psize2 = 190;
                    fenge = "--------------------------------";
                }
                else if (psize == 70)
                {
                    headersize = 2;
                    psize2 = 250;
                    fenge = "-----------------------------------------";
                    kongge = "---------";
                }
                else if (psize == 76)
                {
                    headersize = 2;
                    psize2 = 260;
                    fenge = "----------------------------------------";
                    kongge = "---------";
                }
                else if (psize == 80)
                {
                    headersize = 2;
                    psize2 = 260;
                    kongge = "-----------";
                }

                // printname is passed to UsbPrinterResolver as a device id. The returned handle is
                // wrapped in a read/write FileStream, and every OnWriteData call below writes to
                // that stream in order.
                using (SafeFileHandle fh = UsbPrinterResolver.OpenUSBPrinterBydeviceId(printname))
                {
                    using (FileStream writer = new FileStream(fh, FileAccess.ReadWrite))
                    {
                         

                        // fontsize only styles the item lines. A value of 3 sets bold and width, 2
                        // sets width only, and 1, 0 or any other value leaves them plain. size,
                        // the name column width, is 18 in every case, and height is never set.
                        int fontsize = int.Parse(printer["fontsize"].ToString());
                       
                        int size = 18;//58mm宽 为小票字体宽 
                        bool bold = false;
                        bool width = false;
                        bool height = false;
                        if (fontsize!=0)
                        {
                            if (fontsize==3)
                            {
                                width = true;
                                bold = true;
                                size = 18;
                                

                            }
                            else if (fontsize==2)
                            {
                                width = true;

                            }
                            else if (fontsize==1)
                            {
                                
                            }
                        }


                        // The shop name goes first and is unstyled. The table name and category
                        // titles also pass 2 as the last argument, while all other lines pass 1.
                        OnWriteData(writer, shopname, false, false, false, 2);


                        // A table name for which HasChinese is true is printed as it is. Any other
                        // name, such as "12", gets the 号桌 (table number) suffix and becomes "12号桌
                        // ". tuicai is empty, so it only leaves a trailing space. The result is
                        // printed bold and wide.
                        string name = mainjson["tablename"].ToString();
                        bool ischina = HasChinese(name);
                        string tuicai = "";
                        
                        if (ischina)
                        {
                             name = name+" "+tuicai;
                        }
                        else
                        {
                            name = name + "号桌 " + tuicai;
                        }
                      
                        OnWriteData(writer, name, true, true, false, 2);

                        string orderno = mainjson["orderno"].ToString();
                        // The order number is right-aligned in a 19-character field after the
                        // label. A longer number is neither cut nor padded, so the line just
                        // grows.
                        orderno = string.Format("{0,19}", orderno);
                        OnWriteData(writer, "订单编号     " + orderno, false, false, false, 1);

                        OnWriteData(writer, "点餐时间             " + mainjson["addtime"].ToString(), false, false, false, 1);
                        OnWriteData(writer, fenge, false, false, false, 1);

                        // amount, weifuamount, yifuamount and amountexception must all be present
                        // and parse as numbers, or the ToString or double.Parse calls throw and
                        // nothing after them is written. fweifu (unpaid) decides both the
                        // payment-state line here and the closing block further down.
                        string amount = mainjson["amount"].ToString();
                        string weifuamount = mainjson["weifuamount"].ToString();
                        double famount = double.Parse(amount);
                        double fweifu = double.Parse(weifuamount);
                        string yifuamount = mainjson["yifuamount"].ToString();
                        double fyifu = double.Parse(yifuamount);

                        string amountexception = mainjson["amountexception"].ToString();
                        double amountoff = double.Parse(amountexception);


                        // Any positive unpaid amount prints 未支付 (unpaid). Anything else prints 已支付
                        // (paid), even when the paid amount is zero too.
                        if (fweifu > 0)
                        {
                            OnWriteData(writer, "未支付", false, false, false, 1);
                        }
                        else
                        {
                            OnWriteData(writer, "已支付", false, false, false, 1);
                        }

                        OnWriteData(writer, fenge, false, false, false, 1);




                        // Column header: item, quantity, subtotal.
                        OnWriteData(writer, "项目              数量      小计", false, false, false, 1);
                        OnWriteData(writer, fenge, false, false, false, 1);
                        // vcats must be an array whose entries each carry an items array and an
                        // optional catname. A category with an empty items array prints nothing,
                        // not even its title.
                        JArray vcats = (JArray)mainjson["vcats"];
                      

                        if (vcats.Count > 0)
                        {
                            for (int v = 0; v < vcats.Count; v++)
                            {
                                JArray itemarray = (JArray)vcats[v]["items"];
                                if (itemarray.Count > 0)
                                {
                                    if (vcats[v]["catname"] != null && vcats[v]["catname"].ToString() != "")
                                    {
                                        string catname = vcats[v]["catname"].ToString();

                                        int catwidth = getStringLength(catname);
                                        // Category titles are centred to width 24 with dashes. For
                                        // width 24 or less, the alignment (catwidth - 24) / 2 is
                                        // zero or negative, so the format left-aligns an empty
                                        // string in that many spaces, which then become dashes. A
                                        // 10-wide name gives (10 - 24) / 2 = -7, so 7 dashes on
                                        // each side; a 23-wide name gives 0 by integer division
                                        // and no dashes. A wider name gets one dash per side,
                                        // because "---" is cut to its first character.
                                        if (catwidth > 24)
                                        {
                                            kongge = "---";
                                            kongge = kongge.Substring(0, kongge.Length - 2);
                                            catname = kongge + vcats[v]["catname"].ToString() + kongge;
                                            
                                        }
                                        else
                                        {
                                            string wid = string.Format("{0," + (catwidth - 24) / 2 + "}", "");
                                            wid = wid.Replace(" ", "-");
                                            // kongge is overwritten here, so the value chosen from
                                            // psize earlier is replaced as soon as a category
                                            // title is printed.
                                            kongge = wid;
                                            catname = kongge + vcats[v]["catname"].ToString() + kongge;
                                           
                                        }
                                        OnWriteData(writer, catname, false, false, false, 2);
                                    }


                                    for (int w = 0; w < itemarray.Count; w++)
                                    {
                                        // This derives the printed quantity and the line total. A
                                        // positive weight replaces num and is multiplied by price;
                                        // otherwise num times price is used. With price 12.5 and
                                        // num 2 the total is "25". With weight 0.5 the quantity
                                        // shows "0.5" and the total is "6.25". num and price must
                                        // always parse, and weight must parse when present.
                                        string num = itemarray[w]["num"].ToString();
                                        string price = itemarray[w]["price"].ToString();
                                        if (itemarray[w]["weight"]!=null)
                                        {
                                            string weight = itemarray[w]["weight"].ToString();
                                            float fw =float.Parse(weight);
                                            if (fw>0)
                                            {
                                                num = fw+"";
                                                double fnum = double.Parse(num);
                                                double fprice = double.Parse(price);
                                                price = (fprice*fnum)+"";
                                            }
                                            else
                                            {
                                                double fnum = double.Parse(num);
                                                double fprice = double.Parse(price);
                                                price = (fprice * fnum) + "";
                                            }
                                           
                                        }
                                        else
                                        {
                                            double fnum = double.Parse(num);
                                            double fprice = double.Parse(price);
                                            price = (fprice * fnum) + "";
                                        }
                                        string itemname = itemarray[w]["name"].ToString();
                                        // agioprice defaults to "0" when it is missing or empty,
                                        // and discountprice does the same. famountoff is agioprice
                                        // as a number. Together with a text comparison of the two
                                        // prices, it decides the (折) discount mark below.
                                        string agioprice = "0";
                                        if (itemarray[w]["agioprice"] != null && !"".Equals(itemarray[w]["agioprice"].ToString()))
                                        {
                                            agioprice = itemarray[w]["agioprice"].ToString();
                                        }
                                        
                                        string discountprice = "0";
                                        

                                        if (itemarray[w]["discountprice"] != null && !"".Equals(itemarray[w]["discountprice"].ToString()))
                                        {
                                                discountprice = itemarray[w]["discountprice"].ToString();
                                        }
                                            
                                        string ishaveoff = "";
                                   
                                        double famountoff = double.Parse(agioprice);
                                       


                                        // A non-empty guigename is appended in full-width
                                        // brackets, so a name "Rice" with guigename "Large"
                                        // becomes "Rice（Large）".
                                        if (itemarray[w]["guigename"] != null && !itemarray[w]["guigename"].ToString().Equals(""))
                                        {
                                            itemname = itemname + "（"+itemarray[w]["guigename"].ToString()+"）";
                                        }
                                       
                                       
                                        // The line total is shown with two decimals, so "25"
                                        // becomes "25.00" and "6.25" stays "6.25".
                                        string money = float.Parse(price).ToString("F2");
                                        // An item is printed as a normal line only when
                                        // isexception is present and not "1". Its amount is
                                        // right-aligned in 6 characters, and it is prefixed (折)
                                        // when agioprice is positive and differs as text from
                                        // discountprice. Every other item, including one without
                                        // an isexception field, is printed as a return (退). Its
                                        // amount gets a minus sign before the 6-wide padding, so
                                        // "25.00" becomes "-25.00".
                                        if (itemarray[w]["isexception"] != null && !itemarray[w]["isexception"].ToString().Equals("1"))
                                        {
                                           
                                            money = string.Format("{0,6}", money);
                                            if (famountoff > 0&&!agioprice.Equals(discountprice))
                                            {
                                                itemname ="(折)"+ itemname;
                                                ishaveoff += "  ";
                                            }
                                        }
                                        else
                                        {
                                            
                                           money = "-" + money;
                                            money = string.Format("{0,6}", money);
                                            itemname = "(退)" + itemname;
                                            ishaveoff += "  ";
                                        }
                                       
                                        



                                        string changeline = "";

                                        // A name wider than size (18) is split by character index,
                                        // not by width. The first size / 2 = 9 characters stay in
                                        // the name column, and the rest goes into changeline,
                                        // which is appended after the amount at the end of the
                                        // same text.
                                        int itemwidth = getStringLength(itemname);


                                        if (itemwidth > size)
                                        {
                                            int firstlinenamewidth = size / 2;
                                            changeline = itemname.Substring(firstlinenamewidth, itemname.Length - firstlinenamewidth);
                                            itemname = itemname.Substring(0, firstlinenamewidth);
                                        }

                                        // The name is then padded with spaces up to width 18. If
                                        // the kept part already measures 18 or more, no padding is
                                        // added.
                                        int namewidth = size - getStringLength(itemname);
                                        if (namewidth > 0)
                                        {
                                            string ss1 = string.Format("{0,-" + namewidth + "}", "");
                                            itemname = itemname + ss1;
                                            
                                        }

                                        // A non-empty unit is appended to the quantity before it
                                        // is fitted to the 5-wide quantity column. A value
                                        // measuring 5 or less is padded with spaces; a wider one
                                        // is cut to its first 5 characters, so a 7-wide "0.125kg"
                                        // becomes "0.125". Math.Min keeps Substring in range when
                                        // a string of fewer than 5 characters still measures wider
                                        // than 5.
                                        if (itemarray[w]["unit"] != null && !"".Equals(itemarray[w]["unit"].ToString()))
                                        {
                                            num = num+ itemarray[w]["unit"];
                                        }


                                        int fontwidth = getStringLength(num);
                                        if (fontwidth <= 5)
                                        {
                                            string ss = string.Format("{0,-" + (5 - fontwidth) + "}", "");
                                            num = num + ss;
                                           

                                        }
                                        else
                                        {
                                            num =num.Substring(0, Math.Min(5, num.Length));
                                        }

                                        // The gap before the amount depends on the amount's
                                        // length, which is at least 6 after the padding above. Six
                                        // characters get three spaces. Longer amounts use the
                                        // alignment length - 9: "-125.00" (7 characters) gives
                                        // "{0,-2}", so 2 spaces; 8 characters give 1 space, 9 give
                                        // none, and 10 give 1 again through right alignment.
                                        string k = "";
                                        if (money.Length > 6)
                                            k = string.Format("{0," + (money.Length-6-3) + "}", "") + money;
                                        else
                                         k = "   " + money;
                                     
                                        // The item line is name column, quantity column, gap,
                                        // amount and any wrapped remainder of the name, written
                                        // with the fontsize style.
                                        if (w == itemarray.Count - 1)
                                            OnWriteData(writer, "" + itemname + num + k + changeline, bold, width, height, 1);
                                        else
                                            OnWriteData(writer, "" + itemname +num +k + changeline, bold, width, height, 1);
                                    }
                                }
                            }
                        }
                      
                        // The total uses the JSON text of amount as it is, with 元 appended and
                        // right-aligned to 7 characters.
                        OnWriteData(writer, fenge, false, false, false, 1);

                        string zamount = string.Format("{0,7}", mainjson["amount"].ToString() + "元");
                        
                       

                        OnWriteData(writer, "总金额                  " + zamount, false, false, false, 1);

                        

                        // The exception amount appears only when it is positive and is shown
                        // negated. "5" becomes "-5元", padded on the left to 7 characters.
                        if (amountoff > 0)
                        {
                             amountexception=string.Format("{0,7}", "-" + amountexception + "元");
                             OnWriteData(writer, "异常金额                " + amountexception, false, false, false, 1);
                        }

                        // youhui (discount) and fuwufei (service fee) are optional. Each line
                        // appears only when its parsed value is above zero. The float is formatted
                        // directly, so 3.5 prints as "3.5元" rather than "3.50元".
                        float youhui = 0;
                        if (mainjson["youhui"] != null)
                            youhui = float.Parse(mainjson["youhui"].ToString());
                        if (youhui > 0)
                        {
                            string yh = string.Format("{0,7}",youhui+"元");
                            OnWriteData(writer, "优惠                    " + yh, false, false, false, 1);

                        }
                        float fuwufei = 0;
                        if (mainjson["fuwufei"] != null)
                           fuwufei = float.Parse(mainjson["fuwufei"].ToString());
                        if (fuwufei > 0)
                        {
                            string yh = string.Format("{0,7}", fuwufei + "元");
                            OnWriteData(writer, "服务费                  " + yh, false, false, false, 1);

                        }

                        // The closing block has three cases. With an unpaid remainder, any
                        // positive paid amount is listed, then a separator and the amount due
                        // (需收). The due amount is rounded to two decimals and printed without
                        // trailing zeros, so 18.5 gives "18.5元".
                        if (fweifu > 0)
                        {
                            if (fyifu > 0)
                            {
                                yifuamount = string.Format("{0,7}", yifuamount + "元"); 
                                OnWriteData(writer, "已付                    " + yifuamount, false, false, false, 1);
                            }
                            OnWriteData(writer, fenge, false, false, false, 1);
                            string dfweifu= Math.Round(fweifu,2) + "元";
                            dfweifu = string.Format("{0,7}", dfweifu);

                            OnWriteData(writer, "需收                    " + dfweifu, false, false, false, 1);
                            
                        }
                        else
                        {


                            // When fully paid with a positive paid amount, each entry in pays is
                            // listed if there are any. Without pays entries, a single 实收
                            // (received) line shows yifuamount. When both fweifu and fyifu are
                            // zero or below, this block prints nothing.
                            if (fyifu > 0)
                            {
                                JArray payarr = (JArray)mainjson["pays"];
                                if (payarr != null && payarr.Count > 0)
                                {
                                    OnWriteData(writer, fenge, false, false, false, 1);
                                    for (int x = 0; x < payarr.Count; x++)
                                    {

                                        string paymoney = payarr[x]["money"].ToString() + "元";
                                        paymoney = string.Format("{0,7}", paymoney);

                                        string paywaydesc = "";
                                        // A payment of type "7" is labelled with its payway plus
                                        // 找零 (change); every other type gets 支付 (payment).
                                        if (payarr[x]["type"] != null && "7".Equals(payarr[x]["type"].ToString()))
                                        {
                                            paywaydesc = payarr[x]["payway"].ToString() + "找零";
                                        }
                                        else
                                        {
                                            paywaydesc = payarr[x]["payway"].ToString() + "支付";
                                        }

                                        // Descriptions are padded with spaces to width 24 so the
                                        // 7-wide amounts line up. A description already 24 or
                                        // wider gets no padding, and its amount shifts right.
                                        int wd = 24 - getStringLength(paywaydesc);

                                        if (wd > 0)
                                        {
                                            string ss = string.Format("{0,-" + wd + "}", "");
                                            paywaydesc = paywaydesc + ss;
                                        }

                                        OnWriteData(writer, paywaydesc + paymoney, false, false, false, 1);
                                    }
                                    // Refunds from reorders are listed only when pays has entries.
                                    // Each shows "-" with its payway, 退款 (refund) and its
                                    // refund_fee.
                                    JArray reorders = (JArray)mainjson["reorders"];
                                    if (reorders != null && reorders.Count > 0)
                                    {
                                        for (int x = 0; x < reorders.Count; x++)
                                        {

                                            string paymoney = reorders[x]["refund_fee"].ToString() + "元";
                                            paymoney = string.Format("{0,7}", paymoney);

                                            string paywaydesc = "-" + reorders[x]["payway"].ToString() + "退款";
                                            int wd = 24 - getStringLength(paywaydesc);

                                            if (wd > 0)
                                            {
                                                string ss = string.Format("{0,-" + wd + "}", "");
                                                paywaydesc = paywaydesc + ss;
                                            }

                                            OnWriteData(writer, paywaydesc + paymoney, false, false, false, 1);
                                        }
                                    }

                                }
                                else
                                {
                                    yifuamount = string.Format("{0,7}", yifuamount + "元");
                                    OnWriteData(writer, "实收                    " + yifuamount, false, false, false, 1);

                                }

                            }
                        }

                        OnWriteData(writer, fenge, false, false, false, 1);
                        
                        // Both remark fields are concatenated after the label, and a missing field
                        // adds nothing. The line is therefore written, bold and wide, only when at
                        // least one field has text.
                        string remark = "备注:" + mainjson["remark"] + mainjson["customremark"];
                        if(remark.Length>"备注:".Length)
                             OnWriteData(writer, "" + remark, true, true, false, 1);
                       
                        // comm is an optional closing text read straight from pcontent, and the
                        // cast requires it to be a string.
                        if (pcontent.Keys.Contains("comm"))
                        {
                            string comm = (string)pcontent["comm"];
                            OnWriteData(writer, comm, false, false, false, 1);
                        }



                        
                        
                        // The cut follows all text. The one-second pause then comes before the
                        // stream is closed, and the using blocks release the stream and handle
                        // afterwards.
                        cutPage(writer);

                       
                       
                        System.Threading.Thread.Sleep(1000);
                        writer.Close();
                        
                      
                    }

                }
            }
        
        }

        /**
         * 打印LPT口打印机
         */
        private void jiedanLptPrintPage(string printname, Dictionary<string, object> printer)
        {


            // Prints the same receipt to the parallel port named printname, but every text carries
            // its own newlines. Other differences: item amounts always follow three spaces, and
            // the total, exception and discount amounts are 6 wide. Several total lines also start
            // with a blank line. Nothing is printed when pcontent or printer is null.
            if (pcontent != null)
            {
                JObject mainjson = (JObject)pcontent["main"];
                uint headersize = 2;

                if (printer == null)
                {
                    return;
                }


                int psize = int.Parse(printer["psize"].ToString());
                int psize2 = psize;
                string fenge = "------------------------------------------------";
                // kongge stays empty here and is inserted into several lines as a spacer, so it
                // adds no characters. Category titles use kongge0 instead, whose psize-based value
                // is replaced once the first title is printed.
                string kongge = "";
                string kongge0 = "-------";
                if (psize == 58)
                {
                    headersize = 1;
                    psize2 = 190;
                    fenge = "--------------------------------";
                }
                else if (psize == 70)
                {
                    headersize = 2;
                    psize2 = 250;
                    fenge = "-----------------------------------------";
                    kongge0 = "---------";
                }
                else if (psize == 76)
                {
                    headersize = 2;
                    psize2 = 260;
                    fenge = "----------------------------------------";
                    kongge0 = "---------";
                }
                else if (psize == 80)
                {
                    headersize = 2;
                    psize2 = 260;
                    kongge0 = "-----------";
                }

                // The port is opened only after the settings are read, and closed in finally, also
                // when a write or a parse before the cut throws.
                LPTControls lptcontrols = new LPTControls();
                lptcontrols.Open(printname);
                try
                {


                    // fontsize works as in jiedanUsbPrintPage: 3 sets bold and width, 2 sets
                    // width, and size stays 18. It is parsed after the port is open, so a bad
                    // value still reaches the finally that closes it.
                    int fontsize = int.Parse(printer["fontsize"].ToString());

                    int size = 18;//58mm宽 为小票字体宽 
                    bool bold = false;
                    bool width = false;
                    bool height = false;
                    if (fontsize != 0)
                    {
                        if (fontsize == 3)
                        {
                            width = true;
                            bold = true;
                            size = 18;


                        }
                        else if (fontsize == 2)
                        {
                            width = true;

                        }
                        else if (fontsize == 1)
                        {

                        }
                    }


                    // The shop name is followed by two newlines. The table name that follows is
                    // indented six spaces and printed bold and wide.
                    lptcontrols.OnWriteData(shopname + "\n\n", false, false, false, 2);


                    string name = mainjson["tablename"].ToString();
                    bool ischina = HasChinese(name);
                    string tuicai = "";

                    if (ischina)
                    {
                        name = name + " " + tuicai;
                    }
                    else
                    {
                        name = name + "号桌 " + tuicai;
                    }

                    lptcontrols.OnWriteData("      " + name + "\n\n", true, true, false, 2);

                    string orderno = mainjson["orderno"].ToString();
                    // An order number longer than 14 characters gets a shorter gap after the
                    // label, keeping long numbers narrower. The number itself is never padded or
                    // cut.
                    if(orderno.Length>14)
                    {
                        lptcontrols.OnWriteData("订单编号       " + kongge + mainjson["orderno"].ToString() + "\n", false, false, false, 1);
                    }
                    else
                    {
                        lptcontrols.OnWriteData("订单编号          " + kongge + mainjson["orderno"].ToString() + "\n", false, false, false, 1);
                    }

                    lptcontrols.OnWriteData("点餐时间             " + kongge + mainjson["addtime"].ToString() + "\n", false, false, false, 1);
                    lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);

                    // Any missing or non-numeric amount throws here. The exception leaves the
                    // method after the finally has closed the port, and nothing after this point
                    // is written.
                    string amount = mainjson["amount"].ToString();
                    string weifuamount = mainjson["weifuamount"].ToString();
                    double famount = double.Parse(amount);
                    double fweifu = double.Parse(weifuamount);
                    string yifuamount = mainjson["yifuamount"].ToString();
                    double fyifu = double.Parse(yifuamount);

                    string amountexception = mainjson["amountexception"].ToString();
                    double amountoff = double.Parse(amountexception);


                    if (fweifu > 0)
                    {
                        lptcontrols.OnWriteData("未支付\n", false, false, false, 1);
                    }
                    else
                    {
                        lptcontrols.OnWriteData("已支付\n", false, false, false, 1);
                    }

                    lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);


                    lptcontrols.OnWriteData("项目              " + kongge + "数量      小计\n", false, false, false, 1);
                    lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);
                    JArray vcats = (JArray)mainjson["vcats"];


                    if (vcats.Count > 0)
                    {
                        for (int v = 0; v < vcats.Count; v++)
                        {
                            JArray itemarray = (JArray)vcats[v]["items"];
                            if (itemarray.Count > 0)
                            {
                                if (vcats[v]["catname"] != null && vcats[v]["catname"].ToString() != "")
                                {
                                    string catname = vcats[v]["catname"].ToString();

                                    int catwidth = getStringLength(catname);
                                    // Titles are centred as in jiedanUsbPrintPage: a 10-wide name
                                    // gets (10 - 24) / 2 = -7, so seven dashes on each side; wider
                                    // names get one dash per side.
                                    if (catwidth > 24)
                                    {
                                        kongge0 = "---";
                                        kongge0 = kongge0.Substring(0, kongge0.Length - 2);
                                        catname = kongge0 + vcats[v]["catname"].ToString() + kongge0;

                                    }
                                    else
                                    {
                                        string wid = string.Format("{0," + (catwidth - 24) / 2 + "}", "");
                                        wid = wid.Replace(" ", "-");
                                        kongge0 = wid;
                                        catname = kongge0 + vcats[v]["catname"].ToString() + kongge0;

                                    }
                                    lptcontrols.OnWriteData(catname, false, false, false, 2);
                                }


                                for (int w = 0; w < itemarray.Count; w++)
                                {
                                    // Quantity and line total are derived as in
                                    // jiedanUsbPrintPage: a positive weight replaces num and is
                                    // multiplied by price, otherwise num times price.
                                    string num = itemarray[w]["num"].ToString();
                                    string price = itemarray[w]["price"].ToString();
                                    if (itemarray[w]["weight"] != null)
                                    {
                                        string weight = itemarray[w]["weight"].ToString();
                                        float fw = float.Parse(weight);
                                        if (fw > 0)
                                        {
                                            num = fw + "";
                                            double fnum = double.Parse(num);
                                            double fprice = double.Parse(price);
                                            price = (fprice * fnum) + "";
                                        }
                                        else
                                        {
                                            double fnum = double.Parse(num);
                                            double fprice = double.Parse(price);
                                            price = (fprice * fnum) + "";
                                        }

                                    }
                                    else
                                    {
                                        double fnum = double.Parse(num);
                                        double fprice = double.Parse(price);
                                        price = (fprice * fnum) + "";
                                    }
                                    string itemname = itemarray[w]["name"].ToString();
                                    string agioprice = "0";
                                    if (itemarray[w]["agioprice"] != null && !"".Equals(itemarray[w]["agioprice"].ToString()))
                                        agioprice = itemarray[w]["agioprice"].ToString();
                                    // Here only a missing discountprice becomes "0". An empty one
                                    // stays "" and is compared as text with agioprice.
                                    string discountprice = itemarray[w]["discountprice"] != null ? itemarray[w]["discountprice"].ToString() : "0";
                                    string ishaveoff = "";

                                    double famountoff = double.Parse(agioprice);
                                    string isexception = itemarray[w]["isexception"] + "";



                                    if (itemarray[w]["guigename"] != null && !itemarray[w]["guigename"].ToString().Equals(""))
                                    {
                                        itemname = itemname + "（" + itemarray[w]["guigename"].ToString() + "）";
                                    }


                                    string money = float.Parse(price).ToString("F2");
                                    // Items with isexception missing or "1" get (退) and a minus
                                    // sign; others get (折) under the same agioprice rule. The
                                    // 6-wide right alignment comes after both branches, so
                                    // "-25.00" fills it exactly and longer amounts are not cut.
                                    if (itemarray[w]["isexception"] != null && !itemarray[w]["isexception"].ToString().Equals("1"))
                                    {
                                       
                                        if (famountoff > 0 && !agioprice.Equals(discountprice))
                                        {
                                            itemname = "(折)" + itemname;
                                            ishaveoff += "  ";
                                        }
                                    }
                                    else
                                    {

                                        money = "-" + money;
                                        itemname = "(退)" + itemname;
                                        ishaveoff += "  ";
                                    }
                                    money = string.Format("{0,6}", money);





                                    string changeline = "";

                                    int itemwidth = getStringLength(itemname);


                                    // Names wider than 18 keep their first 9 characters here, and
                                    // the rest is appended after the amount.
                                    if (itemwidth > size)
                                    {
                                        int firstlinenamewidth = size / 2;
                                        changeline = itemname.Substring(firstlinenamewidth, itemname.Length - firstlinenamewidth);
                                        itemname = itemname.Substring(0, firstlinenamewidth);
                                    }

                                    int namewidth = size - getStringLength(itemname);
                                    if (namewidth > 0)
                                    {
                                        string ss1 = string.Format("{0,-" + namewidth + "}", "");
                                        itemname = itemname + ss1;

                                    }

                                    if (itemarray[w]["unit"] != null && !"".Equals(itemarray[w]["unit"].ToString()))
                                    {
                                        num = num + itemarray[w]["unit"];
                                    }


                                    // The quantity, with any unit, is padded or cut to width 5
                                    // exactly as in jiedanUsbPrintPage.
                                    int fontwidth = getStringLength(num);
                                    if (fontwidth <= 5)
                                    {
                                        string ss = string.Format("{0,-" + (5 - fontwidth) + "}", "");
                                        num = num + ss;


                                    }
                                    else
                                    {
                                        num = num.Substring(0, Math.Min(5, num.Length));
                                    }





                                    // The amount always follows a fixed three-space gap. The last
                                    // item of a category ends with one newline and the others with
                                    // two, leaving a blank line between items.
                                    if (w == itemarray.Count - 1)
                                        lptcontrols.OnWriteData(itemname + kongge + num + "   " + money + changeline + "\n", bold, width, height, 1);
                                    else
                                        lptcontrols.OnWriteData(itemname + kongge + num + "   " + money + changeline + "\n\n", bold, width, height, 1);
                                }
                            }
                        }
                    }

                    lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);

                    // The total is right-aligned to 6 characters, which "25.5元" fills exactly.
                    string zamount = string.Format("{0,6}", mainjson["amount"].ToString() + "元");



                    lptcontrols.OnWriteData("总金额                   " + kongge + zamount + "\n", false, false, false, 1);



                    // Here the exception amount stays unsigned; the minus is put in front of the
                    // label instead, after a blank line.
                    if (amountoff > 0)
                    {
                        amountexception = string.Format("{0,6}", amountexception + "元");
                        lptcontrols.OnWriteData("\n-异常金额                " + kongge + amountexception + "\n", false, false, false, 1);
                    }

                    // The discount line uses a 6-wide amount and the service fee line a 7-wide
                    // one. Both start with a newline, leaving a blank line above.
                    float youhui = 0;
                    if (mainjson["youhui"] != null)
                        youhui = float.Parse(mainjson["youhui"].ToString());
                    if (youhui > 0)
                    {
                        string yh = string.Format("{0,6}", youhui + "元");
                        lptcontrols.OnWriteData("\n优惠                  " + kongge + yh + "\n", false, false, false, 1);

                    }
                    float fuwufei = 0;
                    if (mainjson["fuwufei"] != null)
                        fuwufei = float.Parse(mainjson["fuwufei"].ToString());
                    if (fuwufei > 0)
                    {
                        string yh = string.Format("{0,7}", fuwufei + "元");
                        lptcontrols.OnWriteData("\n服务费                  " + yh + "\n", false, false, false, 1);

                    }

                    // The three closing cases match jiedanUsbPrintPage: amount due, a listing of
                    // pays and reorders, or a single received line.
                    if (fweifu > 0)
                    {
                        if (fyifu > 0)
                        {
                            yifuamount = string.Format("{0,7}", yifuamount + "元");
                            lptcontrols.OnWriteData("\n已付                    " + yifuamount + "\n", false, false, false, 1);
                        }
                        lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);
                        string dfweifu = Math.Round(fweifu, 2) + "元";
                        dfweifu = string.Format("{0,7}", dfweifu);

                        lptcontrols.OnWriteData("需收                    " + dfweifu + "\n", false, false, false, 1);

                    }
                    else
                    {


                        if (fyifu > 0)
                        {
                            JArray payarr = (JArray)mainjson["pays"];
                            if (payarr != null && payarr.Count > 0)
                            {
                                lptcontrols.OnWriteData( fenge + "\n", false, false, false, 1);
                                for (int x = 0; x < payarr.Count; x++)
                                {

                                    string paymoney = payarr[x]["money"].ToString() + "元";
                                    paymoney = string.Format("{0,7}", paymoney);

                                    string paywaydesc = "";
                                    // Type "7" payments are labelled as change (找零) and all others
                                    // as payments (支付), padded to width 24.
                                    if (payarr[x]["type"] != null && "7".Equals(payarr[x]["type"].ToString()))
                                    {
                                        paywaydesc = payarr[x]["payway"].ToString() + "找零";
                                    }
                                    else
                                    {
                                        paywaydesc = payarr[x]["payway"].ToString() + "支付";
                                    }

                                    int wd = 24 - getStringLength(paywaydesc);

                                    if (wd > 0)
                                    {
                                        string ss = string.Format("{0,-" + wd + "}", "");
                                        paywaydesc = paywaydesc + ss;
                                    }

                                    lptcontrols.OnWriteData( paywaydesc + paymoney + "\n", false, false, false, 1);
                                }
                                JArray reorders = (JArray)mainjson["reorders"];
                                if (reorders != null && reorders.Count > 0)
                                {
                                    for (int x = 0; x < reorders.Count; x++)
                                    {

                                        string paymoney = reorders[x]["refund_fee"].ToString() + "元";
                                        paymoney = string.Format("{0,7}", paymoney);

                                        string paywaydesc = "-" + reorders[x]["payway"].ToString() + "退款";
                                        int wd = 24 - getStringLength(paywaydesc);

                                        if (wd > 0)
                                        {
                                            string ss = string.Format("{0,-" + wd + "}", "");
                                            paywaydesc = paywaydesc + ss;
                                        }

                                        lptcontrols.OnWriteData( paywaydesc + paymoney + "\n", false, false, false, 1);
                                    }
                                }

                            }
                            else
                            {
                                
                                // With no pays entries, a separator and the 实收 line with the raw
                                // yifuamount text are printed.
                                lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);
                                string dfyifu = Math.Round(fyifu, 2) + "元";
                                dfyifu = string.Format("{0,7}", dfyifu);
                                yifuamount = string.Format("{0,7}", yifuamount + "元");
                                lptcontrols.OnWriteData( "实收                    " + yifuamount + "\n", false, false, false, 1);

                            }

                        }
                    }

                    lptcontrols.OnWriteData(fenge + "\n", false, false, false, 1);

                    // The remark has no trailing newline. The comm text is prefixed with two
                    // newlines so it starts below the remark.
                    string remark = "备注:" + mainjson["remark"] + mainjson["customremark"];
                    if (remark.Length > "备注:".Length)
                        lptcontrols.OnWriteData(remark, true, true, false, 1);

                    if (pcontent.Keys.Contains("comm"))
                    {
                        string comm = "\n\n"+(string)pcontent["comm"];
                        lptcontrols.OnWriteData(comm, false, false, false, 1);
                    }




                    // The cut and the one-second pause happen inside the try. Close therefore runs
                    // after the pause, or right away if anything earlier throws.
                    lptcontrols.CutPaper();



                    System.Threading.Thread.Sleep(1000);
                      
                }
                finally
                {
                    lptcontrols.Close();
                }
            }
        }
    }
}
