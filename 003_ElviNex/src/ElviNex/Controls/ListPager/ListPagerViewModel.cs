/*
 * Keeps paging state for a list: the current page, a zero-based From/To row range, the page size
 * and an optional total count. NextPage and PreviousPage move the range by PerPage and raise
 * change notices for the computed guards. They then await the callback the owner passed in. Update
 * copies a server paging header into this state so the range shown matches the data that came
 * back.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElviNex.Services;

namespace ElviNex.Controls.ListPager
{
    public class ListPagerViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The callbacks run after the page and range have already moved, so they can read the new
        /// From, To and CurrentPage.
        /// </summary>
        public ListPagerViewModel(Func<Task> nextPageCallback, Func<Task> previousPageCallback)
        {
            this.nextPageCallback = nextPageCallback;
            this.previousPageCallback = previousPageCallback;
        }

        /// <summary>
        /// Null means the total is unknown. TotalPages is then 1, and NextPage grows To without
        /// limiting it.
        /// </summary>
        private int? _totalCount;
        private readonly Func<Task> nextPageCallback;
        private readonly Func<Task> previousPageCallback;
        private int currentPage = 1;
        public int CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;
                NotifyOfPropertyChange(() => CurrentPage);
            }
        }

        /// <summary>
        /// From and To are zero-based, so the rows shown are From + 1 to To + 1. An empty list shows
        /// 0 instead.
        /// </summary>
        public int FromDisplay => TotalCount == 0 ? 0 : From + 1;
        public int ToDisplay => TotalCount == 0 ? 0 : To + 1;

        private int _from = 0;

        public int From
        {
            get => _from;
            set 
            { 
                _from = value;
                NotifyOfPropertyChange(() => From);
                NotifyOfPropertyChange(() => FromDisplay);
            }
        }

        /// <summary>
        /// These starting values hold until Update copies From and To from a paging header.
        /// </summary>
        private int _to = 49;

        public int To
        {
            get => _to;
            set 
            { 
                _to = value;
                NotifyOfPropertyChange(() => To);
                NotifyOfPropertyChange(() => ToDisplay);
            }
        }

        private int _perPage = 20;

        public int PerPage
        {
            get => _perPage;
            set
            {
                _perPage = value;
                NotifyOfPropertyChange(() => PerPage);
                NotifyOfPropertyChange(() => TotalPages);
            }
        }

        public int? TotalCount
        {
            get => _totalCount;
            set
            {
                _totalCount = value;
                NotifyOfPropertyChange(() => TotalCount);
                NotifyOfPropertyChange(() => TotalPages);
            }
        }

        /// <summary>
        /// For example, 45 items at 20 per page gives 45 / 20 = 2.25, rounded up to 3 pages. A null
        /// or zero total gives 1, so CanNextPage is false on page 1.
        /// </summary>
        public int? TotalPages => (TotalCount > 0) ? Convert.ToInt32(Math.Ceiling(TotalCount.Value * 1.0 / PerPage)) : 1;

        public bool CanNextPage => CurrentPage < TotalPages;

        /// <summary>
        /// Example with PerPage 20 and TotalCount 45: From 0, To 19 becomes From 20, To 39, because
        /// 39 &lt; 45. On the next call From is 40, and 59 is not below 45, so To becomes 45.
        /// </summary>
        public async void NextPage()
        {
            CurrentPage++;
            From += PerPage;

            if (TotalCount == null)
                To += PerPage;
            else
                To = To + PerPage < TotalCount ? To + PerPage : TotalCount.Value;

            // The guards are computed properties, so their change has to be announced by hand for
            // Caliburn to enable or disable the buttons.
            NotifyOfPropertyChange(() => CanNextPage);
            NotifyOfPropertyChange(() => CanPreviousPage);

            await nextPageCallback();
        }

        public bool CanPreviousPage => CurrentPage > 1;

        public async void PreviousPage()
        {
            CurrentPage--;
            // To is rebuilt from the new From, so From 40 becomes 20 and To becomes 40.
            From -= PerPage;
            To = From + PerPage;

            NotifyOfPropertyChange(() => CanNextPage);
            NotifyOfPropertyChange(() => CanPreviousPage);

            await previousPageCallback();
        }

        public void Update(PagingHeaderResponse pagingInfo)
        {
            // TotalCount is set first, so TotalPages and the guards raised below see the new
            // total.
            TotalCount = pagingInfo.TotalItems;
            From = pagingInfo.From;
            To = pagingInfo.To;

            NotifyOfPropertyChange(() => CanNextPage);
            NotifyOfPropertyChange(() => CanPreviousPage);
        }
    }
}
