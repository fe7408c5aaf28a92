using Weldefen.Coolendar2;
using Weldefen.Coolendar2.Windows;
using Weldefen.Coolendar2Api.Client;
using System;
using System.Windows;
namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 업로드/다운로드 작업 요청 객체를 나타냅니다.
    /// </summary>
    public class UploadDownloadRequest : IEquatable<UploadDownloadRequest>
    {
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="isUpload">업로드 여부.</param>
        /// <param name="fileInfoKey">첨부 파일 고유 키.</param>
        /// <param name="fileSize">첨부 파일 크기.</param>
        /// <param name="filePath">로컬 파일 경로.</param>
        /// <param name="isAutoRun">자동 실행 여부.</param>
        public UploadDownloadRequest(bool isUpload, int fileInfoKey, long fileSize, string filePath, bool isAutoRun = false)
        {
            // Whitespace-only paths are rejected along with null and empty ones.
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentNullException("The filePath can not be null or an empty string.");
            this.IsUpload = isUpload;
            this.FileInfoKey = fileInfoKey;
            this.FileSize = fileSize;
            this.FilePath = filePath;
            this.IsAutoRun = isAutoRun;
        }
        /// <summary>
        /// 업로드 여부.
        /// </summary>
        public bool IsUpload { get; private set; }

        /// <summary>
        /// 첨부 파일 고유 키.
        /// </summary>
        public int FileInfoKey { get; private set; }

        /// <summary>
        /// 첨부 파일 크기.
        /// </summary>
        public long FileSize { get; private set; }

        /// <summary>
        /// 파일 경로.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// 자동 실행 여부.
        /// </summary>
        public bool IsAutoRun { get; private set; }
        /// <summary>
        /// 해시코드를 구합니다.
        /// </summary>
        /// <returns>해시코드.</returns>
        public override int GetHashCode()
        {
            // Only the key feeds the hash. Requests that are equal always share a key, so this
            // stays consistent with Equals. Upload and download requests for the same key share a
            // hash but are not equal.
            return this.FileInfoKey;
        }
        /// <summary>
        /// 주어진 객체가 현재 객체와 같은이를 판단합니다.
        /// </summary>
        /// <param name="obj">객체.</param>
        /// <returns>주어진 객체가 현재 객체와 같은이면 true 를, 그러지 않으면 false 를 리턴합니다.</returns>
        public override bool Equals(object obj)
        {
            // Null, or any object that is not an UploadDownloadRequest, compares as not equal.
            return this.Equals(obj as UploadDownloadRequest);
        }
        /// <summary>
        /// 주어진 객체가 현재 객체와 같은이를 판단합니다.
        /// </summary>
        /// <param name="other">업로드/다운로드 작업 요청 객체.</param>
        /// <returns>주어진 객체가 현재 객체와 같은이면 true 를, 그러지 않으면 false 를 리턴합니다.</returns>
        public bool Equals(UploadDownloadRequest other)
        {
            if (other == null)
                return false;
            // All five fields must match. Paths are compared ignoring case, so "C:\A.txt" equals
            // "c:\a.txt".
            return this.IsUpload == other.IsUpload
                && this.FileInfoKey == other.FileInfoKey
                && this.FileSize == other.FileSize
                && string.Compare(this.FilePath, other.FilePath, true) == 0
                && this.IsAutoRun == other.IsAutoRun;
        }
    }
}
