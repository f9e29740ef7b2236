/*
 * Creates the database tables before the form is built, since its timer starts reading the print
 * queue right away.
 */
using System;
using System.Windows.Forms;
using Milalin.dao;

namespace Milalin
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            BaseDao.createSchema();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
