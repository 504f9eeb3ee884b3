/*
 * Wraps one SQLite async connection for notifications, key-value properties and cached contact
 * phones, and blocks on most calls so callers get plain results. Notification and phone queries
 * are limited to the user stored under the "usuario" property. Each notification write recounts
 * that user's unread rows and pushes the count to the "QuantidadeNotificacoes" message and the app
 * icon badge, keeping both in step with the table.
 */
using Plugin.Badge;
using ZendeVik.Model;
using ZendeVik.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeVik.Util
{
    public class SQLiteDatabase
    {
        SQLite.SQLiteAsyncConnection database;

        public SQLiteDatabase(string dbPath)
        {
            database = new SQLite.SQLiteAsyncConnection(dbPath);
            // The tables are ensured before the constructor returns, so any method can run right
            // after construction.
            database.CreateTableAsync<Model.Notificacao>().Wait();
            database.CreateTableAsync<Propriedade>().Wait();
            database.CreateTableAsync<TelefoneAgenda>().Wait();
        }

        public Task<List<Model.Notificacao>> BuscaNotificacoes()
        {
            // The task is returned unawaited; the newest rows by IdAuto come first.
            return database.QueryAsync<Model.Notificacao>("SELECT * FROM Notificacao WHERE Usuario = ? ORDER BY IdAuto DESC", Utilidades.GetProp("usuario"));
        }

        public bool ExisteNotificacao(string id)
        {
            // Matches by Id across all users, with no "usuario" filter.
            var task = database.QueryAsync<Model.Notificacao>("SELECT * FROM Notificacao WHERE Id = ?", id);

            task.Wait();
            var result = task.Result;

            if (result.Count > 0)
                return true;

            return false;
        }

        public void SalvarNotificacao(Model.Notificacao item)
        {
            var task = database.InsertAsync(item);

            task.Wait();

            var quantidadeNotificacoes = BuscarQuantidadeNotificacoesNaoLidas();

            // The count string itself is the sender argument, so subscribers must register with
            // sender type string to receive it.
            MessagingCenter.Send(quantidadeNotificacoes.ToString(), "QuantidadeNotificacoes");

            CrossBadge.Current.SetBadge(quantidadeNotificacoes);
        }

        public void ExcluirNotificacoes()
        {
            // Removes the notifications of every user, but the count sent afterwards covers only
            // the current user.
            var task = database.ExecuteAsync("DELETE FROM Notificacao");

            task.Wait();

            var quantidadeNotificacoes = BuscarQuantidadeNotificacoesNaoLidas();

            MessagingCenter.Send(quantidadeNotificacoes.ToString(), "QuantidadeNotificacoes");

            CrossBadge.Current.SetBadge(quantidadeNotificacoes);
        }

        public void ExcluirNotificacao(string id)
        {
            var task = database.ExecuteAsync("DELETE FROM Notificacao WHERE Id = ?", id);

            task.Wait();

            var quantidadeNotificacoes = BuscarQuantidadeNotificacoesNaoLidas();

            MessagingCenter.Send(quantidadeNotificacoes.ToString(), "QuantidadeNotificacoes");

            CrossBadge.Current.SetBadge(quantidadeNotificacoes);
        }

        public void MarcarNotificacaoLida(string id)
        {
            // Lida is written as a bool parameter, and the unread query matches false the same
            // way, so a marked row drops out of the count.
            var task = database.ExecuteAsync("UPDATE Notificacao SET Lida = ? WHERE Id = ?", true, id);

            task.Wait();

            var quantidadeNotificacoes = BuscarQuantidadeNotificacoesNaoLidas();

            MessagingCenter.Send(quantidadeNotificacoes.ToString(), "QuantidadeNotificacoes");

            CrossBadge.Current.SetBadge(quantidadeNotificacoes);
        }

        public int BuscarQuantidadeNotificacoesNaoLidas()
        {
            // Loads the matching rows and counts them in memory; for example, three unread rows
            // for the user give 3.
            var task = database.QueryAsync<Model.Notificacao>("SELECT * FROM Notificacao WHERE Usuario = ? AND Lida = ?", Utilidades.GetProp("usuario"), false);

            task.Wait();
            var result = task.Result;

            return result.Count;
        }

        public void SalvarPropriedade(Propriedade item)
        {
            // Replaces any row with the same primary key, so saving the same key twice leaves one
            // row.
            var task = database.InsertOrReplaceAsync(item);

            task.Wait();
        }

        public string BuscarPropriedade(string chave)
        {
            // When no row matches, an empty string is returned instead of null.
            var task = database.FindAsync<Propriedade>(x => x.Chave.Equals(chave));

            task.Wait();
            var propriedade = task.Result;

            if (propriedade != null)
                return propriedade.Valor;

            return "";
        }

        public Task<int> ExcluirPropriedade(string chave)
        {
            // Unlike the other writes, the task is returned without waiting, so callers must await
            // it to know the row is gone.
            var task = database.ExecuteAsync("DELETE FROM Propriedade WHERE Chave = ?", chave);

            return task;
        }

        public void SalvarTelefoneAgenda(TelefoneAgenda item)
        {
            var task = database.InsertOrReplaceAsync(item);

            task.Wait();
        }

        public Task<List<TelefoneAgenda>> BuscarTelefonesAgenda()
        {
            return database.QueryAsync<TelefoneAgenda>("SELECT * FROM TelefoneAgenda WHERE Usuario = ? ORDER BY Nome", Utilidades.GetProp("usuario"));
        }

        public void ExcluirTelefones()
        {
            // Removes only the current user's cached phones.
            var task = database.ExecuteAsync("DELETE FROM TelefoneAgenda WHERE Usuario = ?", Utilidades.GetProp("usuario"));

            task.Wait();
        }
    }
}
