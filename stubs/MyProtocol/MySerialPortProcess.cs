using System;

namespace MyProtocol
{
    public static class MySerialPortProcess
    {
        public static string ProductInListFinder(string productName, int number)
        {
            throw new NotImplementedException();
        }
    }
}
