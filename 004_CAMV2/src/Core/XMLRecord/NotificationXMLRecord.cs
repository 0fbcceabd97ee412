using System;
using System.Collections.Generic;

namespace CAMV2.Core.XMLRecord
{
    public class NotificationXMLRecord
    {
        public static int ProductCountsChanged = 0;
        public static bool IfTestNotifications = false;
        public static bool TestClearNotificationResult = false;

        public void SetAlertLimits(NotificationSettingXMLStructure settings)
        {
            throw new NotImplementedException();
        }

        public void SetAlertLimit(DataXMLRecord.AlertType type, AlertLimit limit)
        {
            throw new NotImplementedException();
        }

        public void UpdateAlertLimit(DataXMLRecord.AlertType type, AlertLimit limit)
        {
            throw new NotImplementedException();
        }

        public void SetBoolArrayTrue(bool[] array)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = true;
        }

        public void AddCofResposity(DataXMLRecord.AlertType type, Action<KeyValuePair<DataXMLRecord.AlertType, AlertLimit>> check)
        {
            throw new NotImplementedException();
        }

        public void Notifications(object sender, AlertChangeArgs e)
        {
            throw new NotImplementedException();
        }

        public void AddRecordOfClearAllNotifications(ref List<DataXMLRecord.NotificationXMLStructure> records)
        {
            throw new NotImplementedException();
        }
    }
}
