/*
 * Five transfer states from StandBy to Error; StandBy is zero, the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum UploadDownloadState {

        StandBy,

        InProgress,

        FileAlreadyExists,

        Completed,

        Error,
    }
}
