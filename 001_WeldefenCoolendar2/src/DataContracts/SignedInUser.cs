/*
 * Serializable record of a signed-in user, holding a service URI, an integer key, an id and a name
 * that are set once in the constructor and exposed as data-contract members with private setters.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Threading;

using DCCoolendar2 = Weldefen.Coolendar2.DataContracts;

namespace Weldefen.Coolendar2.DataContracts
{
	[DataContract]
	public class SignedInUser
	{
		/// <summary>
		/// Throws ArgumentNullException for a null URI, id or name, while key has no range check.
		/// </summary>
		public SignedInUser(Uri serviceUri, int key, string id, string name)
		{
			if (serviceUri == null)
			{
				throw new ArgumentNullException("serviceUri");
			}
			
			if (id == null)
			{
				throw new ArgumentNullException("id");
			}
			
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			
			this.ServiceUri = serviceUri;
			this.Key = key;
			this.Id = id;
			this.Name = name;
		}
		
		[DataMember]
		public Uri ServiceUri { get; private set; }

		[DataMember]
		public int Key { get; private set; }

		[DataMember]
		public string Id { get; private set; }

		[DataMember]
		public string Name { get; private set; }
	}
}
