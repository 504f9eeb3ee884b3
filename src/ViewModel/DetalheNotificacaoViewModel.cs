/*
 * Backs a notification detail screen. After confirmation it deletes the notification from the
 * local database and pops back. It can also clear the stored open-notification marker and go to
 * the unit the notification belongs to.
 */
using System;
using Xamarin.Forms;
using ZendeVik.Util;
using ZendeVik.View;
using ZendeVik.Model;
using ZendeVik.Enum;
using Acr.UserDialogs;

namespace ZendeVik.ViewModel
{
    class DetalheNotificacaoViewModel : ViewModelBase
	{
		public Notificacao Notificacao
		{
			get { return GetValue<Notificacao>("Notificacao"); }
			set { SetValue(value, "Notificacao"); }
		}

		private Page Page;		

		public DetalheNotificacaoViewModel(Page page, Notificacao notificacao) : base(page)
		{
			Page = page;
			Notificacao = notificacao;
		}

		public Command ExcluirCommand
		{
			get
			{
				return new Command(async () =>
				{
					var b = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
					{
						Title = "Excluir",
						Message = "Você tem certeja que deseja excluir esta notificação?",
						OkText = "Sim",
						CancelText = "Não"
					});
					// The database row is deleted before the page is popped, and the toast shows
					// only after navigation finishes; answering "Não" leaves everything unchanged.
					if (b)
					{
						App.Database.ExcluirNotificacao(Notificacao.Id);
						await Navigation.PopAsync();
						UserDialogs.Instance.Toast("Notificação excluída com sucesso!");
					}
				});
			}
		}

		public Command IrParaNivelCommand
		{
			get
			{
				return new Command(async () =>
				{
					// The stored "notificacao_aberta" property is awaited away before navigating,
					// then a Unidade level is built from the notification's IdUnidade, with an
					// empty name and a null last argument.
					await App.Database.ExcluirPropriedade("notificacao_aberta");
					Nivel nivel = new Nivel(NivelEnum.Unidade, Notificacao.IdUnidade, "", null);
					IrParaNivel(nivel);
				});
			}
		}
	}
}
