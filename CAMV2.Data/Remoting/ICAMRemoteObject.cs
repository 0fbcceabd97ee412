/*
 * Declares a remote contract for reading computer, account and overlay data and sending FPS data.
 */
namespace CAMV2.Data.Remoting
{
    public interface ICAMRemoteObject
    {
        HardwareStructure.MyComputer GetData();
        void ReceiveFPSData(FPSDataEntity data);

        string GetAccount();
        OverlaySetting GetOverlaySetting();
    }

    [System.Serializable]
    public enum OverlayPosition
    {
        LeftTop, RightTop, LeftBottom, RightBottom
    }
}
