/*
 * BITValue is one bindable row of a bit monitor. Description, InPutStatus and OutPutStatus raise a
 * change notification only when the value actually changes, Use goes through SetProperty and
 * starts true, and Address is a plain property. AddrCommentList just holds the two comment
 * strings, Comment_EN and Comment_KR, given to its constructor.
 */
using System.Collections.Concurrent;
using static AuroraDeviceCommon.Utils.Utils;
using MessageBox = System.Windows.MessageBox;

namespace AuroraPLC.Views
{
    public class BITValue : Aurora.View.NotifyPropertyChangedBase
    {
        private string _description;
        public string Address { get; set; }
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool inPutStatus;
        public bool InPutStatus
        {
            get { return inPutStatus; }
            set
            {
                if (inPutStatus != value)
                {
                    inPutStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool outPutStatus;

        public bool OutPutStatus
        {
            get { return outPutStatus; }
            set
            {
                if (outPutStatus != value)
                {
                    outPutStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Plain property: changing it after binding raises no notification, so a bound view does
        /// not refresh.
        /// </summary>
        public int addrOffset { get; set; } = 0;
        public bool Use { get { return _use; } set { SetProperty(ref _use, value); } }

        bool _use = true;
    }
}

namespace AuroraPLC
{
    public class AddrCommentList
    {
        public string Comment_EN;
        public string Comment_KR;

        public AddrCommentList(string commentEng, string commentKor)
        {
            Comment_EN = commentEng;
            Comment_KR = commentKor;
        }

    }
}
