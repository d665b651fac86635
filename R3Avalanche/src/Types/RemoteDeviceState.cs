/*
 * Records a remote device's fixed id and name together with a mutable authentication status, which
 * starts as AwaitingUserResponse.
 */
namespace R3.Avalanche.Types
{
    public class RemoteDeviceState
    {
        public readonly string DeviceId;
        public readonly string DeviceName;
        public DeviceAuthenticationStatus AuthenticationStatus;

        public RemoteDeviceState(string deviceId, string deviceName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            AuthenticationStatus = DeviceAuthenticationStatus.AwaitingUserResponse;
        }
    }
}
