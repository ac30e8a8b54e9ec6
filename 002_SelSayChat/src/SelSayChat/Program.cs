/*
 * Builds the settings from the config file with command-line overrides and stores the user's
 * identity and Enter-key choice in Tools. It then logs the transport connection on and runs QCMain
 * as the application's message loop. When Start returns null, Main returns without showing any
 * window.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using ESFramework.Passive;
using ESPlus.Application.Basic;
using RoomService;
using SelfTol;
using USqlist;

namespace SelSayChat
{
    /// <summary>
    /// 启动：读取设置（配置文件，命令行的key=value优先），登录聊天服务器，打开房间主窗口.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // A copy, so the overrides below don't change ConfigurationManager.AppSettings.
            NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);
            foreach (string arg in args)
            {
                // Splits at the first '=': "ServerPort=8000" sets ServerPort to "8000", and
                // "a=b=c" sets a to "b=c".
                int split = arg.IndexOf('=');
                settings[arg.Substring(0, split)] = arg.Substring(split + 1);
            }
            Application.EnableVisualStyles();
            QCMain main = Start(settings);
            if (main != null)
            {
                Application.Run(main);
            }
        }

        /// <summary>
        /// 登录并建好主窗口；连不上服务器或登录失败时提示并返回null.
        /// </summary>
        internal static QCMain Start(NameValueCollection settings)
        {
            Tools.User_ID = settings["UserID"];
            Tools.USER_NAME = settings["UserName"];
            Tools.Role = int.Parse(settings["Role"]);
            // After environment variables are expanded, a relative path is placed under the temp
            // folder; Path.Combine keeps an absolute path as given.
            Costom.StaticTool.UserSerLis = new RoomServiceClient(Path.Combine(Path.GetTempPath(), Environment.ExpandEnvironmentVariables(settings["RoomServiceStore"])));

            SQLiteDBHelper sqliteHelper = new SQLiteDBHelper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelSay_" + Tools.USER_NAME + ".db"));
            using (SQLiteDataReader reader = sqliteHelper.ExecuteReader("select _IfEnter from _User where _Id=1", null))
            {
                // Enter sends when the user row is missing or _IfEnter is 1; any other stored
                // value makes Ctrl+Enter send.
                Tools.IFENTER = !reader.Read() || Convert.ToInt32(reader.GetValue(0)) == 1;
            }

            TransportConnection engine = new TransportConnection();
            string failure;
            try
            {
                LogonResult result = engine.Initialize(Tools.USER_NAME, settings["Password"], settings["ServerIP"], int.Parse(settings["ServerPort"]));
                // Any result other than Succeed becomes the failure text. Only SocketException is
                // caught; other exceptions propagate.
                failure = result == LogonResult.Succeed ? null : result.ToString();
            }
            catch (SocketException ex)
            {
                failure = ex.Message;
            }
            if (failure != null)
            {
                MessageBox.Show("登录失败：" + failure);
                engine.Dispose();
                return null;
            }
            return new QCMain(engine, sqliteHelper, settings["RoomID"], settings["RoomOwner"], settings["RoomType"]);
        }
    }
}
