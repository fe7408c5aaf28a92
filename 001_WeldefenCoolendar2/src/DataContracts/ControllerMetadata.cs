/*
 * Carries the signed-in user as a WCF data contract returned by the controller service; the
 * parameterless constructor leaves User null, which is what the service returns when no identity
 * is available.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.DataContracts
{
    /// <summary>
    /// Service에 접속 후 초기에 반환되는 데이터로써 로그인한 사용자 정보를 포함하고 있습니다.
    /// </summary>
    [DataContract]
    public class ControllerMetadata
    {
        public ControllerMetadata()
            : this(null)
        {
        }

        public ControllerMetadata(SignedInUser user)
        {
            this.User = user;
        }

        [DataMember]
        public SignedInUser User { get; private set; }
    }
}
