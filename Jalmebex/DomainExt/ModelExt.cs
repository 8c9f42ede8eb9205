/*
 * Exposes two flags of the shared session model for binding: ShowBorrowingTab reads and writes the
 * session value and raises a change notice on write, while IsProLicense only reads it.
 */
using Jalmebex.DomainExt;

namespace Jalmebex.DomainExt
{
    internal class ModelExt : DomainExt
    {
        public ModelExt()
        {}

        public bool ShowBorrowingTab
        {
            get
            {
                return ZenneLix.Session.Instance.Model.ShowBorrowingTab;
            }
            set
            {
                ZenneLix.Session.Instance.Model.ShowBorrowingTab = value;
                OnPropertyChanged("ShowBorrowingTab");
            }
        }

        public bool IsProLicense
        {
            get
            {
                return ZenneLix.Session.Instance.Model.IsProLicense;
            }
        }
    }
}
