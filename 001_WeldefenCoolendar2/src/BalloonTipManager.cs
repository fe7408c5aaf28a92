/*
 * Collects tray balloon-tip requests and shows one tip for each batch gathered while a
 * DelayedAction waits on the application dispatcher. The public request methods add to a pending
 * list and call OverrideNRun. When the action runs, it moves the batch into latestAppliedRequests,
 * which the click handler later reads. A disconnection in a batch takes priority over downloads.
 * Downloads are announced only when DownloadConfig enables completed-download notices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.Properties;

namespace Weldefen.Coolendar2
{
	public class BalloonTipManager
	{
		public BalloonTipManager(TaskbarIcon taskbarIcon)
		{
			if (taskbarIcon == null)
				throw new ArgumentNullException("taskbarIcon");

			this.taskbarIcon = taskbarIcon;
			this.taskbarIcon.TrayBalloonTipClicked += this.TaskbarIcon_TrayBalloonTipClicked;

			this.requests = new List<BalloonTipRequest>();
			// Starts empty so the click handler and HideBalloonTipForDisconnection can query it
			// before any batch has run.
			this.latestAppliedRequests = EmptyArray<BalloonTipRequest>.Value;

			// 시간을 주어 너무 빠르게 두건 이상의 벌룬팁이 뜨는 현상을 줄입니다.
			this.showBalloonTipDelayedAction = new DelayedAction(() =>
			{
				// An empty batch also clears the last applied batch, so a later click does
				// nothing. This happens, for example, after HideBalloonTipForDisconnection removed
				// the only pending request.
				if (!this.requests.Any())
				{
					this.latestAppliedRequests = EmptyArray<BalloonTipRequest>.Value;
					return;
				}

				// Copying before Clear keeps this batch for the click handler, while new requests
				// start a fresh pending list.
				this.latestAppliedRequests = this.requests.ToArray();
				this.requests.Clear();

				// 연결 끊김 요청이 있는지 검사합니다.
				var disconnection = this.latestAppliedRequests.FirstOrDefault(p => p.Type == BalloonTipRequestType.Disconnection);
				// The disconnection is shown alone, and any downloads in the same batch get no
				// tip.
				if (disconnection != null)
				{
					this.taskbarIcon.ShowBalloonTip
						(
							Resources.NotifyIcon_BallonTip_Disconnected,
							((DisconnectionBalloonTipRequest)disconnection).Message,
							BalloonIcon.Warning
						);

					return;
				}

				// 알수 없는 유형의 요청이 있는지 검사합니다.
				var unknownType = this.latestAppliedRequests.FirstOrDefault(p => p.Type != BalloonTipRequestType.Download);
				if (unknownType != null)
				{
					this.taskbarIcon.ShowBalloonTip
						(
							string.Format(Resources.BalloonTipManager_BallonTip_TheUnknownTypeHasFound, unknownType.Type),
							string.Format(Resources.BalloonTipManager_BallonTip_TheTypeIsUnknown, unknownType.Type),
							BalloonIcon.Error
						);

					return;
				}

				// 만약 다운로드 완료 알림을 켜지 않았다면
				var config = DownloadConfig.Load();
				if (!config.IsCompletedDownloadNotified)
				{
					return;
				}

				// 만약 다운로드 요청이 하나라면
				if (this.latestAppliedRequests.Count == 1)
				{
					var filePath = ((DownloadBalloonTipRequest)this.latestAppliedRequests[0]).FilePath;
					this.taskbarIcon.ShowBalloonTip(
						string.Format(Resources.BalloonTipManager_BallonTip_TheFileNameIsDownloaded, Path.GetFileName(filePath)),
						Resources.BalloonTipManager_BallonTip_ClickToExecuteDownloadedFile,
						BalloonIcon.Info
					);
				}

				// 만약 다운로드 요청이 하나 이상이라면
				else
				{
					this.taskbarIcon.ShowBalloonTip(
						string.Format(Resources.BalloonTipManager_BallonTip_TheNFilesAreDownloaded, this.latestAppliedRequests.Count),
						Resources.BalloonTipManager_BallonTip_ClickToOpenDownloadFolder,
						BalloonIcon.Info
					);
				}
			}
			, DispatcherPriority.Loaded, Application.Current.Dispatcher, 3000);
		}

		/// <summary>
		/// Acts only when the last batch holds nothing but downloads. A single file is run; for
		/// several files, the folder holding the most of them is opened.
		/// </summary>
		private void TaskbarIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
		{
			if (!this.latestAppliedRequests.Any() || this.latestAppliedRequests.Any(p => p.Type != BalloonTipRequestType.Download))
				return;

			if (this.latestAppliedRequests.Count == 1)
			{
				var downloadedCommand = (DownloadBalloonTipRequest)this.latestAppliedRequests[0];
				UIHelper.RunFile(downloadedCommand.FilePath);
			}
			else
			{
				var directoryDictionary = new Dictionary<string, int>();

				foreach (DownloadBalloonTipRequest request in this.latestAppliedRequests)
				{
					// Lowercasing merges directories that differ only in case. For example, two
					// files in D:\Dl and one in d:\dl\x give d:\dl a count of 2.
					var key = Path.GetDirectoryName(request.FilePath).ToLower();
					directoryDictionary[key] = directoryDictionary.ContainsKey(key) ? directoryDictionary[key] + 1 : 1;
				}

				// OrderByDescending is stable, so on a tie the directory seen first in the batch
				// wins. The lowercased key is what gets opened.
				UIHelper.OpenFolder(directoryDictionary.OrderByDescending(p => p.Value).First().Key);
			}
		}
		private TaskbarIcon taskbarIcon;

		public void RequestDisconnectionBalloonTip(string message)
		{
			this.RequestBalloonTip(new DisconnectionBalloonTipRequest(message));
		}
		public void RequestDownloadBalloonTip(string filePath)
		{
			this.RequestBalloonTip(new DownloadBalloonTipRequest(filePath));
		}
		private void RequestBalloonTip(BalloonTipRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			this.requests.Add(request);
			this.showBalloonTipDelayedAction.OverrideNRun();
		}

		/// <summary>
		/// Hides the tip only when the shown batch had a disconnection, leaving download tips up.
		/// Pending disconnection requests are dropped before they can show.
		/// </summary>
		public void HideBalloonTipForDisconnection()
		{
			if (this.latestAppliedRequests.Any(p => p.Type == BalloonTipRequestType.Disconnection))
				this.taskbarIcon.HideBalloonTip();

			this.requests.RemoveAll(p => p.Type == BalloonTipRequestType.Disconnection);
		}

		public void Shutdown()
		{
			// Clearing first means that if the action still fires, it finds an empty list and
			// shows nothing.
			this.requests.Clear();
			this.showBalloonTipDelayedAction.Cancel();
			this.taskbarIcon.HideBalloonTip();
		}

		private List<BalloonTipRequest> requests;
		private IList<BalloonTipRequest> latestAppliedRequests;
		private DelayedAction showBalloonTipDelayedAction;

		abstract class BalloonTipRequest
		{
			public abstract BalloonTipRequestType Type { get; }
		}
		class DisconnectionBalloonTipRequest : BalloonTipRequest
		{
			public DisconnectionBalloonTipRequest(string message)
			{
				if (message == null)
					throw new ArgumentNullException("message");

				this.Message = message;
			}

			public override BalloonTipRequestType Type
			{
				get { return BalloonTipRequestType.Disconnection; }
			}

			public string Message
			{
				get;
				private set;
			}
		}
		class DownloadBalloonTipRequest : BalloonTipRequest
		{
			public DownloadBalloonTipRequest(string filePath)
			{
				if (filePath == null)
					throw new ArgumentNullException("filePath");

				this.FilePath = filePath;
			}

			public override BalloonTipRequestType Type
			{
				get { return BalloonTipRequestType.Download; }
			}

			public string FilePath
			{
				get;
				private set;
			}
		}
		enum BalloonTipRequestType
		{
			Disconnection,
			Download
		}
	}
}
