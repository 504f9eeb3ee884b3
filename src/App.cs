/*
 * Opens the app's SQLite database in the local application-data folder, creating the folder if it
 * is missing. It subscribes to OneSignal so each received or opened push is stored once as a
 * Notificacao for the current "usuario", then shows the Login page. An opened push also has its id
 * kept as the "notificacao_aberta" property once the save has run.
 */
using System;
using System.IO;
using Com.OneSignal;
using ZendeVik.Model;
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

            OneSignal.Current.NotificationReceived += SalvarNotificacao;
            OneSignal.Current.NotificationOpened += (notificacao) =>
            {
                SalvarNotificacao(notificacao);
                Database.SalvarPropriedade(new Propriedade("notificacao_aberta", notificacao.Id));
            };

            MainPage = new Login();
        }

        /// <summary>
        /// A push already stored, as when it is received and then opened, is kept only once.
        /// </summary>
        static void SalvarNotificacao(Notification notificacao)
        {
            if (!Database.ExisteNotificacao(notificacao.Id))
            {
                // The push data must hold "idUnidade" as integer text, and the stored time is
                // local time formatted as day/month/year hours:minutes.
                Database.SalvarNotificacao(new Notificacao(notificacao.Id, Utilidades.GetProp("usuario"), int.Parse(notificacao.Data["idUnidade"]), DateTime.Now.ToString("dd/MM/yyyy HH:mm"), notificacao.Body, false));
            }
        }
    }
}
