/*
 * Signs a user in and turns the server's permission list into the level tree that the rest of the
 * app browses. Login runs in one of two ways: from the Entrar command, or automatically from the
 * constructor behind a modal waiting page when a user and password were saved earlier. Both ways
 * fetch a token, save the credentials and send an "acesso" message over the websocket, and the
 * reply goes to MontarArvore. MontarArvore fills the shared Utilidades state (labels, profiles,
 * selected profile, root node, flat node list). It then asks for the root's "situacao" and, on
 * reply, replaces the app's main page with Home. The automatico flag tells MontarArvore which
 * waiting UI to close.
 */
using Acr.UserDialogs;
using Com.OneSignal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeVik.Enum;
using ZendeVik.Model;
using ZendeVik.Service;
using ZendeVik.Util;
using ZendeVik.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    class LoginViewModel : ViewModelBase
    {
		/// <summary>
		/// Filled from the stored "usuario" property at startup and saved again each time a token
		/// is obtained.
		/// </summary>
		public string Usuario
		{
			get { return GetValue<string>();}
			set { SetValue(value); }
		}

		public string Senha
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Automatic sign-in needs both keys to be present. EntrarAutomatico is async void, so the
		/// constructor returns before the sign-in finishes, and any failure shows up only as an
		/// alert inside it.
		/// </summary>
		public LoginViewModel(Page page) : base(page)
		{
			if (Application.Current.Properties.ContainsKey("usuario") && Application.Current.Properties.ContainsKey("senha"))
			{
				Usuario = Application.Current.Properties["usuario"].ToString();
				Senha = Application.Current.Properties["senha"].ToString();

				EntrarAutomatico();
			}
		}

		public Command EntrarCommand
		{
			get
			{
				// Each get builds a new Command. The touch check drops taps that come too soon
				// after the last accepted one, and LastTouch is updated only when a tap passes.
				return new Command(async () =>
				{
                    if (Utilidades.ValidaUltimoToque())
                    {
                        Utilidades.LastTouch = DateTime.Now;

                        try
                        {
                            UserDialogs.Instance.ShowLoading("Por favor, aguarde...");

                            // Null and empty values are rejected. The loading dialog is hidden
                            // before the alert is shown.
                            if (Usuario == null || Senha == null || Usuario.Equals("") || Senha.Equals(""))
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.Alert(new AlertConfig
                                {
                                    Title = "Erro",
                                    Message = "Usuário e senha são obrigatórios.",
                                    OkText = "Fechar"
                                });
                                return;
                            }

                            // An empty token is treated as invalid credentials. Exceptions fall to
                            // the catch blocks below.
                            string token = await ServiceWS.BuscaToken(Usuario, Senha);

                            if (!token.Equals(""))
                            {
                                // The token, user and password are stored before the "acesso"
                                // message is sent. The reply's JSON string goes to MontarArvore
                                // with automatico false, and no fourth callback is passed.
                                Utilidades.AdicionaPropriedade("token", token);
                                Utilidades.AdicionaPropriedade("usuario", Usuario);
                                Utilidades.AdicionaPropriedade("senha", Senha);
                                Utilidades.AddProp("usuario", Usuario);

                                await MensagemWebsocket(new JObject(new JProperty("tipo", "acesso")), null, async (result) =>
                                {
                                    await MontarArvore(result, false);
                                }, null);
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.Alert(new AlertConfig
                                {
                                    Title = "Erro",
                                    Message = "Usuário e/ou senha inválidos.",
                                    OkText = "Fechar"
                                });
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // An UnauthorizedAccessException shows its own message, while any
                            // other exception gets the generic connection message.
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "Erro",
                                Message = ex.Message,
                                OkText = "Fechar"
                            });
                            return;
                        }
                        catch(Exception)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert(new AlertConfig
                            {
                                Title = "",
                                Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
                                OkText = "Fechar"
                            });
                            return;
                        }
                    }					
				});
			}
		}

		/// <summary>
		/// Follows the same flow as EntrarCommand, but behind a pushed Aguarde modal instead of the
		/// loading dialog. Every early exit pops that modal before alerting, and the fourth
		/// callback given to MensagemWebsocket pops it too.
		/// </summary>
		private async void EntrarAutomatico()
		{
			try
			{
				await Navigation.PushModalAsync(new Aguarde());

				if (Usuario == null || Senha == null || Usuario.Equals("") || Senha.Equals(""))
				{
					await Navigation.PopModalAsync();
					UserDialogs.Instance.Alert(new AlertConfig
					{
						Title = "Erro",
						Message = "Usuário e senha são obrigatórios.",
						OkText = "Fechar"
					});
					return;
				}

				string token = await ServiceWS.BuscaToken(Usuario, Senha);

				if (!token.Equals(""))
				{
					Utilidades.AdicionaPropriedade("token", token);
					Utilidades.AdicionaPropriedade("usuario", Usuario);
					Utilidades.AdicionaPropriedade("senha", Senha);
					Utilidades.AddProp("usuario", Usuario);

					await MensagemWebsocket(new JObject(new JProperty("tipo", "acesso")), null, async (result) =>
					{
						// Passing true makes MontarArvore pop the Aguarde modal instead of hiding
						// a loading dialog.
						await MontarArvore(result, true);
					}, async (result) => {
						await Navigation.PopModalAsync();
					});
				}
				else
				{
					await Navigation.PopModalAsync();
					UserDialogs.Instance.Alert(new AlertConfig
					{
						Title = "Erro",
						Message = "Usuário e/ou senha inválidos.",
						OkText = "Fechar"
					});
				}
			}
			catch (Exception)
			{
				await Navigation.PopModalAsync();
				UserDialogs.Instance.Alert(new AlertConfig
				{
					Title = "Erro",
					Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
					OkText = "Fechar"
				});
				return;
			}
		}

		/// <summary>
		/// Parses the "acesso" reply and returns an empty string on every path. Success and failure
		/// are reported only through shared state, navigation and alerts.
		/// </summary>
		public async Task<string> MontarArvore(string result, bool automatico)
		{
			try
			{
				// A reply without Response throws a NullReferenceException on the next line, which
				// ends in the catch block.
				Acesso acesso = JsonConvert.DeserializeObject<Acesso>(result);
				Utilidades.LabelsNiveis = acesso.Response.Labels;
				// Indicator labels keep their previous value when the reply has none.
				if(acesso.Response.LabelsIndicadores != null)
				{
					Utilidades.LabelsIndicadores = acesso.Response.LabelsIndicadores;
				}
				Utilidades.Perfis = acesso.Response.Perfis;
                // The selected profile and its settings are cleared first, so they stay null when
                // no profile is chosen below.
                Utilidades.Perfil = null;
				Utilidades.Parametros = null;
                Utilidades.Filtro = null;
                Utilidades.Selecionados = null;

				if (Utilidades.Perfis != null && Utilidades.Perfis.Count > 0)
				{
					// A stored idPerfil selects the matching profile. If that profile is no longer
					// in the list, the stored id is removed and no profile is selected. With no
					// stored id, the first profile is chosen and remembered, and LimparInformacoes
					// runs. Example: stored 7 with profiles 3 and 5 gives id removed and Perfil
					// null.
					object idPerfil = Utilidades.BuscaPropriedade("idPerfil");
					if(idPerfil != null)
					{
						// The (int) cast unboxes, so the stored value must be a boxed int.
						AcessoPerfil perfilSelecionado = Utilidades.Perfis.Find(x => x.Id == (int)idPerfil);
						if (perfilSelecionado != null)
						{
                            Utilidades.Perfil = perfilSelecionado;
							Utilidades.Parametros = perfilSelecionado.Parametros;
                            Utilidades.Filtro = perfilSelecionado.Filtro;
                            Utilidades.Selecionados = perfilSelecionado.Selecionados;
						}
						else
						{
							Utilidades.RemovePropriedade("idPerfil");
						}
					}
					else
					{
						Utilidades.AdicionaPropriedade("idPerfil", Utilidades.Perfis[0].Id);
                        Utilidades.Perfil = Utilidades.Perfis[0];
						Utilidades.Parametros = Utilidades.Perfis[0].Parametros;
                        Utilidades.Filtro = Utilidades.Perfis[0].Filtro;
                        Utilidades.Selecionados = Utilidades.Perfis[0].Selecionados;
						Utilidades.LimparInformacoes();
					}
				}

				// Each key is removed before Add, because Add on the properties dictionary throws
				// when the key already exists.
				if (Application.Current.Properties.ContainsKey("idUsuario"))
				{
					Application.Current.Properties.Remove("idUsuario");
				}

				if (Application.Current.Properties.ContainsKey("nomeUsuario"))
				{
					Application.Current.Properties.Remove("nomeUsuario");
				}

				Application.Current.Properties.Add("idUsuario", acesso.Response.Id.ToString());
				Application.Current.Properties.Add("nomeUsuario", acesso.Response.Nome.ToString());

				// There is one list per level. A company permission is kept as a single node, the
				// last one seen. Without one, the placeholder company node has an empty type and
				// name.
				List<Nivel> secoes = new List<Nivel>();
				List<Nivel> unidades = new List<Nivel>();
				List<Nivel> cidades = new List<Nivel>();
				List<Nivel> regionais = new List<Nivel>();
				List<Nivel> estados = new List<Nivel>();
				List<Nivel> regioes = new List<Nivel>();
				List<Nivel> paises = new List<Nivel>();
				Nivel empresa = new Nivel("", null, "", null);

				// Each permission becomes a new Nivel in its level's list. Permissions of any
				// other type are ignored.
				foreach (AcessoPermissao p in acesso.Response.Permissoes)
				{
					if (p.Tipo == NivelEnum.Secao)
					{
						secoes.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Unidade)
					{
						unidades.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Cidade)
					{
						cidades.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Regional)
					{
						regionais.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Estado)
					{
						estados.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Regiao)
					{
						regioes.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Pais)
					{
						paises.Add(new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai));
					}

					if (p.Tipo == NivelEnum.Empresa)
					{
						empresa = new Nivel(p.Tipo, p.Id, p.Nome, p.IdPai);
					}
				}


				// Starts at the company, so a user with no level below it still gets a root.
				string tipo = NivelEnum.Empresa;

				// Each level is linked to its parent in the level above by IdPai. Every loop that
				// has items overwrites tipo, and the loops run from bottom to top, so tipo ends as
				// the highest level present. Example: sections and units only gives Unidade. A
				// node whose parent is not among the permissions gets Pai = empresa but is not
				// added to empresa.Filhos.
				foreach (Nivel secao in secoes)
				{
					tipo = NivelEnum.Secao;
					Nivel pai = unidades.Find(x => x.Id == secao.IdPai);
					if(pai != null)
					{
						// Filhos is created when the first child is added.
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(secao);
						secao.Pai = pai;
					}
					else
					{
						secao.Pai = empresa;
					}				
				}

				foreach (Nivel unidade in unidades)
				{
					tipo = NivelEnum.Unidade;
					Nivel pai = cidades.Find(x => x.Id == unidade.IdPai);
					if (pai != null)
					{
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(unidade);
						unidade.Pai = pai;
					}
					else
					{
						unidade.Pai = empresa;
					}
				}

				foreach (Nivel cidade in cidades)
				{
					tipo = NivelEnum.Cidade;
					Nivel pai = regionais.Find(x => x.Id == cidade.IdPai);
					if (pai != null)
					{
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(cidade);
						cidade.Pai = pai;
					}
					else
					{
						cidade.Pai = empresa;
					}
				}

				foreach (Nivel regional in regionais)
				{
					tipo = NivelEnum.Regional;
					Nivel pai = estados.Find(x => x.Id == regional.IdPai);
					if (pai != null)
					{
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(regional);
						regional.Pai = pai;
					}
					else
					{
						regional.Pai = empresa;
					}
				}

				foreach (Nivel estado in estados)
				{
					tipo = NivelEnum.Estado;
					Nivel pai = regioes.Find(x => x.Id == estado.IdPai);
					if (pai != null)
					{
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(estado);
						estado.Pai = pai;
					}
					else
					{
						estado.Pai = empresa;
					}
				}

				foreach(Nivel regiao in regioes)
				{
					tipo = NivelEnum.Regiao;
					Nivel pai = paises.Find(x => x.Id == regiao.IdPai);
					if (pai != null)
					{
						pai.Filhos = pai.Filhos == null ? new List<Nivel>() : pai.Filhos;
						pai.Filhos.Add(regiao);
						regiao.Pai = pai;
					}
					else
					{
						regiao.Pai = empresa;
					}
				}

				// Countries are the only level added directly to the company's Filhos.
				foreach(Nivel pais in paises)
				{
					tipo = NivelEnum.Pais;
					empresa.Filhos = empresa.Filhos == null ? new List<Nivel>() : empresa.Filhos;
					empresa.Filhos.Add(pais);
					pais.Pai = empresa;
				}

				// Choosing the root: a single node at the top level becomes the root itself.
				// Several nodes become the Filhos of a new unnamed node of the next level up when
				// they all share one IdPai, or of the company node otherwise. Example: three
				// regions with IdPai 4 give a new Pais node with Id 4 and those regions as Filhos.
				if (tipo.Equals(NivelEnum.Empresa))
				{
					Utilidades.NivelRoot = empresa;
				}
				else if (tipo.Equals(NivelEnum.Pais))
				{
					if(paises.Count > 1)
					{
						if (VerificaPaisIguais(paises))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Empresa, paises[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						
						// Filhos is set to the list object itself, replacing any earlier children
						// of that node.
						Utilidades.NivelRoot.Filhos = paises;
					}
					else
					{
						Utilidades.NivelRoot = paises[0];
					}					
				}
				else if (tipo.Equals(NivelEnum.Regiao))
				{
					if (regioes.Count > 1)
					{
						if (VerificaPaisIguais(regioes))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Pais, regioes[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = regioes;
					}
					else
					{
						Utilidades.NivelRoot = regioes[0];
					}
				}
				else if (tipo.Equals(NivelEnum.Estado))
				{
					if (estados.Count > 1)
					{
						if (VerificaPaisIguais(estados))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Regiao, estados[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = estados;
					}
					else
					{
						Utilidades.NivelRoot = estados[0];
					}
				}
				else if (tipo.Equals(NivelEnum.Regional))
				{
					if (regionais.Count > 1)
					{
						if (VerificaPaisIguais(regionais))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Estado, regionais[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = regionais;
					}
					else
					{
						Utilidades.NivelRoot = regionais[0];
					}
				}
				else if (tipo.Equals(NivelEnum.Cidade))
				{
					if (cidades.Count > 1)
					{
						if (VerificaPaisIguais(cidades))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Regional, cidades[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = cidades;
					}
					else
					{
						Utilidades.NivelRoot = cidades[0];
					}
				}
				else if (tipo.Equals(NivelEnum.Unidade))
				{
					if (unidades.Count > 1)
					{
						if (VerificaPaisIguais(unidades))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Cidade, unidades[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = unidades;
					}
					else
					{
						Utilidades.NivelRoot = unidades[0];
					}					
				}
				else if (tipo.Equals(NivelEnum.Secao))
				{
					if (secoes.Count > 1)
					{
						if (VerificaPaisIguais(secoes))
						{
							Utilidades.NivelRoot = new Nivel(NivelEnum.Unidade, secoes[0].IdPai, "", null);
						}
						else
						{
							Utilidades.NivelRoot = empresa;
						}
						Utilidades.NivelRoot.Filhos = secoes;
					}
					else
					{
						Utilidades.NivelRoot = secoes[0];
					}
				}

                // Acts only when a profile filter was set above. It runs before ListaNos is built.
                RemoveNosDesabilitados(Utilidades.NivelRoot);

				// Only levels below the company count, so a company permission alone leads to the
				// no-permissions alert.
				if (secoes.Count == 0 && unidades.Count == 0 && cidades.Count == 0 && regionais.Count == 0 && estados.Count == 0 && regioes.Count == 0 && paises.Count == 0)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// The automatic entry's waiting page is closed, as on the other ways out.
						if (automatico)
						{
							Navigation.PopModalAsync();
						}

						UserDialogs.Instance.Alert(new AlertConfig
						{
							Title = "Erro",
							Message = "Você não tem permissões cadastradas para acessar o aplicativo.",
							OkText = "Fechar"
						});
					});
				}
				else
				{					
					// Rebuilt on each login, in depth-first order with the root first.
					Utilidades.ListaNos = new List<Nivel>();
					PreencheListaNos(Utilidades.NivelRoot);

					// Runs when the "situacao" reply arrives. Its UI work is posted to the main
					// thread, where Xamarin.Forms expects page changes.
					Action<string> acao = (resultSituacao) =>
					{
						Situacao situacao = JsonConvert.DeserializeObject<Situacao>(resultSituacao);

						Device.BeginInvokeOnMainThread(() =>
						{
							if (automatico)
							{
								// On the automatic path the Aguarde modal is popped only when the
								// stack count is above zero.
								if (Navigation.NavigationStack.Count > 0)
								{
									Navigation.PopModalAsync();
								}
							}

							// The root takes its display name from the reply, which fills the
							// empty name of a root built above.
							Utilidades.NivelRoot.Nome = situacao.Response.Nome;

							NavigationPage navigationPage = new NavigationPage(new Home(situacao, Utilidades.NivelRoot, null, true))
							{
								BarBackgroundColor = Color.FromHex("#1a5f89"),
								BarTextColor = Color.White
							};

							// Push notifications are enabled and tagged with the stored user name
							// under the key "token" before the main page is swapped for the Home
							// navigation page.
							OneSignal.Current.SetSubscription(true);
							OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID").EndInit();
							OneSignal.Current.SendTag("token", Utilidades.BuscaPropriedade("usuario").ToString());

							Application.Current.MainPage = navigationPage;
						});
					};

					// The request names the root's level and id. acao goes in the second argument,
					// the slot the "acesso" calls leave null.
					await MensagemWebsocket(new JObject(new JProperty("tipo", "situacao"), new JProperty("nivel", Utilidades.NivelRoot.Tipo), new JProperty("idPesquisa", Utilidades.NivelRoot.Id)), acao, null, null);
				}

				return "";
			}
			catch(Exception)
			{
				// Each path closes its own waiting UI: the loading dialog for the command, and the
				// Aguarde modal for automatic sign-in.
				if (!automatico)
				{
					UserDialogs.Instance.HideLoading();
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Navigation.PopModalAsync();
					});
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.Alert(new AlertConfig
					{
						Title = "",
						Message = "Não foi possível buscar os dados. Verifique sua conexão com a internet e tente novamente.",
						OkText = "Fechar"
					});
				});
				return "";
			}		
		}

		/// <summary>
		/// Pre-order walk: a node is added before its children. Example: root R with children A
		/// (which has child B) and C gives R, A, B, C.
		/// </summary>
		private void PreencheListaNos(Nivel no)
		{
			Utilidades.ListaNos.Add(no);
			foreach(Nivel filho in no.Filhos)
			{
				PreencheListaNos(filho);
			}
		}

        /// <summary>
        /// Returns true when every level in the list has the same IdPai, using -1 to mean "not yet
        /// set". Example: IdPai 5, 5, 5 gives true; 5, 7 returns false at the second item; an empty
        /// list gives true.
        /// </summary>
        private bool VerificaPaisIguais(List<Nivel> niveis)
        {
            int? pai = -1;

            foreach (Nivel nivel in niveis)
            {
                if (pai == -1)
                {
                    pai = nivel.IdPai;
                }
                else if (pai != nivel.IdPai)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With a profile filter set, a node whose level is not active hands its children to its
        /// own parent. Each child records the node's name and its own old IdPai in the Anterior
        /// fields, then takes the node's Pai and IdPai. The node stays in its parent's Filhos, and
        /// the walk continues into every child. Without a filter nothing changes.
        /// </summary>
        private void RemoveNosDesabilitados(Nivel nivel)
        {
            if(Utilidades.Filtro != null)
            {
                if (!Utilidades.VerificaNivelAtivo(nivel.Tipo))
                {
                    for(int i = 0; i < nivel.Filhos.Count; i++)
                    {
                        nivel.Filhos[i].NomePaiAnterior = nivel.Nome;
                        nivel.Filhos[i].IdPaiAnterior = nivel.Filhos[i].IdPai;
                        nivel.Filhos[i].Pai = nivel.Pai;
                        nivel.Filhos[i].IdPai = nivel.IdPai;
                    }
                }
            
                for(int i = 0; i < nivel.Filhos.Count; i++)
                {
                    RemoveNosDesabilitados(nivel.Filhos[i]);
                }
            }
        }
    }
}
