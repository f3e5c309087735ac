using System;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;

namespace ActiveProtect.ViewModel.ViewModels
{
    /// <summary>
    /// A tutorial of a few pages: Next turns the page, and after the last one the tutorial closes
    /// through CloseAction, which its window sets.
    /// </summary>
    public class TutorialViewModel : NotifyingValueObject
    {
        private int _page;

        public TutorialViewModel()
        {
            NextCommand = new RelayCommand(o =>
            {
                if (Page < PageCount - 1) Page++;
                else Finish();
            });
            CloseCommand = new RelayCommand(o => Finish());
        }

        public Action CloseAction { get; set; }

        public int PageCount { get; set; } = 3;

        public int Page
        {
            get { return _page; }
            set
            {
                _page = value;
                OnPropertyChanged(nameof(Page));
            }
        }

        public ICommand NextCommand { get; }
        public ICommand CloseCommand { get; }

        protected virtual void Finish() => CloseAction?.Invoke();
    }

    /// <summary>
    /// The tutorial at the first start; once closed it does not show again.
    /// </summary>
    public class StartUpTutorialViewModel : TutorialViewModel
    {
        protected override void Finish()
        {
            Model.Settings.Instance.IsTutorialOnStartup = true;
            Model.Settings.Instance.Save();
            base.Finish();
        }
    }
}
