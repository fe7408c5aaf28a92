/*
 * Carries a list of FileInfo data contracts in a drag through binary serialization. After the base
 * ProcessId, "Count" records the number of items, and each item is stored as its own data-contract
 * XML string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.DragContexts
{
	[Serializable]
	public class FileInfoDragContext : DragContext
	{
		public static string Format = "{FEBF395C-85A3-409e-B1FF-25E1D3222C49}";

		// 외부에서 생성할 수 없습니다.
		internal FileInfoDragContext(IList<FileInfo> fileInfos)
		{
			this.FileInfos = fileInfos;
		}

		// 바이너리 직렬화에 따른 구성자입니다.
		internal FileInfoDragContext(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The array is sized from Count first. A Value key missing for any index below Count
			// makes GetString throw and deserialization fail.
			this.FileInfos = new FileInfo[info.GetInt32("Count")];

			for (int i = 0; i < this.FileInfos.Count; i++)
				this.FileInfos[i] = DragContext.ParseDataContract<FileInfo>(info.GetString("Value" + i));
		}

		// 바이너리 직렬화에 따라 SerializationInfo에 값을 채우는 메소드입니다.
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Count", this.FileInfos.Count);

			// Keys are "Value" plus the index, so three items write Value0, Value1 and Value2.
			for (int i = 0; i < this.FileInfos.Count; i++)
				info.AddValue("Value" + i, SerializeDataContract(this.FileInfos[i]));
		}

		// 끌려진 파일 정보를 가져옵니다.
		public IList<FileInfo> FileInfos
		{
			get;
			private set;
		}
	}
}
