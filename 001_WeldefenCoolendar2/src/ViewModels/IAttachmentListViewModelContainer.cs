/*
 * Contract exposing an attachment list view model and whether attachments are supported.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IAttachmentListViewModelContainer {

        bool IsAttachmentSupported { get; }

        AttachmentListViewModel AttachmentListViewModel { get; }
    }

}
