using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Weldefen.Coolendar2.DragContexts
{
	/// <summary>
	/// Base for drag data carried between processes; it records the source process id so a drop can
	/// tell local drags from foreign ones.
	/// </summary>
	public abstract class DragContext : ISerializable
	{
		// 외부에서 생성할 수 없습니다.
		internal DragContext()
		{
			// Fixed at creation, so deserialized copies keep the originating process id.
			this.ProcessId = Process.GetCurrentProcess().Id;
		}

		// 바이너리 직렬화에 따른 구성자입니다.
		internal DragContext(SerializationInfo info, StreamingContext context)
		{
			this.ProcessId = info.GetInt32("ProcessId");
		}

		// 바이너리 직렬화에 따라 SerializationInfo에 값을 채우는 메소드입니다.
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ProcessId", this.ProcessId);
		}

		// 끌기를 발생시킨 프로세스 아이디를 얻습니다.
		public int ProcessId
		{
			get;
			private set;
		}

		// 끌기를 발생시킨 컨텍스트가 현재 프로세스의 컨텍스트인지를 얻습니다.
		public bool IsFromTheSameProcess
		{
			// Compares with the process reading the value, so this is true only inside the
			// dragging process.
			get { return this.ProcessId == Process.GetCurrentProcess().Id; }
		}

		// 데이터 계약을 텍스트에서 파싱하여 객체로 반환합니다.
		protected static T ParseDataContract<T>(string value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// Built for the declared T, which must match the type written by
			// SerializeDataContract.
			var serializer = new DataContractSerializer(typeof(T));

			using (var reader = XmlReader.Create(new StringReader(value)))
			{
				return (T)serializer.ReadObject(reader);
			}
		}

		// 객체를 받아 데이터 계약으로 직렬화하여 텍스트로 반환합니다.
		protected static string SerializeDataContract<T>(T value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// Uses the runtime type, so a derived instance writes its own contract; reading it as
			// the base T may then fail.
			var serializer = new DataContractSerializer(value.GetType());
			var stringBuilder = new StringBuilder();

			using (var writer = XmlWriter.Create(stringBuilder))
			{
				serializer.WriteObject(writer, value);
			}

			return stringBuilder.ToString();
		}
	}
}
