/*
 * View model whose only code is a constructor handing the page to ViewModelBase.
 */
using System.Net.Http;
using Newtonsoft.Json;
using ZendeVik.Model;
using Xamarin.Forms;

namespace ZendeVik.ViewModel
{
    public class ImplViewModel : ViewModelBase
    {
        public ImplViewModel(Page page) : base(page)
        {
        }


    }
}
