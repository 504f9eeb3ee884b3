/*
 * Shows the notifications stored in the local database and lets the user delete them all or open
 * one. The list is reloaded from App.Database each time the view appears and again after deletion.
 * Opening a notification marks it read and pushes its detail page.
 */
using Acr.UserDialogs;
using ZendeVik.Model;
using ZendeVik.Util;
using ZendeVik.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    public class NotificacoesViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so that ViewIsAppearing can set the page title.
        /// </summary>
        private Page Page { get; set; }

        public ObservableCollection<Notificacao> Notificacoes { get; set; }

        public NotificacoesViewModel(Page page) : base(page)
        {
            Page = page;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            List<Notificacao> notificacoes = await App.Database.BuscaNotificacoes();
            // A new collection instance is assigned each time, and the auto-property setter does
            // not notify. The change is therefore raised by hand so the binding picks it up.
            Notificacoes = new ObservableCollection<Notificacao>(notificacoes);
            OnPropertyChanged("Notificacoes");

            Page.Title = "Notificações";

            // On iOS the "notificacao_aberta" property is deleted whenever this list is shown.
            if (Device.RuntimePlatform == "iOS")
            {
                await App.Database.ExcluirPropriedade("notificacao_aberta");
            }
        }

		public Command ExcluirCommand
        {
			get
			{
                return new Command(async () =>
                {
                    bool result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Title = "Excluir",
                        Message = "Você tem certeja que deseja excluir as notificações?",
                        OkText = "Sim",
                        CancelText = "Não"
                    });

                    if (result)
                    {
                        // After confirmation the list is reloaded from the database rather than
                        // cleared in memory.
                        App.Database.ExcluirNotificacoes();

                        List<Notificacao> notificacoes = await App.Database.BuscaNotificacoes();
                        Notificacoes = new ObservableCollection<Notificacao>(notificacoes);
                        OnPropertyChanged("Notificacoes");

                        UserDialogs.Instance.Toast("Notificações excluídas com sucesso!");
                    }
                });
			}
		}

        public void SelecionarNotificacao(Notificacao notificacao)
        {
            // Taps too close to the last accepted one are ignored. Otherwise the notification is
            // marked read and its detail page is pushed.
            if (Utilidades.ValidaUltimoToque())
            {
                Utilidades.LastTouch = DateTime.Now;

                App.Database.MarcarNotificacaoLida(notificacao.Id);
                Navigation.PushAsync(new DetalheNotificacao(notificacao));
            }
        }
    }
}
