/*
 * Holds the expand/collapse state of one help question: a command flips a boolean flag that the
 * view can bind to, so it shows or hides that answer.
 */
namespace ZendeVik.ViewModel
{
    class AjudaViewModel : ViewModelBase
    {
        public bool IsPergunta1Selected
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        Xamarin.Forms.Page Page { get; set; }

        public AjudaViewModel(Xamarin.Forms.Page page) : base(page)
        {
            this.Page = page;
        }

        /// <summary>
        /// A new Command is built on each get; every run reads the flag and stores its inverse
        /// through the base class's stored values.
        /// </summary>
        public Xamarin.Forms.Command ExpandPergunta1Command
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    IsPergunta1Selected = !IsPergunta1Selected;
                });
            }
        }
    }
}
