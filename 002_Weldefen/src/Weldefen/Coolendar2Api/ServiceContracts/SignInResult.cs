using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    [DataContract(Namespace = ServiceNamespaces.Coolendar2)]
    public class SignInResult
    {
        /// <summary>
        /// Key of the session that every later call carries.
        /// </summary>
        [DataMember]
        public string SessionKey { get; set; }

        /// <summary>
        /// Ticket for a later sign-in without password; null unless isAutoSignIn was asked.
        /// </summary>
        [DataMember]
        public string Ticket { get; set; }

        [DataMember]
        public User User { get; set; }
    }
}
