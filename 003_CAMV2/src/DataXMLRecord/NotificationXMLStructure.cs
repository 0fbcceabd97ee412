namespace DataXMLRecord
{
    public class NotificationXMLStructure
    {
    }
}
