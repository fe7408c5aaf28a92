/*
 * Carries pairs of file data and file link through a drag. It serializes like the other drag
 * contexts: the base ProcessId, a Count, then one data-contract XML string per pair under "Value"
 * plus its index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.DragContexts
{
	[Serializable]
	public class FileLinkDragContext : DragContext
	{
		public static string Format = "{7BDF5C99-F245-4246-A42E-F68B89A2314F}";

		// 외부에서 생성할 수 없습니다.
		internal FileLinkDragContext(IList<FileLinkInfo> fileLinkInfos)
		{
			this.FileLinkInfos = fileLinkInfos;
		}

		// 바이너리 직렬화에 따른 구성자입니다.
		internal FileLinkDragContext(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Items are read back in index order into an array of Count length. For example, Count
			// 2 reads Value0 and Value1.
			this.FileLinkInfos = new FileLinkInfo[info.GetInt32("Count")];

			for (int i = 0; i < this.FileLinkInfos.Count; i++)
				this.FileLinkInfos[i] = DragContext.ParseDataContract<FileLinkInfo>
					(
						info.GetString("Value" + i)
					);
		}

		// 바이너리 직렬화에 따라 SerializationInfo에 값을 채우는 메소드입니다.
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Count", this.FileLinkInfos.Count);

			for (int i = 0; i < this.FileLinkInfos.Count; i++)
				info.AddValue("Value" + i, SerializeDataContract(this.FileLinkInfos[i]));
		}

		// 끌려진 파일 링크들을 가져옵니다.
		public IList<FileLinkInfo> FileLinkInfos
		{
			get;
			private set;
		}

		/// <summary>
		/// The per-item data contract; both members are DataMembers, so a file and its link are
		/// written and read together.
		/// </summary>
		[DataContract]
		public class FileLinkInfo
		{
			/// <summary>
			/// Both arguments must be non-null. DataContractSerializer does not call this
			/// constructor when reading, so deserialized items skip these checks.
			/// </summary>
			public FileLinkInfo(FileInfo fileInfo, FileLink fileLink)
			{
				if (fileInfo == null)
					throw new ArgumentNullException("fileInfo");
				if (fileLink == null)
					throw new ArgumentNullException("fileLink");

				this.FileInfo = fileInfo;
				this.FileLink = fileLink;
			}

			[DataMember]
			public FileInfo FileInfo
			{
				get;
				private set;
			}

			[DataMember]
			public FileLink FileLink
			{
				get;
				private set;
			}
		}
	}
}
