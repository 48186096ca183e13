/*
 * Shared state for the index rebuild dialog: the index and cancellation source are plain fields
 * set by the dialog, while the counts and status raise change notifications for binding.
 */
using System.Threading;
using drabetia.share.utils;
using lorsadex.commands;
using lorsadex.data.common;
using lorsadex.data.filer;

namespace lorsadex.dialogs
{
    public class dlgRebuidIndexVM : CNotifyPropertyChanged
    {
        // Task Controls
        public CancellationTokenSource CancellationTokenSource;

        public CFilerIndex FilerIndex;

        private int _FileCount;
        public int FileCount { get { return _FileCount; } set { SetProperty(ref _FileCount, value); } }
        private int fileCountTotal;
        public int FileCountTotal { get { return fileCountTotal; } set { SetProperty(ref fileCountTotal, value); } }
        private string _ServerStatus;
        /// <summary>
        /// Grows by appended messages and is never cleared here.
        /// </summary>
        public string ServerStatus { get { return _ServerStatus; } set { SetProperty(ref _ServerStatus, value); } }
    }
}
