/*
 * Draws order tickets and sends test tickets to kitchen or counter printers. The window print-page
 * handler reads the order in pcontent and draws it on a Windows print page. The font comes from
 * the printer's saved settings. The layout is either one ticket listing every dish, or a repeated
 * header-and-dish block for each dish. print picks a network, serial, USB, parallel or Windows
 * path from substrings of the printer name. On the network and serial paths, a failed open or bad
 * status puts pcontent back on MainForm.printqueue with priority 1. testPrint, testComPrint and
 * getNetStatus drive the driver calls for the sample ticket and the status check.
 */
using Milalin;
using Milalin.util;
using MilaLin.dao;
using Newtonsoft.Json.Linq;
using PosPrintService;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace MilaLin.util
{
	internal partial class MyPrintHandler
	{
		/// <summary>
		/// Draws the order held in pcontent onto one page. Nothing is drawn when pcontent is null
		/// or when PrintDao has no settings row for the current printer name.
		/// </summary>
		private void printDocument1_windowPrintPage(object sender, PrintPageEventArgs e)
		{
			if (this.pcontent != null)
			{
				// These defaults (12pt, 20-pixel rows) stay in force for fontsize 0, 2 or any
				// value other than 1 and 3. fontsize 3 switches to 15pt with 25-pixel rows;
				// fontsize 1 switches to 9pt with 15-pixel rows.
				Font fo = new Font(new FontFamily("宋体"), 12f, FontStyle.Bold);
				double rowHeight = 20.0;
				string printerName = this.printDocument1.PrinterSettings.PrinterName;
				PrintDao printDao = new PrintDao();
				// The saved settings are keyed by the printer name the document will print to, so
				// that name must be set before Print is called.
				Dictionary<string, object> print = printDao.getPrint(printerName);
				if (print == null || print.Count == 0)
				{
					return;
				}
				else
				{
					if (print != null)
					{
						// int.Parse throws on a missing or non-numeric fontsize, and that
						// exception leaves the handler.
						int fontsize = int.Parse(print["fontsize"].ToString());
						if (fontsize != 0)
						{
							if (fontsize == 3)
							{
								fo = new Font(new FontFamily("宋体"), 15f, FontStyle.Bold);
								rowHeight = 25.0;
							}
							else
							{
								if (fontsize == 2)
								{
									rowHeight = 20.0;
								}
								else
								{
									if (fontsize == 1)
									{
										fo = new Font(new FontFamily("宋体"), 9f, FontStyle.Bold);
										rowHeight = 15.0;
									}
								}
							}
						}
					}
				}
				// main carries the header fields read below: tablename, serialno, orderno,
				// addtime, sctime, remark and customremark.
				JObject main = (JObject)this.pcontent["main"];
				string isyicaiyidan = "0";
				// The flag defaults to "0" when the key is absent. "0" selects the single-ticket
				// layout; any other value selects the one-block-per-dish layout.
				if (this.pcontent.Keys.Contains("isyicaiyidan"))
				{
					isyicaiyidan = (string)this.pcontent["isyicaiyidan"];
				}
				e.Graphics.Clear(System.Drawing.Color.White);
				Graphics graphics = this.form.CreateGraphics();
				Font font = new Font(new FontFamily("宋体"), 9f, FontStyle.Bold);
				Font largeFont = new Font(new FontFamily("宋体"), 16f, FontStyle.Bold);
				int width = e.PageBounds.Width;
				System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
				pen.DashStyle = DashStyle.Dash;
				System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
				stringFormat.LineAlignment = StringAlignment.Center;
				stringFormat.Alignment = StringAlignment.Center;
				// Single-ticket layout: header text sits at fixed offsets 0, 35, 70, 85 and 100,
				// dashed rules at 120 and 145, and dish rows start at y = 150.
				if (isyicaiyidan.Equals("0"))
				{
					// The shop name is centred both ways in a full-width box exactly as tall as
					// its measured height.
					System.Drawing.RectangleF shopnameRect = new System.Drawing.RectangleF(0f, 0f, width, e.Graphics.MeasureString(this.shopname, font).Height);
					e.Graphics.DrawString(this.shopname, font, System.Drawing.Brushes.Black, shopnameRect, stringFormat);
					string tablename = main["tablename"].ToString();
					bool hasChinese = this.HasChinese(tablename);
					string serialno = main["serialno"].ToString();
					try
					{
						// D3 pads to at least three digits and -4 left-aligns in four characters,
						// so 7 becomes "007 " and 1234 stays "1234". A non-numeric serial throws,
						// is logged, and the raw text is kept.
						int serial = Convert.ToInt32(serialno);
						serialno = $"{serial,-4:D3}";
					}
					catch (Exception ex)
					{
						Console.WriteLine("结款小票的打印:" + ex.Message);
					}
					// When HasChinese returns true the name is used as is. Otherwise "号桌" is
					// appended, so table "5" with serial 7 prints as "5号桌 007 ".
					if (hasChinese)
					{
						tablename = tablename + " " + serialno;
					}
					else
					{
						tablename = tablename + "号桌 " + serialno;
					}
					System.Drawing.RectangleF tablenameRect = new System.Drawing.RectangleF(0f, 35f, width, e.Graphics.MeasureString(tablename, largeFont).Height);
					e.Graphics.DrawString(tablename, largeFont, System.Drawing.Brushes.Black, tablenameRect, stringFormat);
					e.Graphics.DrawString("订单编号", font, System.Drawing.Brushes.Black, 0f, 70f);
					// Each value is right-aligned by starting it at the page width minus its
					// measured width.
					e.Graphics.DrawString(main["orderno"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["orderno"].ToString(), font).Width, 70f);
					e.Graphics.DrawString("点餐时间", font, System.Drawing.Brushes.Black, 0f, 85f);
					e.Graphics.DrawString(main["addtime"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["addtime"].ToString(), font).Width, 85f);
					e.Graphics.DrawString("用餐时间", font, System.Drawing.Brushes.Black, 0f, 100f);
					e.Graphics.DrawString(main["sctime"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["sctime"].ToString(), font).Width, 100f);
					e.Graphics.DrawLine(pen, 0, 120, width, 120);
					e.Graphics.DrawString("项目", font, System.Drawing.Brushes.Black, 0f, 125f);
					// The quantity column is the last 40 pixels of the page, and its header is
					// centred inside that column.
					e.Graphics.DrawString("数量", font, System.Drawing.Brushes.Black, (float)(width - 40) + ((float)40 - e.Graphics.MeasureString("数量", font).Width) / 2f, 125f);
					e.Graphics.DrawLine(pen, 0, 145, width, 145);
					int y = 150;
					JArray zitems = (JArray)this.pcontent["zitems"];
					if (zitems.Count > 0)
					{
						for (int i = 0; i < zitems.Count; i++)
						{
							string number = zitems[i]["num"].ToString();
							string price = zitems[i]["price"].ToString();
							// A positive weight replaces the count as the quantity text. A weight
							// that float.Parse cannot read throws out of the handler.
							if (zitems[i]["weight"] != null)
							{
								string s = zitems[i]["weight"].ToString();
								float weight = float.Parse(s);
								if (weight > 0f)
								{
									number = string.Concat(weight);
								}
							}
							string name = zitems[i]["name"].ToString();
							string zuofa = zitems[i]["zuofa"].ToString();
							object isprint = zitems[i]["isprint"];
							// Only dishes whose isprint is missing or "0" are drawn. Among those,
							// isset "1" skips the dish completely, including its note.
							if (isprint == null || "0".Equals(isprint.ToString()))
							{
								if (zitems[i]["isset"] != null)
								{
									string isset = zitems[i]["isset"].ToString();
									if (isset.Equals("1"))
									{
										continue;
									}
								}
								// A non-empty guigename is shown in brackets after the dish name.
								if (zitems[i]["guigename"] != null && !zitems[i]["guigename"].ToString().Equals(""))
								{
									name = name + "(" + zitems[i]["guigename"].ToString() + ")";
								}
								// The "(套)" suffix is added only when istaocan is exactly "0".
								if (zitems[i]["istaocan"] != null)
								{
									string istaocan = zitems[i]["istaocan"].ToString();
									if (istaocan.Equals("0"))
									{
										name += "(套)";
									}
								}
								// A non-empty unit is glued to the quantity, so "2" with unit "份"
								// prints as "2份".
								if (zitems[i]["unit"] != null && !"".Equals(zitems[i]["unit"].ToString()))
								{
									number = string.Concat(number, zitems[i]["unit"]);
								}
								System.Drawing.StringFormat itemFormat = new System.Drawing.StringFormat();
								itemFormat.LineAlignment = StringAlignment.Near;
								itemFormat.FormatFlags = StringFormatFlags.LineLimit;
								// The row advance grows with the name length from getStringLength.
								// Above 12, it is multiplied by ceil(length / 12). For example,
								// rowHeight 20 and length 30 give ceil(2.5) = 3, so 60 pixels.
								double val = rowHeight;
								int stringLength = this.getStringLength(name);
								if (stringLength > 12)
								{
									val *= Math.Ceiling((double)stringLength / 12.0);
								}
								System.Drawing.Point point = new System.Drawing.Point(0, y);
								// The name box is 40 pixels narrower than the page so it never
								// runs into the quantity column. It is 50 pixels high or the row
								// advance computed above if that is larger, so with LineLimit a
								// long name keeps the lines that the row reserves for it.
								System.Drawing.Rectangle layoutRectangle = new System.Drawing.Rectangle(point, new Size(width - 40, Math.Max(50, (int)val)));
								e.Graphics.DrawString(name, fo, System.Drawing.Brushes.Black, layoutRectangle, itemFormat);
								// The quantity is centred horizontally in the 40-pixel column and
								// top-aligned with the first line of the name.
								e.Graphics.DrawString(number, fo, System.Drawing.Brushes.Black, width - 40 + (40 - e.Graphics.MeasureString(number, fo).Width) / 2f, y);
								y += (int)val;
								// The cooking note goes below the name, indented and wrapped in
								// angle brackets, in the small 9pt font. It adds a fixed 20 pixels
								// whatever its wrapped height.
								if (zuofa != null && !"".Equals(zuofa))
								{
									System.Drawing.Point notePoint = new System.Drawing.Point(0, y);
									System.Drawing.Rectangle noteRectangle = new System.Drawing.Rectangle(notePoint, new Size(width, 50));
									e.Graphics.DrawString("    <" + zuofa + ">", font, System.Drawing.Brushes.Black, noteRectangle, itemFormat);
									y += 20;
								}
							}
						}
					}
					// A 2-pixel gap separates the last row from the closing rule.
					y += 2;
					e.Graphics.DrawLine(pen, 0, y, width, y);
					// The prefix alone is three characters, so Length > 3 holds only when remark
					// or customremark adds text. A missing key concatenates as an empty string.
					string remark = "备注:" + main["remark"] + main["customremark"];
					if (remark.Length > 3)
					{
						// The text returned by AutomaticLine is drawn in 16pt, in a box whose
						// height is measured from that returned text.
						remark = this.AutomaticLine(remark, 8, width);
						System.Drawing.RectangleF remarkRect = new System.Drawing.RectangleF(0f, y + 5, width, e.Graphics.MeasureString(remark, largeFont).Height);
						e.Graphics.DrawString(remark, largeFont, System.Drawing.Brushes.Black, remarkRect, null);
					}
				}
				else
				{
					// In this layout y carries the running vertical position. Each dish repeats the
					// shop name, table, order number and both times with fixed steps of 25, 35,
					// 15, 15, 20, 5, 20 and 5 pixels before the dish itself.
					int y = 0;
					// Dish selection here matches the single-ticket layout, but each qualifying
					// dish gets its own full header, rules, row and remark.
					JArray zitems = (JArray)this.pcontent["zitems"];
					if (zitems.Count > 0)
					{
						for (int j = 0; j < zitems.Count; j++)
						{
							// This skip test is the same as the inner isprint and isset checks
							// below, so those inner checks always pass for dishes that reach them.
							if ((zitems[j]["isprint"] != null && !"0".Equals(zitems[j]["isprint"].ToString())) || (zitems[j]["isset"] != null && zitems[j]["isset"].ToString().Equals("1")))
							{
								continue;
							}
							// The shop name is redrawn for every dish at the current y rather than
							// at a fixed offset.
							System.Drawing.RectangleF shopnameRect = new System.Drawing.RectangleF(0f, y, width, e.Graphics.MeasureString(this.shopname, font).Height);
							e.Graphics.DrawString(this.shopname, font, System.Drawing.Brushes.Black, shopnameRect, stringFormat);
							y += 25;
							string tablename = main["tablename"].ToString();
							bool hasChinese = this.HasChinese(tablename);
							string serialno = main["serialno"].ToString();
							try
							{
								int serial = Convert.ToInt32(serialno);
								// Serial formatting is repeated per dish with the same rules as
								// the single ticket: at least three digits, left-aligned in four
								// characters.
								serialno = $"{serial,-4:D3}";
							}
							catch (Exception ex)
							{
								Console.WriteLine("结款小票的打印:" + ex.Message);
							}
							if (hasChinese)
							{
								tablename = tablename + " " + serialno;
							}
							else
							{
								tablename = tablename + "号桌 " + serialno;
							}
							System.Drawing.RectangleF tablenameRect = new System.Drawing.RectangleF(0f, y, width, e.Graphics.MeasureString(tablename, largeFont).Height);
							e.Graphics.DrawString(tablename, largeFont, System.Drawing.Brushes.Black, tablenameRect, stringFormat);
							// The 35-pixel step leaves room for the 16pt table line before the
							// order number row.
							y += 35;
							e.Graphics.DrawString("订单编号", font, System.Drawing.Brushes.Black, 0f, y);
							e.Graphics.DrawString(main["orderno"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["orderno"].ToString(), font).Width, y);
							y += 15;
							e.Graphics.DrawString("点餐时间", font, System.Drawing.Brushes.Black, 0f, y);
							e.Graphics.DrawString(main["addtime"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["addtime"].ToString(), font).Width, y);
							y += 15;
							e.Graphics.DrawString("用餐时间", font, System.Drawing.Brushes.Black, 0f, y);
							e.Graphics.DrawString(main["sctime"].ToString(), font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString(main["sctime"].ToString(), font).Width, y);
							y += 20;
							e.Graphics.DrawLine(pen, 0, y, width, y);
							y += 5;
							e.Graphics.DrawString("项目", font, System.Drawing.Brushes.Black, 0f, y);
							// The quantity header is centred in the last 40 pixels, matching where
							// the dish quantity is drawn.
							e.Graphics.DrawString("数量", font, System.Drawing.Brushes.Black, width - 40 + (40 - e.Graphics.MeasureString("数量", font).Width) / 2f, y);
							y += 20;
							e.Graphics.DrawLine(pen, 0, y, width, y);
							y += 5;
							string number = zitems[j]["num"].ToString();
							string price = zitems[j]["price"].ToString();
							if (zitems[j]["weight"] != null)
							{
								string s = zitems[j]["weight"].ToString();
								float weight = float.Parse(s);
								if (weight > 0f)
								{
									number = string.Concat(weight);
								}
							}
							string zuofa = zitems[j]["zuofa"].ToString();
							string name = zitems[j]["name"].ToString();
							object isprint = zitems[j]["isprint"];
							if (isprint == null || "0".Equals(isprint.ToString()))
							{
								if (zitems[j]["isset"] != null)
								{
									string isset = zitems[j]["isset"].ToString();
									if (isset.Equals("1"))
									{
										continue;
									}
								}
								if (zitems[j]["guigename"] != null && !zitems[j]["guigename"].ToString().Equals(""))
								{
									name = name + "(" + zitems[j]["guigename"].ToString() + ")";
								}
								System.Drawing.StringFormat itemFormat = new System.Drawing.StringFormat();
								itemFormat.LineAlignment = StringAlignment.Near;
								itemFormat.FormatFlags = StringFormatFlags.LineLimit;
								if (zitems[j]["istaocan"] != null)
								{
									string istaocan = zitems[j]["istaocan"].ToString();
									if (istaocan.Equals("0"))
									{
										name += "(套)";
									}
								}
								if (zitems[j]["unit"] != null && !"".Equals(zitems[j]["unit"].ToString()))
								{
									number = string.Concat(number, zitems[j]["unit"]);
								}
								// Row-height scaling here uses the same 12-character rule as the
								// single ticket, so a long name pushes the following note and rule
								// down.
								double val = rowHeight;
								int stringLength = this.getStringLength(name);
								if (stringLength > 12)
								{
									val *= Math.Ceiling((double)stringLength / 12.0);
								}
								System.Drawing.Point point = new System.Drawing.Point(0, y);
								System.Drawing.Rectangle layoutRectangle = new System.Drawing.Rectangle(point, new Size(width - 40, Math.Max(50, (int)val)));
								e.Graphics.DrawString(name, fo, System.Drawing.Brushes.Black, layoutRectangle, itemFormat);
								e.Graphics.DrawString(number, fo, System.Drawing.Brushes.Black, width - 40 + (40 - e.Graphics.MeasureString(number, fo).Width) / 2f, y);
								y += (int)val;
								if (zuofa != null && !"".Equals(zuofa))
								{
									System.Drawing.Point notePoint = new System.Drawing.Point(0, y);
									System.Drawing.Rectangle noteRectangle = new System.Drawing.Rectangle(notePoint, new Size(width, 50));
									e.Graphics.DrawString("    <" + zuofa + ">", font, System.Drawing.Brushes.Black, noteRectangle, itemFormat);
									y += 20;
								}
								// The rule closes each dish block, so every block ends with its
								// own separator.
								y += 2;
								e.Graphics.DrawLine(pen, 0, y, width, y);
								// The order remark is printed after every dish block, not once.
								// The extra 60 pixels leave space before the next block's shop
								// name.
								string remark = "备注:" + main["remark"] + main["customremark"];
								if (remark.Length > 3)
								{
									remark = this.AutomaticLine(remark, 8, width);
									y += 5;
									System.Drawing.RectangleF remarkRect = new System.Drawing.RectangleF(0f, y, width, e.Graphics.MeasureString(remark, largeFont).Height);
									e.Graphics.DrawString(remark, largeFont, System.Drawing.Brushes.Black, remarkRect, null);
									y += 60;
								}
							}
						}
					}
				}
				// These objects were all created inside the pcontent branch and are released only
				// at its end.
				graphics.Dispose();
				font.Dispose();
				largeFont.Dispose();
				pen.Dispose();
				stringFormat.Dispose();
				fo.Dispose();
			}
		}

		/// <summary>
		/// Only logs the given text with the settlement-ticket prefix; it does no printing.
		/// </summary>
		public void completePrint(string s)
		{
			Console.WriteLine("结款小票的打印:" + s);
		}

		/// <summary>
		/// Draws a fixed sample ticket from literal text for the Windows test path. Only the shop
		/// name comes from state. Its header has three columns: quantity is centred in a 49-pixel
		/// band ending 40 pixels from the right edge, and amount in the last 40 pixels.
		/// </summary>
		private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
		{
			int width = e.PageBounds.Width;
			e.Graphics.Clear(System.Drawing.Color.White);
			Graphics graphics = this.form.CreateGraphics();
			Font font = new Font(new FontFamily("宋体"), 9f, FontStyle.Bold);
			Font largeFont = new Font(new FontFamily("宋体"), 16f, FontStyle.Bold);
			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
			pen.DashStyle = DashStyle.Dash;
			System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat();
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.Alignment = StringAlignment.Center;
			System.Drawing.RectangleF shopnameRect = new System.Drawing.RectangleF(0f, 0f, width, e.Graphics.MeasureString(this.shopname, font).Height);
			e.Graphics.DrawString(this.shopname, font, System.Drawing.Brushes.Black, shopnameRect, stringFormat);
			System.Drawing.RectangleF tablenameRect = new System.Drawing.RectangleF(0f, 35f, width, e.Graphics.MeasureString("桌号：1号桌", largeFont).Height);
			e.Graphics.DrawString("桌号：1号桌", largeFont, System.Drawing.Brushes.Black, tablenameRect, stringFormat);
			e.Graphics.DrawString("订单编号", font, System.Drawing.Brushes.Black, 0f, 70f);
			e.Graphics.DrawString("201603221452", font, System.Drawing.Brushes.Black, (float)width - e.Graphics.MeasureString("201603221452", font).Width, 70f);
			e.Graphics.DrawString("点餐时间", font, System.Drawing.Brushes.Black, 0f, 85f);
			e.Graphics.DrawString("2016-03-22 14:52", font, System.Drawing.Brushes.Black, (float)width - e.Graphics.MeasureString("2016-03-22 14:52", font).Width, 85f);
			e.Graphics.DrawLine(pen, 0, 105, width, 105);
			e.Graphics.DrawString("项目", font, System.Drawing.Brushes.Black, 0f, 110f);
			e.Graphics.DrawString("数量", font, System.Drawing.Brushes.Black, (float)(width - 89) + ((float)49 - e.Graphics.MeasureString("数量", font).Width) / 2f, 110f);
			e.Graphics.DrawString("金额", font, System.Drawing.Brushes.Black, (float)(width - 40) + ((float)40 - e.Graphics.MeasureString("金额", font).Width) / 2f, 110f);
			e.Graphics.DrawLine(pen, 0, 130, width, 130);
			// The sample has no dish rows, so the total line follows directly after a rule at y =
			// 135.
			int y = 135;
			e.Graphics.DrawLine(pen, 0, y, width, y);
			e.Graphics.DrawString("总金额", font, System.Drawing.Brushes.Black, 0f, y + 5);
			e.Graphics.DrawString("25.5", font, System.Drawing.Brushes.Black, width - e.Graphics.MeasureString("25.5", font).Width, y + 5);
		}

		/// <summary>
		/// Sends a test ticket to the named printer. Any exception on any path is caught at the end
		/// and shown on the form with the printer name.
		/// </summary>
		public void print(string printname)
		{
			try
			{
				Console.WriteLine("档口小票的打印:" + printname);
				// Routing is decided by the first match in this order: "ip", "COM", "USB\VID",
				// "LPT", and otherwise a Windows printer. The checks are case-sensitive; "ip" must
				// start the name, the others match anywhere in it.
				int ipIndex = printname.IndexOf("ip");
				int comIndex = printname.IndexOf("COM");
				int usbIndex = printname.IndexOf("USB\\VID");
				int lptIndex = printname.IndexOf("LPT");
				if (ipIndex == 0)
				{
					BeiYangOPOS beiYangOPOS = new BeiYangOPOS();
					// The two-character "ip" prefix is removed, and the rest of the name is passed
					// as the network target, so "ipHOST" opens "HOST".
					printname = printname.Substring(ipIndex + 2);
					// The open is tried twice. Only after the second failure is the message shown
					// and the content requeued.
					if (!beiYangOPOS.OpenNetPort(printname))
					{
						Console.WriteLine($"初始化{printname}的打印机参数失败。请检测打印机配置");
						if (!beiYangOPOS.OpenNetPort(printname))
						{
							string msg = $"初始化{printname}的打印机参数失败。请检测打印机配置";
							Console.WriteLine(msg);
							this.form.showmsg(msg);
							// The "ip" prefix is put back so a later retry of this queue item
							// takes the network path again.
							this.pcontent["printname"] = "ip" + printname;
							this.pcontent["shopname"] = this.shopname;
							Pqitem item = default(Pqitem);
							item.priority = 1;
							item.pcontent = this.pcontent;
							MainForm.printqueue.Enqueue(item);
							return;
						}
					}
					byte status;
					// Unlike getNetStatus, every set bit among 16, 2, 4, 32, 64 and 128 adds its
					// own message here. Any one of them requeues the content, closes the port and
					// skips printing.
					BeiYangOPOS.POS_NETQueryStatus(printname, out status);
					System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
					if ((status & 16) == 16)
					{
						stringBuilder.AppendLine("打印机出错！");
					}
					if ((status & 2) == 2)
					{
						stringBuilder.AppendLine("打印机脱机！");
					}
					if ((status & 4) == 4)
					{
						stringBuilder.AppendLine("上盖打开！");
					}
					if ((status & 32) == 32)
					{
						stringBuilder.AppendLine("切刀出错！");
					}
					if ((status & 64) == 64)
					{
						stringBuilder.AppendLine("纸将尽！");
					}
					if ((status & 128) == 128)
					{
						stringBuilder.AppendLine("缺纸！");
					}
					if (stringBuilder.Length > 0)
					{
						Console.WriteLine("Error: {0}", $"{printname}的打印机处于非正常状态：{stringBuilder.ToString()}。请检测打印机配置。");
						this.pcontent["printname"] = "ip" + printname;
						this.pcontent["shopname"] = this.shopname;
						Pqitem item = default(Pqitem);
						item.priority = 1;
						item.pcontent = this.pcontent;
						MainForm.printqueue.Enqueue(item);
						beiYangOPOS.ClosePrinterPort();
						return;
					}
					// The finally block closes the port even when testPrint throws on a failed
					// status check. The exception then reaches the outer catch and is shown.
					try
					{
						this.testPrint(printname);
					}
					finally
					{
						beiYangOPOS.ClosePrinterPort();
					}
				}
				else
				{
					if (comIndex >= 0)
					{
						ComBeiYangOPOS comBeiYangOPOS = new ComBeiYangOPOS();
						SerialPort serialPort = new SerialPort();
						// Serial names take the form "port#baud". "COM3#9600" opens COM3 at 9600
						// baud, and a name with no "#" uses 19200. A non-numeric baud makes
						// int.Parse throw into the outer catch.
						string[] parts = printname.Split('#');
						int baudRate = 19200;
						if (parts.Count<string>() > 1)
						{
							baudRate = int.Parse(parts[1]);
						}
						serialPort.BaudRate = baudRate;
						serialPort.PortName = parts[0];
						serialPort.DataBits = 8;
						// On a failed open, the name is requeued unchanged, since "COM" anywhere
						// in it routes back here. The port is closed only after testComPrint
						// returns normally.
						if (!comBeiYangOPOS.OpenComPort(ref serialPort))
						{
							string msg = $"初始化{printname}的打印机参数失败。请检测打印机配置";
							Console.WriteLine(msg);
							this.form.showmsg(msg);
							this.pcontent["printname"] = printname;
							this.pcontent["shopname"] = this.shopname;
							Pqitem item = default(Pqitem);
							item.priority = 1;
							item.pcontent = this.pcontent;
							MainForm.printqueue.Enqueue(item);
						}
						else
						{
							this.testComPrint(printname);
							comBeiYangOPOS.ClosePrinterPort();
						}
					}
					else
					{
						if (usbIndex >= 0)
						{
							// Names containing "USB\VID" and, failing that, "LPT" go to their own
							// helpers; neither path requeues on failure.
							this.testUsbPrint(printname);
						}
						else
						{
							if (lptIndex >= 0)
							{
								this.testlpt(printname);
							}
							else
							{
								// A new PrintDocument is built for each call.
								// StandardPrintController prints without a progress dialog. A
								// null, empty or "default" name keeps the system default printer.
								this.printDocument1 = new PrintDocument();
								StandardPrintController standardPrintController = new StandardPrintController();
								this.printDocument1.PrintController = standardPrintController;
								if (printname != null && !"".Equals(printname) && !"default".Equals(printname))
								{
									this.printDocument1.PrinterSettings.PrinterName = printname;
								}
								this.printDocument1.DocumentName = "test";
								// Handlers run in subscription order, so printDocument1_PageUnit
								// sees each page before the sample ticket is drawn on it.
								this.printDocument1.PrintPage += new PrintPageEventHandler(printDocument1_PageUnit);
								this.printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
								this.printDocument1.Print();
								Thread.Sleep(1000);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.form.showmsg(printname + "打印异常" + ex.Message);
			}
		}

		/// <summary>
		/// Prints a fixed sample ticket through the static network driver calls. It relies on the
		/// port that print opened with OpenNetPort. Text lines are written between POS_StartDoc and
		/// POS_EndDoc, each followed by a line feed.
		/// </summary>
		public void testPrint(string printname)
		{
			uint widthTimes = 1u;
			Console.WriteLine(DateTime.Now.ToString() + "：printstart");
			BeiYangOPOS.POS_StartDoc();
			BeiYangOPOS.POS_SetRightSpacing(0);
			BeiYangOPOS.POS_SetLineSpacing(30u);
			BeiYangOPOS.POS_S_TextOut("菜单 【455】", 0u, widthTimes, 4u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			BeiYangOPOS.POS_S_TextOut("-----------------------------------------", 0u, widthTimes, 2u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			BeiYangOPOS.POS_S_TextOut("厨房:123 送单人:44", 0u, widthTimes, 2u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			BeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, widthTimes, 2u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			// These two lines repeat the table text with the width and following size arguments
			// changed to 2 and 1, so one test shows several text sizes.
			BeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, 2u, 2u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			BeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, 1u, 1u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			BeiYangOPOS.POS_S_TextOut("-----------------------", 0u, widthTimes, 2u, BeiYangOPOS.POS_FONT_TYPE_STANDARD, BeiYangOPOS.POS_FONT_STYLE_NORMAL);
			BeiYangOPOS.POS_FeedLine();
			Console.WriteLine(DateTime.Now.ToString() + "：printend1");
			// The two-second wait comes before the status query. A bad status throws before the
			// cut, so POS_EndDoc is not reached on that path.
			Thread.Sleep(2000);
			if (!this.getNetStatus(printname))
			{
				throw new Exception("打印机状态错误");
			}
			IntPtr cutResult = BeiYangOPOS.POS_CutPaper(1u, 20u);
			BeiYangOPOS.POS_EndDoc();
			Console.WriteLine(DateTime.Now.ToString() + "：printend" + cutResult.ToString());
		}

		/// <summary>
		/// Queries the network printer status and returns true only when nothing is wrong.
		/// </summary>
		public bool getNetStatus(string printname)
		{
			byte b = 0;
			int ret = BeiYangOPOS.POS_NETQueryStatus(printname, out b);
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			Console.WriteLine(string.Concat(new object[]
			{
				"进入打印  ",
				b,
				":",
				ret
			}));
			// A zero status byte or a return code of 1002 counts as offline. Otherwise only the
			// first set bit, checked in the order 16, 2, 4, 32, 64, 128, is recorded. So a byte
			// with 16 and 2 both set reports only the printer-error message; either way the result
			// is false.
			if (b == 0 || ret == 1002)
			{
				stringBuilder.AppendLine("打印机脱机！");
			}
			else
			{
				if ((b & 16) == 16)
				{
					stringBuilder.AppendLine("打印机出错！");
				}
				else
				{
					if ((b & 2) == 2)
					{
						stringBuilder.AppendLine("打印机脱机！");
					}
					else
					{
						if ((b & 4) == 4)
						{
							stringBuilder.AppendLine("上盖打开！");
						}
						else
						{
							if ((b & 32) == 32)
							{
								stringBuilder.AppendLine("切刀出错！");
							}
							else
							{
								if ((b & 64) == 64)
								{
									stringBuilder.AppendLine("纸将尽！");
								}
								else
								{
									if ((b & 128) == 128)
									{
										stringBuilder.AppendLine("缺纸！");
									}
								}
							}
						}
					}
				}
			}
			bool result;
			if (stringBuilder.Length > 0)
			{
				Console.WriteLine("sb.Length" + stringBuilder);
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Sends the same sample text as testPrint through the serial driver calls. It relies on
		/// the port opened by OpenComPort in print. It has no start or end document calls and no
		/// status check: it waits one second and then cuts.
		/// </summary>
		public void testComPrint(string printname)
		{
			uint widthTimes = 1u;
			ComBeiYangOPOS.POS_SetRightSpacing(0);
			ComBeiYangOPOS.POS_SetLineSpacing(30u);
			ComBeiYangOPOS.POS_S_TextOut("菜单 【455】", 0u, widthTimes, 4u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("-----------------------------------------", 0u, widthTimes, 2u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("厨房:123 送单人:44", 0u, widthTimes, 2u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, widthTimes, 2u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, 2u, 2u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("桌台:1 @ 菜类：5454", 0u, 1u, 1u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			ComBeiYangOPOS.POS_S_TextOut("-----------------------", 0u, widthTimes, 2u, ComBeiYangOPOS.POS_FONT_TYPE_STANDARD, ComBeiYangOPOS.POS_FONT_STYLE_NORMAL);
			ComBeiYangOPOS.POS_FeedLine();
			Thread.Sleep(1000);
			ComBeiYangOPOS.POS_CutPaper(1u, 20u);
		}
	}
}
