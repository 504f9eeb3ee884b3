using System;
using System.IO;
using ZendeVik.Util;
using ZendeVik.View;
using Xamarin.Forms;

namespace ZendeVik
{
    public class App : Application
    {
        public static SQLiteDatabase Database { get; private set; }

        public App()
        {
            Database = new SQLiteDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ZendeVik.db3"));

            MainPage = new Login();
        }
    }
}
