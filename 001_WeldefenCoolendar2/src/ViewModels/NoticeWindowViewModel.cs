/*
 * Holds what a notice window shows and fills it from a single Notice through Apply. Apply copies
 * the title, urgency and content type, then turns the raw content into what the window displays
 * for that type, and last copies the preferred window size. The content type also backs three
 * boolean views of itself. Every change of the type raises notifications for all three, so
 * bindings that switch between URL, HTML and text presentation refresh together. Until Apply runs,
 * the properties keep their defaults: the URL content type and the Notice default size.
 */
using System;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarNoticeApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class NoticeWindowViewModel : VersatileWindowViewModel
    {
        #region Constructor/Destructor

        public NoticeWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        #endregion

        #region Properties

        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
            private set
            {
                SetProperty<string>(ref windowTitle, value, "WindowTitle");
            }
        }
        private string windowTitle = "";

        public string Title
        {
            get
            {
                return title;
            }
            private set
            {
                SetProperty<string>(ref title, value, "Title");
            }
        }
        private string title;

        public bool IsUrgent
        {
            get
            {
                return isUrgent;
            }
            private set
            {
                SetProperty<bool>(ref isUrgent, value, "IsUrgent");
            }
        }
        private bool isUrgent;

        public NoticeContentType ContentType
        {
            get
            {
                return contentType;
            }
            private set
            {
                // Raising the three Is...ContentType names here keeps the boolean views in step,
                // since they are computed from this value and have no backing fields of their own.
                SetProperty<NoticeContentType>(ref contentType, value, "ContentType", "IsUrlContentType", "IsHtmlContentType", "IsTextContentType");
            }
        }
        private NoticeContentType contentType = NoticeContentType.Url;

        public bool IsUrlContentType
        {
            get
            {
                return ContentType == NoticeContentType.Url;
            }
            private set
            {
                // Assigning true switches the type to URL; assigning false leaves the current type
                // as it is rather than picking another one. The HTML and text setters below follow
                // the same rule.
                ContentType = value ? NoticeContentType.Url : ContentType;
            }
        }

        public bool IsHtmlContentType
        {
            get
            {
                return ContentType == NoticeContentType.Html;
            }
            private set
            {
                ContentType = value ? NoticeContentType.Html : ContentType;
            }
        }

        public bool IsTextContentType
        {
            get
            {
                return ContentType == NoticeContentType.Text;
            }
            private set
            {
                ContentType = value ? NoticeContentType.Text : ContentType;
            }
        }

        public string Content
        {
            get
            {
                return content;
            }
            private set
            {
                SetProperty<string>(ref content, value, "Content");
            }
        }
        private string content;

        public short PreferredWidth
        {
            get
            {
                return preferredWidth;
            }
            private set
            {
                SetProperty<short>(ref preferredWidth, value, "PreferredWidth");
            }
        }
        private short preferredWidth = Notice.DefaultPreferredWidth;

        public short PreferredHeight
        {
            get
            {
                return preferredHeight;
            }
            private set
            {
                SetProperty<short>(ref preferredHeight, value, "PreferredHeight");
            }
        }
        private short preferredHeight = Notice.DefaultPreferredHeight;

        #endregion

        #region Methods

        public void Apply(Notice notice)
        {
            if (notice == null)
            {
                throw new ArgumentNullException("notice");
            }

            // The notice title serves both as the window caption and as the displayed heading.
            WindowTitle = Title = notice.Title;
            IsUrgent = notice.IsUrgent;
            // The type is stored before the content is computed, and the switch reads the stored
            // value. If the type is unknown, the exception below leaves the title, urgency and
            // type already applied, but the content and preferred size keep their previous values.
            ContentType = notice.ContentType;

            switch (ContentType)
            {
                case NoticeContentType.Url:
                    // For URL notices the stored content must parse as an absolute URI, or the Uri
                    // constructor throws UriFormatException. The target, the identifier from
                    // CoolendarCommonApi.Environment and the notice key then go into building the
                    // URL that is shown, which is stored back as a string.
                    Content = Notice.GetActualUrlContent(new Uri(notice.Content), notice.Target, CoolendarCommonApi.Environment.GetIdentifier(), notice.Key).ToString();
                    break;

                case NoticeContentType.Html:
                    Content = Notice.GetActualHtmlContent(notice.Content, notice.Target, CoolendarCommonApi.Environment.GetIdentifier(), notice.Key);
                    break;

                case NoticeContentType.Text:
                    // Plain text is shown as stored, without the target, identifier or key that
                    // the other two types fold in.
                    Content = notice.Content;
                    break;

                default:
                    throw new InvalidOperationException(string.Format("The NoticeContentType '{0}' is not known.",
                        ContentType));
            }

            PreferredWidth = notice.PreferredWidth;
            PreferredHeight = notice.PreferredHeight;
        }

        #endregion
    }
}
