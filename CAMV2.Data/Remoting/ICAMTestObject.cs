/*
 * Declares a test-control contract. Callers can read or replace the computer's hardware data and
 * pause or resume the hardware, grid and Kraken data updates. They can also turn test
 * notifications on, collect their results and set the login, logout or offline state.
 */
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using DataXMLRecord;

namespace CAMV2.Data.Remoting
{
    public interface ICAMTestObject
    {
        HardwareStructure.MyComputer GetData();
        void SetData(HardwareStructure.MyComputer data);
        /// <summary>
        /// Starts the suspend/resume pairs for hardware, grid and Kraken updates.
        /// </summary>
        void SupsendHardwareDataUpdate();
        void ResumeHardwareDataUpdate();
        void SuspendGridDataUpdate();
        void ResumeGridDataUpdate();
        void SuspendKrakenDataUpdate();
        void ResumeKrakenDataUpdate();
        bool IsReadyForTest();
        void SetTestNotificationOn();
        List<NotificationXMLStructure> GetNotificationTestResult();
        void SetTestNotificationOff();
        void SetAllBasicNotificationOn();
        void SetNotificationTriggerTime(int perXRound);
        bool LoginStatus();
        void SetLoginData();
        void SetLogoutData();
        void SetOffLineData();        
    }
}
