/*
 * Lists the alert kinds the program tells apart, from hardware readings and spec changes to grid,
 * Kraken and connection events.
 */
namespace DataXMLRecord
{
    public enum AlertType
    {
        /// <summary>
        /// Each member has an explicit number, so reordering members keeps its integer value.
        /// </summary>
        MainboardTemperature = 0, MainboardVBat = 1, CpuTemperature = 2, CpuLoad = 3, CpuFan = 4, HddTemperature = 5, HddLoad = 6, GpuTemperature = 7, GpuLoad = 8, GpuFan = 9, RamLoad = 10, Network = 11, AppUseLoad = 12, Cleaning = 13, MainboardAverageTemp = 14, CpuAverageLoad = 15, SpecModificationsHDD = 16, SpecModificationsRAM = 17, SpecModificationsGPU = 18, SpecModificationsAdd = 19, SpecModificationsRemove = 20, SpecModificationsChange = 21, WelcomeMessage = 22, CAMComponentInstall = 23, GridVoltageRange = 24, GridWatt = 25, GridFanNotWork = 26, KrakenPump = 27, KrakenWaterTemp = 28, KrakenFan = 29, ClearNotifications = 30, InternetOnOff = 31, Disconnect = 32
    }
}
