using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Milalin;
using Milalin.dao;
using MilaLin.dao;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintClient.Tests
{
    /// <summary>
    /// One running program for all tests: a temporary database and folder for the port files,
    /// and the main window on its own UI thread, with its intake timer and queue thread.
    /// </summary>
    public static class TestHost
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "printclient-tests-" + Process.GetCurrentProcess().Id);

        private static MainForm form;

        private static int key = 40000;

        public static MainForm Form
        {
            get
            {
                lock (Dir)
                {
                    if (form == null)
                    {
                        Start();
                    }
                    return form;
                }
            }
        }

        static TestHost()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("POS_PORT_DIR", Dir);
            BaseDao.dbpath = "Data Source=" + Path.Combine(Dir, "print.db") + ";";
            BaseDao.createSchema();
        }

        /// <summary>
        /// Points the helper at the test database, for statements the tests run themselves.
        /// </summary>
        public static void Init()
        {
            Milalin.util.SQLiteHelper.ConnectionString = BaseDao.dbpath;
        }

        private static void Start()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                form.Load += (s, e) => ready.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ready.WaitOne(60000), "main window did not open");
        }

        /// <summary>
        /// A configured and enabled printer, with the options as setndprint takes them.
        /// </summary>
        public static void AddPrinter(string name, string psize = "58", string fontsize = "0", string isprintjiedan = "0", string isprintxiadan = "0", string ismaidanprint = "0", string isprintexcep = "1", string isprintcuicai = "1")
        {
            PrintDao dao = new PrintDao();
            dao.addPrint(new Dictionary<string, string> { { "name", name }, { "shopid", "1" }, { "pstatus", "1" }, { "psize", psize }, { "pbites", "19200" } });
            dao.setPrint(name, 1);
            dao.setndprint("0", "1", name, fontsize, isprintjiedan, isprintxiadan, ismaidanprint, isprintexcep, isprintcuicai);
        }

        public static void RemovePrinter(string name)
        {
            Init();
            Milalin.util.SQLiteHelper.ExecuteNonQuery("delete from dd_printers where printername=?", new object[] { name });
        }

        /// <summary>
        /// Queues a job as the server does: a dd_printerQueue row with status 0.
        /// </summary>
        public static string Queue(string printer, int ptype, object content)
        {
            var _ = Form;
            string cfmainkey = Interlocked.Increment(ref key).ToString();
            new PrintDao().addPrintQueue(printer, JsonConvert.SerializeObject(content), cfmainkey, ptype);
            return cfmainkey;
        }

        public static string[] Messages()
        {
            ListBox list = Form.Controls.OfType<ListBox>().First();
            return (string[])Form.Invoke(new Func<string[]>(() => list.Items.Cast<object>().Select(o => o.ToString()).ToArray()));
        }

        public static bool WaitFor(Func<bool> done, int seconds = 30)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                if (done())
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return done();
        }

        /// <summary>
        /// How many of this process's file descriptors are open on the given file.
        /// </summary>
        public static int OpenHandles(string path)
        {
            Process find = Process.Start(new ProcessStartInfo("find", "/proc/" + Process.GetCurrentProcess().Id + "/fd -lname " + path) { UseShellExecute = false, RedirectStandardOutput = true });
            string links = find.StandardOutput.ReadToEnd();
            find.WaitForExit();
            return links.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Text of a printer file (ESC/POS bytes), read as the given encoding.
        /// </summary>
        public static string Read(string path, string encoding = "utf-8")
        {
            if (!File.Exists(path))
            {
                return "";
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(fs, System.Text.Encoding.GetEncoding(encoding)))
            {
                return r.ReadToEnd();
            }
        }

        /// <summary>
        /// Starts the network printer stand-in on address:9100, answering status queries with
        /// the given byte; what it receives is appended to the returned file. Kill it when done.
        /// </summary>
        public static Process NetPrinter(string address, out string file, string status = "0x01")
        {
            file = Path.Combine(Dir, "net-" + address + ".out");
            Process p = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs", "netprinter"), address + " " + file + " " + status) { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadLine();
            return p;
        }

        /// <summary>
        /// Text of the PDFs that the CUPS queue PDF wrote since the given time (pdftotext).
        /// </summary>
        public static string PdfText(DateTime since)
        {
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");
            if (!Directory.Exists(dir))
            {
                return "";
            }
            return string.Concat(new DirectoryInfo(dir).GetFiles("*.pdf").Where(f => f.LastWriteTimeUtc >= since.ToUniversalTime()).Select(f =>
            {
                Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + f.FullName + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }));
        }

        /// <summary>
        /// The repository's folder, for the stand-ins built under stubs/.
        /// </summary>
        public static string Root
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(d, "stubs")))
                {
                    d = Path.GetDirectoryName(d.TrimEnd('/'));
                }
                return d;
            }
        }
    }
}
